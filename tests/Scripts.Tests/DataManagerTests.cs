/*
 * Tests the N-back and stop-task data managers without a scene. Helpers build events with fixed
 * times, AddData takes them in order and CalculateMeasures fills the summary. Summary serialises
 * that node with MiniJSON and parses it back, so counts, millisecond means and population spreads
 * are checked as they are written. Further tests cover trials dropped for an incomplete (-1) time
 * and their logged warnings, the trial-by-trial table and text, and the root keys, purposes and
 * sequence numbers of the results JSON. Logged comes from RuleTestBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using NB = NBackDataEvent.EventType;
using ST = StopTaskDataEvent.EventType;
using NAcc = NBackProtocol.ResponseAccuracy;
using SAcc = StopTaskProtocol.ResponseAccuracy;
using Inh = StopTaskProtocol.ResponseInhibition;

namespace Scripts.Tests.Rules
{
	public class DataManagerTests : RuleTestBase
	{
		/// <summary>
		/// Expected table text is built with the platform newline, because the manager's strings
		/// are compared against it.
		/// </summary>
		static readonly string NL = Environment.NewLine;
		/// <summary>
		/// Expected head of the warning text, before the per-event warnings.
		/// </summary>
		const string Note = "NOTE: Trials containing any events with incomplete time values (-1) are preserved in trial-by-trial data, but are omitted from summary calculations.";

		// Complete events: stimuli from 0 s to 2 s, responses from 1 s, so a response's span is its time.
		static NBackDataEvent NStim(int trial, bool target) =>
			new NBackDataEvent(NB.Stimulus, trial, 0, trial, NAcc.Null, target, 1, -1, 0, 0, 2, 2);
		/// <summary>
		/// The ending times are set to 1 + span, so a span of 0.25 is summarised as a 250 ms
		/// response time.
		/// </summary>
		static NBackDataEvent NResp(int trial, bool target, NAcc accuracy, float span) =>
			new NBackDataEvent(NB.Response, trial, 0, trial, accuracy, target, 1, 0, 1, 1, 1 + span, 1 + span);
		/// <summary>
		/// Defaults to a 1 s span and Null accuracy and inhibition; for a Stop event the span
		/// stands for the stop-signal delay.
		/// </summary>
		static StopTaskDataEvent SEvent(ST type, int trial, float span = 1, SAcc accuracy = SAcc.Null, Inh inhibition = Inh.Null) =>
			new StopTaskDataEvent(type, trial, 0, trial, accuracy, inhibition, 0, type == ST.Response ? 0 : -1, 1, 1, 1 + span, 1 + span);

		/// <summary>
		/// One-back, 3 targets in 10 trials, one block: the configured target share the summaries
		/// report is 30 percent.
		/// </summary>
		static NBackProtocolDataManager NBackManager(params TrialDataEvent[] events)
		{
			var manager = new NBackProtocolDataManager(new NBackProtocolConfig
			{ n = 1, trialsPerBlock = 10, targetsPerBlock = 3, blocksPerAssessment = 1, symbolType = NBackProtocolConfig.SymbolTypes.Icons });
			events.ToList().ForEach(manager.AddData);
			return manager;
		}

		static StopTaskProtocolDataManager StopManager(IEnumerable<TrialDataEvent> events)
		{
			// Two targets in eight trials over one block gives a configured target share of 25
			// percent.
			var manager = new StopTaskProtocolDataManager(new StopTaskProtocolConfig { trialsPerBlock = 8, targetsPerBlock = 2, blocksPerAssessment = 1 });
			events.ToList().ForEach(manager.AddData);
			return manager;
		}

		/// <summary>JSON read back with dates left as text.</summary>
		internal static JObject Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return JObject.Load(reader);
		}

		/// <summary>The summary node as it is written into the results JSON.</summary>
		static JObject Summary(AbstractProtocolDataManager manager) => Parse(MiniJSON.Json.Serialize(manager.CreateTrialSummaryNode()));

		/// <summary>
		/// Compares count, mean and spread as one tuple so a failure shows all three.
		/// </summary>
		static void AssertGroup(JToken node, int count, int ms, int stdDevMs) =>
			Assert.Equal((count, ms, stdDevMs), ((int)node["numTrials"], (int)node["responseTime"], (int)node["stdDev"]));

		[Fact]
		public void NBackSummary_CountsTrialsAndAnswersByTarget_WithMeansAndPopulationSpreadsInMs()
		{
			var manager = NBackManager(
				NStim(0, true), NResp(0, true, NAcc.Correct, 0.25f),
				NStim(1, true), NResp(1, true, NAcc.Correct, 0.25f),
				NStim(2, true), NResp(2, true, NAcc.Correct, 1f),
				NStim(3, true), NResp(3, true, NAcc.Incorrect, 0.75f),
				NStim(4, false), NResp(4, false, NAcc.Correct, 0.5f),
				NStim(5, false), NResp(5, false, NAcc.Correct, 1f),
				NStim(6, false), NResp(6, false, NAcc.Incorrect, 0.25f),
				NStim(7, false), NResp(7, false, NAcc.PrePush, 0.1f),
				NStim(8, false));
			manager.CalculateMeasures();
			var summary = Summary(manager);

			// completedAllTrials is false here, with 9 of the 10 configured trials present.
			Assert.Equal(("Icons", 4, 9, false), ((string)summary["typeSymbols"], (int)summary["numSymbols"], (int)summary["totalTrials"], (bool)summary["completedAllTrials"]));
			// 3 of 10 configured; 4 of 9 shown, truncated to whole percent.
			Assert.Equal((30, 44), ((int)summary["targetPercentage"], (int)summary["actualTargetPercentage"]));
			Assert.Equal(4, (int)summary["targetTrials"]["numTrials"]);
			// 0.25, 0.25, 1: mean 0.5 s, population spread sqrt(0.125) s.
			AssertGroup(summary["targetTrials"]["correctTrials"], 3, 500, 353);
			AssertGroup(summary["targetTrials"]["incorrectTrials"], 1, 750, 0);
			// The pre-push and the unanswered stimulus count as non-target trials, in neither answer group.
			Assert.Equal(5, (int)summary["nonTargetTrials"]["numTrials"]);
			// Non-target right answers took 0.5 and 1 s: a mean of 750 ms and a population spread
			// of 250 ms.
			AssertGroup(summary["nonTargetTrials"]["correctTrials"], 2, 750, 250);
			AssertGroup(summary["nonTargetTrials"]["incorrectTrials"], 1, 250, 0);
		}

		[Fact]
		public void NBack_TrialWithAnIncompleteEvent_IsLeftOutOfTheSummaryButKeptInTheTable_WithAWarningPerEvent()
		{
			var stimulus1 = NStim(1, true); stimulus1.endTime = -1;
			var response1 = NResp(1, true, NAcc.Correct, 0.5f); response1.beginTime = -1;
			var fixate2 = new NBackDataEvent(NB.Fixate, 2, 0, 2, NAcc.Null, false, -1, -1, 0, 0, 1, -1);
			// Trial 1 has a stimulus end and a response begin of -1, and trial 2's fixate has -1
			// times, so only trial 0 counts.
			var manager = NBackManager(NStim(0, true), NResp(0, true, NAcc.Correct, 0.5f), stimulus1, response1, fixate2, NStim(2, false));
			manager.CalculateMeasures();

			var summary = Summary(manager);
			Assert.Equal(1, (int)summary["totalTrials"]);
			AssertGroup(summary["targetTrials"]["correctTrials"], 1, 500, 0);
			Assert.Equal(0, (int)summary["nonTargetTrials"]["numTrials"]);

			// One warning per incomplete event, in the order the events were added, with the text
			// exactly as logged.
			var warnings = new[] { "Stimulus in trial 1", "Response in trial 1", "Fixate in trial 2" }
				.Select(w => $"WARNING: Incompete event {w}. Excluding trial from valid trials.").ToList();
			Assert.Equal(warnings, Logged("Warning").Where(m => m.StartsWith("WARNING: Incompete")));
			var table = manager.CreateTrialByTrialNode();
			Assert.Equal(Note + NL + string.Concat(warnings.Select(w => w + NL)), table["warning"]);
			// All six events stay in the table, the excluded ones included.
			Assert.Equal(6, ((List<List<object>>)table["data"]).Count);
			// The text form ends with a blank line, then the note and the warnings, each on its
			// own line.
			Assert.EndsWith(NL + NL + Note + NL + string.Concat(warnings.Select(w => w + NL)), manager.GetTrialByTrialString());
		}

		static List<TrialDataEvent> StopTrials() => new List<TrialDataEvent>
		{
			// Go trials 0-4: four right answers in 0.25-1 s, one wrong.
			SEvent(ST.Stimulus, 0), SEvent(ST.Response, 0, 0.25f, SAcc.Correct),
			SEvent(ST.Stimulus, 1), SEvent(ST.Response, 1, 0.5f, SAcc.Correct),
			SEvent(ST.Stimulus, 2), SEvent(ST.Response, 2, 0.75f, SAcc.Correct),
			SEvent(ST.Stimulus, 3), SEvent(ST.Response, 3, 1f, SAcc.Correct),
			SEvent(ST.Stimulus, 4), SEvent(ST.Response, 4, 0.5f, SAcc.Incorrect),
			// Stop trial 5 held back after a 0.25 s delay; stop trial 6 pressed after a 0.5 s delay.
			SEvent(ST.Stimulus, 5), SEvent(ST.Stop, 5, 0.25f),
			SEvent(ST.Stimulus, 6), SEvent(ST.Stop, 6, 0.5f), SEvent(ST.Response, 6, 0.75f, SAcc.Correct, Inh.FailedToInhibit),
		};

		[Fact]
		public void StopSummary_CountsGoAndStopTrials_AndTakesSsrtAndSpotValueFromGoTimesAndStopDelays()
		{
			var manager = StopManager(StopTrials());
			manager.CalculateMeasures();
			var summary = Summary(manager);

			// Seven of eight configured trials are present; 2 of 8 configured targets is 25
			// percent, and 2 of 7 shown truncates to 28.
			Assert.Equal((7, false, 25, 28), ((int)summary["totalTrials"], (bool)summary["completedAllTrials"], (int)summary["targetPercentage"], (int)summary["actualTargetPercentage"]));
			Assert.Equal(2, (int)summary["stopTrials"]["numTrials"]);
			var inhibited = summary["stopTrials"]["inhibitedTrials"];
			// 375 and 125 ms are the mean and population spread of both stop delays, 0.25 and 0.5
			// s, though only one stop was held back.
			Assert.Equal((1, 375, 125), ((int)inhibited["numTrials"], (int)inhibited["stopSignalDelay"], (int)inhibited["stdDev"]));
			Assert.Equal(5, (int)summary["goTrials"]["numTrials"]);
			// The failed stop's press is not a go answer: mean of 0.25-1 is 0.625 s, population spread 0.2795 s.
			AssertGroup(summary["goTrials"]["correctTrials"], 4, 625, 279);
			AssertGroup(summary["goTrials"]["incorrectTrials"], 1, 500, 0);
			// Only the correct go times, slowest first, in ms.
			Assert.Equal(new[] { 1000, 750, 500, 250 }, summary["orderedResponseTimes"].ToObject<int[]>());
			// SSRT = 0.625 - 0.375; half the stops held back, so the spot value is ordered time [2] = 0.5, minus 0.375.
			Assert.Equal((250, 500, 125), ((int)summary["SSRT"], (int)summary["responseTimeSpotValue"], (int)summary["ITSSRT"]));
		}

		[Fact]
		public void StopSpotValue_WhenEveryStopIsHeldBack_IsTheFastestGoTime()
		{
			// Without trial 6 the only stop is trial 5, held back after a 0.25 s delay.
			var manager = StopManager(StopTrials().Where(e => e.trialCumulative != 6));
			manager.CalculateMeasures();
			var summary = Summary(manager);

			// When every stop is held back, the spot value is the fastest go time, 250 ms; minus
			// the 250 ms mean delay, that leaves 0.
			Assert.Equal((250, 0), ((int)summary["responseTimeSpotValue"], (int)summary["ITSSRT"]));
		}

		[Fact]
		public void Stop_TrialWithAnIncompleteEvent_IsLeftOutOfTheSummary_WithAWarning()
		{
			var events = StopTrials();
			// An unknown end close on trial 5's stop drops that trial, leaving six trials and only
			// the failed stop of trial 6.
			events.Single(e => e.trialCumulative == 5 && ((StopTaskDataEvent)e).eventType == ST.Stop).endTimeClose = -1;
			var manager = StopManager(events);
			manager.CalculateMeasures();
			var summary = Summary(manager);

			Assert.Equal((6, 1, 0), ((int)summary["totalTrials"], (int)summary["stopTrials"]["numTrials"], (int)summary["stopTrials"]["inhibitedTrials"]["numTrials"]));
			const string warning = "WARNING: Incompete event Stop in trial 5. Excluding trial from valid trials.";
			Assert.Contains(warning, Logged("Warning"));
			Assert.Equal(Note + NL + warning + NL, manager.CreateTrialByTrialNode()["warning"]);
		}

		[Fact]
		public void TrialByTrial_TakesColumnsFromTheFirstEvent_AndListsEveryEventInOrder()
		{
			var events = new TrialDataEvent[] { NStim(0, false), NResp(0, false, NAcc.Correct, 0.5f), NStim(1, true) };
			var manager = NBackManager(events);

			var table = manager.CreateTrialByTrialNode();
			// With every event complete there is no warning key.
			Assert.Equal(new[] { "columns", "data" }, table.Keys);
			Assert.Equal(new object[] { "Event", "Accuracy", "Is Target", "Cumulative Trial", "Trial In Block", "Block", "Stimulus", "Response",
				"Begin (s)", "Begin Close (s)", "Begin Error (s)", "End (s)", "End Close (s)", "End Error (s)", "Span (s)", "Span Error (s)" }, (List<object>)table["columns"]);
			// Each data row is that event's values list, in the order the events were added.
			Assert.Equal(events.Select(e => e.GetValuesList()), (List<List<object>>)table["data"]);
			// The text form is the first event's headings line, then one values line per event,
			// each ending in NL.
			Assert.Equal(string.Concat(new[] { events[0].GetHeadingsString() }.Concat(events.Select(e => e.GetValuesString())).Select(l => l + NL)),
				manager.GetTrialByTrialString());

			// A manager with no events gives an empty node and an empty string.
			var empty = NBackManager();
			Assert.Empty(empty.CreateTrialByTrialNode());
			Assert.Equal(string.Empty, empty.GetTrialByTrialString());
		}

		[Fact]
		public void ResultsJson_CarriesTheRootKeysInOrder_NumbersEachReport_AndLeavesOutAnEmptyTable()
		{
			var nBack = NBackManager(NStim(0, true), NResp(0, true, NAcc.Correct, 0.5f));
			// playSeconds comes back as gameSummary.playDuration.
			nBack.SetGameSummaryData(new AbstractProtocol.GameSummaryData { score = 42, playSeconds = 7 });
			nBack.CalculateMeasures();
			var stop = StopManager(new TrialDataEvent[0]);
			stop.CalculateMeasures();
			// Each CreateJsonDataText call takes the next sequence number, so the two reports
			// below get sequence + 1 and sequence + 2.
			int sequence = Save.sequenceNumber;

			var first = Parse(nBack.CreateJsonDataText(AbstractProtocolDataManager.TaskPurpose.Assessment));
			var second = Parse(stop.CreateJsonDataText(AbstractProtocolDataManager.TaskPurpose.Remediation));

			var keys = new List<string> { "source", "observationPurpose", "observationTask", "createdAt", "userData", "localTime", "deviceModel",
				"deviceType", "operatingSystem", "sequenceNumber", "buildVersion", "dataVersion", "trialSummary", "gameSummary", "trialByTrial" };
			Assert.Equal(keys, first.Properties().Select(p => p.Name));
			Assert.Equal(("NinjaReflexes", "Assessment", "1-back", sequence + 1, "2.0.1"),
				((string)first["source"], (string)first["observationPurpose"], (string)first["observationTask"], (int)first["sequenceNumber"], (string)first["dataVersion"]));
			Assert.Equal(BuildVersion.buildVersion, (string)first["buildVersion"]);
			// createdAt is UTC with milliseconds, kept as text by Parse.
			Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{3}Z$", (string)first["createdAt"]);
			Assert.Equal((42, 7), ((int)first["gameSummary"]["score"], (int)first["gameSummary"]["playDuration"]));
			Assert.Equal(1, (int)first["trialSummary"]["targetTrials"]["correctTrials"]["numTrials"]);
			Assert.Equal(2, first["trialByTrial"]["data"].Count());

			// The stop manager has no events, so its JSON leaves out trialByTrial while the other
			// keys keep their order.
			keys.Remove("trialByTrial");
			Assert.Equal(keys, second.Properties().Select(p => p.Name));
			Assert.Equal(("Remediation", "stoptask", sequence + 2), ((string)second["observationPurpose"], (string)second["observationTask"], (int)second["sequenceNumber"]));
		}
	}
}
