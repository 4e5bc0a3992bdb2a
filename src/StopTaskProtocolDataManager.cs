/*
 * Computes stop-signal task measures from recorded events and reports them as nested dictionaries.
 * CalculateMeasures drops every trial that has an incomplete event and splits the remaining events
 * into stimulus, stop and response events. From these it stores counts, response-time means and
 * deviations, the mean stop-signal delay, SSRT and a spot-value estimate in fields.
 * CreateTrialSummaryNode only reads those fields, so it must run after CalculateMeasures.
 * CreateJsonRootDummy is a separate static helper that serializes and logs a fixed sample
 * document.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static ScoringExtensions;
using static StopTaskProtocolDataManager;

public class StopTaskProtocolDataManager : AbstractProtocolDataManager
{
    /// <summary>
    /// Null until CalculateMeasures assigns it, so calling CreateTrialSummaryNode first throws when
    /// it reads Count.
    /// </summary>
    private List<StopTaskDataEvent> correctGoTrials;
    private List<StopTaskDataEvent> incorrectGoTrials;

    private int inhibitedTrialsCount;

    private float meanStopSignalDelay;
    private float stdDevSSD;
    private float SSRT;
    private float ISSRT;
    private float spotValue;
    /// <summary>
    /// Correct go response times, sorted largest first; the spot value is picked from this list.
    /// </summary>
    private List<float> orderedCRTs;

    public StopTaskProtocolDataManager(StopTaskProtocolConfig config)
    {
        this.config = config;
    }

    protected override string task => "stoptask";

    public void CalculateMeasures()
    {
        // Takes a list copy so that whole trials can be removed without changing dataEvents; Cast
        // throws if any event is not a StopTaskDataEvent.
        List<StopTaskDataEvent> discreteEvents = dataEvents.Cast<StopTaskDataEvent>().ToList();

        // An event counts as incomplete when a checked time still holds the -1 constructor
        // default.
        var incompleteEvents = (from e in dataEvents where e.beginTime == -1 || e.endTimeClose == -1 || e.endTime == -1 || e.endTimeClose == -1 select e);
        foreach (var incompleteEvent in incompleteEvents)
        {
            string warning = $"WARNING: Incompete event {(incompleteEvent as StopTaskDataEvent).eventType} in trial {incompleteEvent.trialCumulative}. Excluding trial from valid trials.";
            DebugUtils.LogWarning(warning);
            warnings.Add(warning);
            // Removes every event that shares the bad event's trial number, so the whole trial is
            // dropped; a second bad event in the same trial logs again but removes nothing more.
            discreteEvents.RemoveAll(v => v.trialCumulative == incompleteEvent.trialCumulative);
        }
        
        // These queries are deferred and read discreteEvents after the filtering above.
        var trialEvents = discreteEvents.Where((e) => e.eventType == StopTaskDataEvent.EventType.Stimulus);
        var stopEvents = discreteEvents.Where((e) => e.eventType == StopTaskDataEvent.EventType.Stop);
        var userResponses = discreteEvents.Where((e) => e.eventType == StopTaskDataEvent.EventType.Response);
        // Stimulus events with no stop event in the same trial are go trials; their count becomes
        // nonTargetTrialsCount.
        var omissionEvents = trialEvents.Where((e) => !stopEvents.Any((s) => s.trialCumulative == e.trialCumulative));

        // Save raw results
        totalTrialsCount = trialEvents.Count();
        targetPercentage = config.targetPercentage;
        completedAllTrials = totalTrialsCount >= config.totalTrials;
        nonTargetTrialsCount = omissionEvents.Count();
        
        // A correct go response has correct accuracy and Null inhibition, and its span is taken as
        // its response time.
        correctGoTrials = discreteEvents.Where((e) => e.eventType == StopTaskDataEvent.EventType.Response)
                        .Where((e) => e.responseAccuracy == StopTaskProtocol.ResponseAccuracy.Correct && e.responseInhibition == StopTaskProtocol.ResponseInhibition.Null).ToList();

        // The guard is needed because Average throws on an empty sequence; with no such responses,
        // the inherited mean and deviation keep their earlier values.
        if (correctGoTrials.Any())
        {
            meanCorrectResponseTime = correctGoTrials.Average((e) => e.span);

            var crtValues = correctGoTrials.Select((e) => e.span).ToList();
            stdDevCRT = crtValues.StandardDeviation();
        }

        incorrectGoTrials = userResponses.Where((e) => e.responseAccuracy == StopTaskProtocol.ResponseAccuracy.Incorrect 
                                            && e.responseInhibition == StopTaskProtocol.ResponseInhibition.Null).ToList();

        if (incorrectGoTrials.Any())
        {
            meanIncorrectResponseTime = incorrectGoTrials.Average((e) => e.span);

            var irtValues = incorrectGoTrials.Select((e) => e.span).ToList();
            stdDevIRT = irtValues.StandardDeviation();
        }
        
        targetTrialsCount = stopEvents.Count();

        // A stop trial counts as inhibited when no response shares its trial number; 11 unanswered
        // trials out of 24 stop trials give P = 11/24, about 0.458.
        inhibitedTrialsCount = (stopEvents.Where((e) => !userResponses.Any((r) => r.trialCumulative == e.trialCumulative))).Count();

        float P = (float)inhibitedTrialsCount / (float)targetTrialsCount;

        if (stopEvents.Any())
        {
            // The span of each stop event serves as its stop-signal delay.
            meanStopSignalDelay = stopEvents.Average((s) => s.span);

            var ssdValues = stopEvents.Select((e) => e.span).ToList();

            stdDevSSD = ssdValues.StandardDeviation();

            // SSRT is set only when both stop events and correct go responses exist; otherwise it
            // keeps its earlier value, which is zero on a new instance.
            if (correctGoTrials.Any())
            {
                // SSRT = Average Go RT minus Average SSD
                SSRT = meanCorrectResponseTime - meanStopSignalDelay;
            }
        }

        // Random sanity check
        if (meanStopSignalDelay > 1)
        {
            // A mean delay above one second is added to the warnings and logged as an error, but
            // the calculation still goes on.
            string error = $"meanStopSignalDelay.sToMs() is unreasonably large at {meanStopSignalDelay} seconds!\n";
            warnings.Add(error);
            DebugUtils.LogError(error);
        }

        orderedCRTs = correctGoTrials.OrderByDescending((e) => e.span).Select((e) => e.span).ToList();

        // Picks the response time at rank P in the descending list. With P about 0.458 and 62
        // times, index = (int)28.4 = 28, the 29th largest. When P is 1, index equals Count and is
        // clamped to the last element.
        int index = (int)(P * orderedCRTs.Count());
        if (index >= orderedCRTs.Count())
        {
            index = orderedCRTs.Count() - 1;
        }

        // On an empty list the clamp sets the index to -1, and ElementAtOrDefault then returns 0
        // rather than throwing.
        spotValue = orderedCRTs.ElementAtOrDefault(index);
        
        // Subtracts the mean stop delay from the spot value instead of from the mean correct time,
        // as SSRT does.
        ISSRT = spotValue - meanStopSignalDelay;

        // Ratio of stop trials to stimulus trials, or zero when no trials remain; 24 of 96 gives
        // 0.25.
        actualTargetPercentage = totalTrialsCount == 0 ? 0 : (float)targetTrialsCount / (float)totalTrialsCount;
    }

    /// <summary>
    /// Times pass through sToMs, and percentages are multiplied by 100 and truncated, so 0.255
    /// becomes 25.
    /// </summary>
    public override Dictionary<string, object> CreateTrialSummaryNode()
    {
        // Create summary nodes
        var trialSummaryDict = new Dictionary<string, object>
        {
            {"SSRT", SSRT.sToMs()},
            {"ITSSRT", ISSRT.sToMs()},
            {"responseTimeSpotValue", spotValue.sToMs()},
            {"targetPercentage", (int)(targetPercentage * 100)},
            {"actualTargetPercentage", (int)(actualTargetPercentage * 100)},
            {"totalTrials", totalTrialsCount},
            {"completedAllTrials", completedAllTrials}
        };

        var targetTrialsDict = new Dictionary<string, object>
        {
            {"numTrials", targetTrialsCount }
        };

        var inhibitedSubgroupDict = new Dictionary<string, object>
        {
            {"numTrials", inhibitedTrialsCount },
            {"stopSignalDelay", meanStopSignalDelay.sToMs() },
            {"stdDev", stdDevSSD.sToMs() }
        };
        
        // The inhibited subgroup sits under stopTrials, while the correct and incorrect go groups
        // sit under goTrials.
        targetTrialsDict.Add("inhibitedTrials", inhibitedSubgroupDict);

        trialSummaryDict.Add("stopTrials", targetTrialsDict);

        var nonTargetTrialsDict = new Dictionary<string, object>
        {
            {"numTrials", nonTargetTrialsCount }
        };

        var crtSubgroupDict = new Dictionary<string, object>
        {
            {"numTrials", correctGoTrials.Count },
            {"responseTime", meanCorrectResponseTime.sToMs() },
            {"stdDev", stdDevCRT.sToMs() }
        };

        nonTargetTrialsDict.Add("correctTrials", crtSubgroupDict);

        var irtSubgroupDict = new Dictionary<string, object>
        {
            {"numTrials", incorrectGoTrials.Count },
            {"responseTime", meanIncorrectResponseTime.sToMs() },
            {"stdDev", stdDevIRT.sToMs() }
        };

        nonTargetTrialsDict.Add("incorrectTrials", irtSubgroupDict);

        trialSummaryDict.Add("goTrials", nonTargetTrialsDict);

        // Listed in the same largest-first order that was used to pick the spot value.
        trialSummaryDict.Add("orderedResponseTimes", orderedCRTs.Select(t => t.sToMs()).ToList());        

        return trialSummaryDict;
    }
    
#region HELPERS
    /// <summary>
    /// Static and independent of instance state. Builds a root node with app, task, timestamp and
    /// version fields plus fixed sample summary values, then serializes it with MiniJSON and logs
    /// both the dictionary and the JSON string before returning it. The sample uses targetTrials
    /// and nonTargetTrials keys instead of stopTrials and goTrials.
    /// </summary>
    public static string CreateJsonRootDummy()
    {
        // Create root nodes
        var rootDict = new Dictionary<string, object>
        {
            {"app", "WeltenixAssessment"},
            {"task", "stopTask"},
            {"sequenceNumber", 1},
            {"dateTime", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK")},  // UTC ISO 8601 A "round trip" format, that conforms with ISO 8601 specification, complies with ms
            {"buildVersion", BuildVersion.buildVersion},
            {"dataVersion", dataVersionCommon}
        };

        // Create summary nodes
        var trialSummaryDict = new Dictionary<string, object>
        {
            {"SSRT", 600},
            {"ITSSRT", 615},
            {"responseTimeSpotValue", 800},
            {"targetPercentage", 25 },
            {"actualTargetPercentage", 25 },
            {"totalTrials", 96 },
            {"completedAllTrials", true }
        };

        var targetTrialsDict = new Dictionary<string, object>
        {
            {"numTrials", 24 }
        };

        var inhibitedSubgroupDict = new Dictionary<string, object>
        {
            {"numTrials", 11 },
            {"responseTime", 266.7f },
            {"stdDev", 74.5f }
        };

        targetTrialsDict.Add("correctTrials", inhibitedSubgroupDict);

        trialSummaryDict.Add("targetTrials", targetTrialsDict);

        var nonTargetTrialsDict = new Dictionary<string, object>
        {
            {"numTrials", 72 }
        };

        var crtSubgroupDict = new Dictionary<string, object>
        {
            {"numTrials", 62 },
            {"responseTime", 865.3f },
            {"stdDev", 282.7f }
        };
        
        var irtSubgroupDict = new Dictionary<string, object>
        {
            {"numTrials", 62 },
            {"responseTime", 865.3f },
            {"stdDev", 282.7f }
        };

        nonTargetTrialsDict.Add("correctTrials", crtSubgroupDict);
        nonTargetTrialsDict.Add("incorrectTrials", irtSubgroupDict);

        trialSummaryDict.Add("nonTargetTrials", nonTargetTrialsDict);

        // The game summary values are empty strings in the sample.
        var gameSummaryDict = new Dictionary<string, object>
        {
            { "score", "" },
            { "playDuration", "" },
            { "totalPlayDuration", "" }
        };


        // Add summary nodes to the root node
        rootDict.Add("trialSummary", trialSummaryDict);
        rootDict.Add("gameSummary", gameSummaryDict);

        // Serialize the Json and return it as a string
        string json = Json.Serialize(rootDict);

        DebugUtils.LogWarning(Utils.GetContents(rootDict, "JSON dictionary:\n", "\n"));
        DebugUtils.Log($"JSON string:\n{json}");

        return json;
    }
#endregion
}
