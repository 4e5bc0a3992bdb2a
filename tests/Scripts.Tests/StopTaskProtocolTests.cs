/*
 * Tests StopTaskProtocol's stop-signal timing, its stop-delay staircase and its scoring.
 * OpenStopTask exposes the protected stop schedule and the data manager's events. Start builds
 * one, starts it and can overwrite the schedule, and RunToEnd ticks Update until onAssessmentEnded
 * fires. The constructor forces a one-time warm-up run before any test runs. Tests watch the
 * fixate, stimulus, stop and response events, and press from the afterUpdate callback once the
 * state they need has come.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Accuracy = StopTaskProtocol.ResponseAccuracy;
using Inhibition = StopTaskProtocol.ResponseInhibition;
using EventType = StopTaskDataEvent.EventType;
using TrialState = AbstractProtocol.TrialState;

namespace Scripts.Tests.Rules
{
	public class StopTaskProtocolTests : RuleTestBase
	{
		/// <summary>Opens the protected stop schedule and event log to the tests.</summary>
		class OpenStopTask : StopTaskProtocol
		{
			public OpenStopTask(StopTaskProtocolConfig config) : base(config) { }
			/// <summary>
			/// This returns the schedule list itself, so changes to it change the live schedule.
			/// </summary>
			public List<bool> StopTrials => isATargetTrial;
			/// <summary>
			/// A new list of events is built on each read.
			/// </summary>
			public List<StopTaskDataEvent> Events => dataManager.dataEvents.Cast<StopTaskDataEvent>().ToList();
		}

		// Stimulus from 0.01 s to 0.11 s of each 0.12 s trial. Stop delays stay at 0.05 s or more, so
		// the stop cue comes frames after the stimulus even on a busy machine.
		static StopTaskProtocolConfig Config(int trials, int targets, int blocks, float initialDelay, float delta) => new StopTaskProtocolConfig
		{
			trialsPerBlock = trials, targetsPerBlock = targets, blocksPerAssessment = blocks, stimulusSetSize = 2,
			fixateDuration = 0.01f, stimulusDuration = 0.1f, trialDuration = 0.12f, intermissionDuration = 0.01f,
			initialStopDelay = initialDelay, stopDelayDelta = delta,
		};

		// A first run without stops compiles the trial code, so its frames do not stall a timed test.
		static readonly Lazy<bool> warmedUp = new Lazy<bool>(() =>
		{
			// One trial with no stops runs the trial code once.
			var stopTask = new StopTaskProtocol(Config(1, 0, 1, 1f, 0f));
			stopTask.StartAssessment();
			RunToEnd(stopTask);
			return true;
		});

		/// <summary>
		/// Lazy runs the warm-up only on first use, not again for each test.
		/// </summary>
		public StopTaskProtocolTests() { _ = warmedUp.Value; }

		static OpenStopTask Start(int trials, int targets, int blocks, float initialDelay, float delta, bool[] stops = null)
		{
			var stopTask = new OpenStopTask(Config(trials, targets, blocks, initialDelay, delta));
			stopTask.StartAssessment();
			if (stops != null)
			{
				// The schedule is overwritten in place after StartAssessment. Callers pass one
				// entry per trial.
				stopTask.StopTrials.Clear();
				stopTask.StopTrials.AddRange(stops);
			}
			return stopTask;
		}

		static void RunToEnd(StopTaskProtocol stopTask, Action afterUpdate = null)
		{
			bool ended = false;
			// A new listener is added on each call, and the flag is local to that call.
			stopTask.onAssessmentEnded += () => ended = true;
			Run(stopTask, () => ended, afterUpdate);
		}

		[Fact]
		public void StopCue_AtZeroDelay_WaitsForTheStimulusOfItsTrial()
		{
			// Both trials are stop trials, with a delay of 0 that never changes.
			var stopTask = Start(trials: 2, targets: 2, blocks: 1, initialDelay: 0f, delta: 0f);
			var stops = new List<bool>();
			bool stimulusShown = false;
			// Reset at each fixate, so the flag reflects only the current trial's stimulus.
			stopTask.onShowFixate += () => stimulusShown = false;
			stopTask.onShowStimulus += s => stimulusShown = true;
			stopTask.onShowStop += () => stops.Add(stimulusShown);

			RunToEnd(stopTask);

			Assert.Equal(new[] { true, true }, stops);
		}

		[Fact]
		public void StopCue_ComesOnTheBlocksStopTrialsAfterTheStimulus_AndEachHeldBackStopRaisesTheDelay()
		{
			// 2 blocks of 3 trials with one stop each. The delay starts at 0.05 and moves by
			// 0.005.
			var stopTask = Start(trials: 3, targets: 1, blocks: 2, initialDelay: 0.05f, delta: 0.005f);
			var stops = new List<(int block, bool afterStimulus)>();
			bool stimulusShown = false;
			stopTask.onShowFixate += () => stimulusShown = false;
			stopTask.onShowStimulus += s => stimulusShown = true;
			stopTask.onShowStop += () => stops.Add((stopTask.currentBlock, stimulusShown));

			RunToEnd(stopTask);

			// With no presses every block keeps its one stop.
			Assert.Equal(new[] { (0, true), (1, true) }, stops);
			// Two held-back stops raise the delay twice: 0.05 + 2 × 0.005 = 0.06, compared to 5
			// decimal places.
			Assert.Equal(0.05f + 2 * 0.005f, stopTask.currentStopDelay, 5);
			// The stop signal delay is measured from the stimulus onset of the same trial.
			var events = stopTask.Events;
			Assert.All(events.Where(e => e.eventType == EventType.Stop), stop =>
			{
				var stimulus = events.Single(e => e.eventType == EventType.Stimulus && e.trialCumulative == stop.trialCumulative);
				// The stop event's begin time equals the stimulus's begin time in the same trial,
				// so the delay is counted from stimulus onset.
				Assert.Equal(stimulus.beginTime, stop.beginTime);
				Assert.True(stop.endTime > stop.beginTime);
			});
		}

		[Fact]
		public void PressAfterTheStopCue_FailsToInhibit_AndLowersTheDelayNoFurtherThanZero()
		{
			// A delta of 0.08 taken from 0.05 would give -0.03, which has to be held at 0.
			var stopTask = Start(trials: 1, targets: 1, blocks: 1, initialDelay: 0.05f, delta: 0.08f);
			bool stopShown = false, pressed = false;
			var answers = new List<(bool stop, Accuracy accuracy, Inhibition inhibition)>();
			int stimulus = -1;
			stopTask.onShowStimulus += s => stimulus = s;
			stopTask.onShowStop += () => stopShown = true;
			stopTask.onUserResponded += (response, stop, accuracy, inhibition) => answers.Add((stop, accuracy, inhibition));

			RunToEnd(stopTask, () =>
			{
				// Presses once, with the right key, after the cue and while the stimulus is still
				// up.
				if (!stopShown || pressed || stopTask.trialState != TrialState.Stimulus) return;
				pressed = true;
				stopTask.UserResponded(stimulus);
			});

			// The right key still counts as correct, but the stop failed.
			Assert.Equal(new[] { (true, Accuracy.Correct, Inhibition.FailedToInhibit) }, answers);
			Assert.Equal(0f, stopTask.currentStopDelay);
		}

		[Fact]
		public void PressBeforeTheStopCue_MovesTheStopToTheNextGoTrial_OrDropsItWhenNoneFollows()
		{
			// Stops on trials 0 and 2, with a delay of 0.06 that moves by 0.005.
			var stopTask = Start(trials: 3, targets: 2, blocks: 1, initialDelay: 0.06f, delta: 0.005f, stops: new[] { true, false, true });
			var answers = new List<(int trial, bool stop, Accuracy accuracy, Inhibition inhibition, bool[] schedule)>();
			var stopTrials = new List<int>();
			int stimulus = -1, pressedTrial = -1;
			stopTask.onShowStimulus += s => stimulus = s;
			stopTask.onShowStop += () => stopTrials.Add(stopTask.currentTrialInBlock);
			stopTask.onUserResponded += (response, stop, accuracy, inhibition) =>
				answers.Add((stopTask.currentTrialInBlock, stop, accuracy, inhibition, stopTask.StopTrials.ToArray()));

			// Trials 0 and 2 are answered at stimulus onset, 0 with the right key and 2 with the wrong one.
			RunToEnd(stopTask, () =>
			{
				int trial = stopTask.currentTrialInBlock;
				if (trial == 1 || trial == pressedTrial || stopTask.trialState != TrialState.Stimulus) return;
				pressedTrial = trial;
				// The set size is 2, so 1 - stimulus is always the other key.
				stopTask.UserResponded(trial == 0 ? stimulus : 1 - stimulus);
			});

			Assert.Equal(2, answers.Count);
			Assert.Equal((0, false, Accuracy.Correct, Inhibition.Null), (answers[0].trial, answers[0].stop, answers[0].accuracy, answers[0].inhibition));
			// Trial 0's early press moved its stop to trial 1.
			Assert.Equal(new[] { false, true, true }, answers[0].schedule);
			Assert.Equal((2, false, Accuracy.Incorrect, Inhibition.Null), (answers[1].trial, answers[1].stop, answers[1].accuracy, answers[1].inhibition));
			// No go trial follows trial 2, so its stop is dropped.
			Assert.Equal(new[] { false, true, false }, answers[1].schedule);
			// Only trial 1 shows a cue. The delay is 0.06 - 0.005 - 0.005 + 0.005 = 0.055.
			Assert.Equal(new[] { 1 }, stopTrials);
			// Down for each early press, up for the held-back stop of trial 1.
			Assert.Equal(0.06f - 0.005f, stopTask.currentStopDelay, 5);
		}

		[Fact]
		public void Freeform_PairsAreNumberedInOrder_AStopMakesAPressAFailedStop_AndNoPressLeavesItUnanswered()
		{
			// Freeform play with a 0.01 s initial delay and delta.
			var stopTask = new OpenStopTask(Config(10, 2, 1, 0.01f, 0.01f));
			stopTask.StartFreeform();
			stopTask.Update();

			// Stop shown, then the right key.
			var first = new StopTaskProtocol.StopTaskDataEventPair { stimulusEvent = stopTask.GetNextStimulusFreeform(1) };
			// A frame passes before the stop, so the stimulus gets its frame time first.
			stopTask.Update();
			first.stopEvent = stopTask.GetStopEventFreeform(first.stimulusEvent);
			// Key 1 matches stimulus 1, so it is correct, but it failed to stop.
			stopTask.UserRespondedFreeform(1, first);

			// Stop shown before the stimulus got its frame time, then no press.
			var second = new StopTaskProtocol.StopTaskDataEventPair { stimulusEvent = stopTask.GetNextStimulusFreeform(0) };
			second.stopEvent = stopTask.GetStopEventFreeform(second.stimulusEvent);
			stopTask.Update();
			// With noResponse, no response event is logged for this pair.
			stopTask.UserRespondedFreeform(-1, second, noResponse: true);

			// No stop, wrong key.
			var third = new StopTaskProtocol.StopTaskDataEventPair { stimulusEvent = stopTask.GetNextStimulusFreeform(1) };
			stopTask.Update();
			// Key 0 against stimulus 1 is incorrect, and with no stop the inhibition stays Null.
			stopTask.UserRespondedFreeform(0, third);
			// A last frame follows the final response before the events are read.
			stopTask.Update();

			var rows = stopTask.Events.Select(e => (e.eventType, e.trialCumulative, e.responseAccuracy, e.responseInhibition)).ToArray();
			Assert.Equal(new[]
			{
				(EventType.Stimulus, 0, Accuracy.Null, Inhibition.Null),
				(EventType.Stop, 0, Accuracy.Null, Inhibition.Null),
				(EventType.Response, 0, Accuracy.Correct, Inhibition.FailedToInhibit),
				(EventType.Stimulus, 1, Accuracy.Null, Inhibition.Null),
				(EventType.Stop, 1, Accuracy.Null, Inhibition.Null),
				(EventType.Stimulus, 2, Accuracy.Null, Inhibition.Null),
				(EventType.Response, 2, Accuracy.Incorrect, Inhibition.Null),
			}, rows);
			Assert.NotEqual(-1f, second.stopEvent.beginTimeClose);
			// A stop logged in the same frame as its stimulus shares its close begin time.
			Assert.Equal(second.stimulusEvent.beginTimeClose, second.stopEvent.beginTimeClose);
			// Every event, the last included, has its close end time set.
			Assert.All(stopTask.Events, e => Assert.NotEqual(-1f, e.endTimeClose));
		}
	}
}
