/*
 * Turns the recorded n-back event list into summary statistics and a nested dictionary for the
 * trial summary. CalculateMeasures casts every stored event to NBackDataEvent and drops whole
 * trials that contain an unfinished event. It then splits stimuli and responses by target flag and
 * accuracy, and stores counts, mean response times and standard deviations in fields, some of them
 * inherited. CreateTrialSummaryNode only reads those fields, so CalculateMeasures must run first
 * or the node reports zeros or earlier values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using static NBackProtocol;

public class NBackProtocolDataManager : AbstractProtocolDataManager
{
    // n-back specific constructor.
    public NBackProtocolDataManager(NBackProtocolConfig config)
    {
        // Stored in the base-class field as the general config type, so members below downcast it
        // with as to reach n-back settings.
        this.config = config;
    }

    // Get the n-back-specific task name.
    override protected string task
    {
        // With n set to 2 the task name is "2-back".
        get { return (config as NBackProtocolConfig).n + "-back"; }
    }

    // n-back-specific fields.
    private int correctTargetTrialsCount;
    private int incorrectTargetTrialsCount;
    private int correctNonTargetTrialsCount;
    private int incorrectNonTargetTrialsCount;
    /// <summary>
    /// Set only by CalculateMeasures when a matching non-target response exists, and computed from
    /// event span values.
    /// </summary>
    private float meanCorrectResponseTimeNonTarget;
    private float stdDevCRTNonTarget;
    private float meanIncorrectResponseTimeNonTarget;
    private float stdDevIRTNonTarget;

    // Calculate n-back-specific measures from the event list.
    public void CalculateMeasures()
    {
        // Get complete events.
        List<NBackDataEvent> validEvents = dataEvents.Cast<NBackDataEvent>().ToList();

        // An event counts as incomplete when any checked timestamp is still -1. Cast above throws
        // if any stored event is not an NBackDataEvent.
        var incompleteEvents = from TrialDataEvent e in dataEvents where e.beginTime == -1
                               || e.endTimeClose == -1 || e.endTime == -1 || e.endTimeClose == -1 select e;
        // Remove any trial that contains an incomplete event.
        foreach (var e in incompleteEvents)
        {
            // Each incomplete event gives its own warning, so a trial with two unfinished events
            // is reported twice.
            string warning = string.Format("WARNING: Incompete event {0} in trial {1}. Excluding trial from valid trials.",
                                            (e as NBackDataEvent).eventType, e.trialCumulative);
            DebugUtils.LogWarning(warning);
            warnings.Add(warning);

            // Removes every event sharing the trial number, so a trial's stimulus and response are
            // excluded together and never counted half.
            validEvents.RemoveAll(v => v.trialCumulative == e.trialCumulative);
        }

        // These queries are deferred, so they run over validEvents after the exclusions and re-run
        // on every Count or Any call.
        var stimulusEvents = from NBackDataEvent e in validEvents
                             where e.eventType == NBackDataEvent.EventType.Stimulus
                             select e;
        var responseEvents = from NBackDataEvent e in validEvents
                             where e.eventType == NBackDataEvent.EventType.Response
                             select e;

        var targetEvents = from NBackDataEvent e in stimulusEvents where e.isTarget == true select e;
        // Responses are classed by their own isTarget flag, not by looking up the matching
        // stimulus event.
        var correctTargetResponseEvents = from NBackDataEvent e in responseEvents
                                      where e.responseAccuracy == ResponseAccuracy.Correct
                                      && e.isTarget == true
                                      select e;
        var incorrectTargetResponseEvents = from NBackDataEvent e in responseEvents
                                        where e.responseAccuracy == ResponseAccuracy.Incorrect
                                        && e.isTarget == true
                                        select e;

        var nonTargetEvents = from NBackDataEvent e in stimulusEvents where e.isTarget == false select e;
        var correctNonTargetResponseEvents = from NBackDataEvent e in responseEvents
                                         where e.responseAccuracy == ResponseAccuracy.Correct
                                         && e.isTarget == false
                                         select e;
        var incorrectNonTargetResponseEvents = from NBackDataEvent e in responseEvents
                                           where e.responseAccuracy == ResponseAccuracy.Incorrect
                                           && e.isTarget == false
                                           select e;

        // Compute stats.
        totalTrialsCount = stimulusEvents.Count();
        // totalTrialsCount counts stimulus events left after exclusion, so excluded trials can
        // make completedAllTrials false.
        completedAllTrials = totalTrialsCount >= config.totalTrials;
        targetPercentage = (config as NBackProtocolConfig).targetPercentage;
        targetTrialsCount = targetEvents.Count();
        // Guarded against an empty list; with 20 stimuli of which 6 are targets the result is 0.3.
        actualTargetPercentage = totalTrialsCount == 0 ? 0 : (float)targetTrialsCount / totalTrialsCount;
        correctTargetTrialsCount = correctTargetResponseEvents.Count();
        
        // Without a matching response the mean and deviation are not assigned and keep their
        // previous value, zero on a new instance; Average would throw on an empty sequence.
        if (correctTargetResponseEvents.Any())
        {
            meanCorrectResponseTime = correctTargetResponseEvents.Average(e => e.span);
            stdDevCRT = correctTargetResponseEvents.Select(e => e.span).ToList().StandardDeviation();
        }
        incorrectTargetTrialsCount = incorrectTargetResponseEvents.Count();
        if (incorrectTargetResponseEvents.Any())
        {
            meanIncorrectResponseTime = incorrectTargetResponseEvents.Average(e => e.span);
            stdDevIRT = incorrectTargetResponseEvents.Select(e => e.span).ToList().StandardDeviation();
        }
        nonTargetTrialsCount = nonTargetEvents.Count();
        correctNonTargetTrialsCount = correctNonTargetResponseEvents.Count();
        incorrectNonTargetTrialsCount = incorrectNonTargetResponseEvents.Count();
        if (correctNonTargetResponseEvents.Any())
        {
            meanCorrectResponseTimeNonTarget = correctNonTargetResponseEvents.Average(e => e.span);
            stdDevCRTNonTarget = correctNonTargetResponseEvents.Select(e => e.span).ToList().StandardDeviation();
        }
        if (incorrectNonTargetResponseEvents.Any())
        {
            meanIncorrectResponseTimeNonTarget = incorrectNonTargetResponseEvents.Average(e => e.span);
            stdDevIRTNonTarget = incorrectNonTargetResponseEvents.Select(e => e.span).ToList().StandardDeviation();
        }
    }

    

    // Create the n-back-specific trial summary node.
    public override Dictionary<string, object> CreateTrialSummaryNode()
    {
        // The local variable shadows the field so the n-back-only settings can be read without
        // repeating the cast.
        NBackProtocolConfig config = this.config as NBackProtocolConfig;

        Dictionary<string, object> node = new Dictionary<string, object>();
        node.Add("typeSymbols", config.symbolType);
        node.Add("numSymbols", config.stimulusSetSize);
        node.Add("totalTrials", totalTrialsCount);
        node.Add("completedAllTrials", completedAllTrials);
        // Fractions become whole percentages by truncation toward zero, so 0.3 gives 30 and 0.299
        // gives 29.
        node.Add("targetPercentage", (int)(targetPercentage * 100));
        node.Add("actualTargetPercentage", (int)(actualTargetPercentage * 100));
        Dictionary<string, object> targetTrialsNode = new Dictionary<string, object>();
        targetTrialsNode.Add("numTrials", targetTrialsCount);
        Dictionary<string, object> correctTargetTrialsNode = new Dictionary<string, object>();
        correctTargetTrialsNode.Add("numTrials", correctTargetTrialsCount);
        // Each accuracy group nests under its target or non-target node with the keys numTrials,
        // responseTime and stdDev; Add throws if a key repeats.
        correctTargetTrialsNode.Add("responseTime", meanCorrectResponseTime.sToMs());
        correctTargetTrialsNode.Add("stdDev", stdDevCRT.sToMs());
        targetTrialsNode.Add("correctTrials", correctTargetTrialsNode);
        Dictionary<string, object> incorrectTargetTrialsNode = new Dictionary<string, object>();
        incorrectTargetTrialsNode.Add("numTrials", incorrectTargetTrialsCount);
        incorrectTargetTrialsNode.Add("responseTime", meanIncorrectResponseTime.sToMs());
        incorrectTargetTrialsNode.Add("stdDev", stdDevIRT.sToMs());
        targetTrialsNode.Add("incorrectTrials", incorrectTargetTrialsNode);
        node.Add("targetTrials", targetTrialsNode);
        Dictionary<string, object> nonTargetTrialsNode = new Dictionary<string, object>();
        nonTargetTrialsNode.Add("numTrials", nonTargetTrialsCount);
        Dictionary<string, object> correctNonTargetTrialsNode = new Dictionary<string, object>();
        correctNonTargetTrialsNode.Add("numTrials", correctNonTargetTrialsCount);
        correctNonTargetTrialsNode.Add("responseTime", meanCorrectResponseTimeNonTarget.sToMs());
        correctNonTargetTrialsNode.Add("stdDev", stdDevCRTNonTarget.sToMs());
        nonTargetTrialsNode.Add("correctTrials", correctNonTargetTrialsNode);
        Dictionary<string, object> incorrectNonTargetTrialsNode = new Dictionary<string, object>();
        incorrectNonTargetTrialsNode.Add("numTrials", incorrectNonTargetTrialsCount);
        incorrectNonTargetTrialsNode.Add("responseTime", meanIncorrectResponseTimeNonTarget.sToMs());
        incorrectNonTargetTrialsNode.Add("stdDev", stdDevIRTNonTarget.sToMs());
        nonTargetTrialsNode.Add("incorrectTrials", incorrectNonTargetTrialsNode);
        node.Add("nonTargetTrials", nonTargetTrialsNode);
        return node;
    }
}
