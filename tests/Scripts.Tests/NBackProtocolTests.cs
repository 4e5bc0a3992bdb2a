/*
 * Tests NBackProtocol's rules without a game scene: the config check, where targets fall in each
 * block, zero-back, how answers are scored, which presses count in each trial state, the order of
 * block and intermission events, and freeform play. Config builds a fast config with four colour
 * symbols and timings of a few milliseconds, so a whole run stays well inside the 5 s limit that
 * Run enforces. RunAssessment attaches listeners, starts the assessment and ticks Update until
 * onAssessmentEnded fires. Tests that press keys do it from the afterUpdate callback, which runs
 * after each tick and reads currentTrial, currentTrialInBlock and trialState to press only once
 * per trial or per state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;
using Accuracy = NBackProtocol.ResponseAccuracy;
using TrialState = AbstractProtocol.TrialState;

namespace Scripts.Tests.Rules
{
	public class NBackProtocolTests : RuleTestBase
	{
		/// <summary>
		/// stimulusSetSize 4 means the symbols are 0 to 3. Optional arguments keep one block and
		/// zero-back target 0 unless a test sets them.
		/// </summary>
		static NBackProtocolConfig Config(int n, int trials, int targets, int blocks = 1, int zeroBackTarget = 0) => new NBackProtocolConfig
		{
			n = n, trialsPerBlock = trials, targetsPerBlock = targets, blocksPerAssessment = blocks,
			zeroBackTarget = zeroBackTarget, stimulusSetSize = 4, symbolType = NBackProtocolConfig.SymbolTypes.Colours,
			fixateDuration = 0.002f, stimulusDuration = 0.004f, trialDuration = 0.01f, intermissionDuration = 0.03f,
		};

		/// <summary>Runs a whole assessment; returns the symbols shown, in order.</summary>
		static List<int> RunAssessment(NBackProtocol nBack, Action afterUpdate = null)
		{
			var symbols = new List<int>();
			bool ended = false;
			// Listeners are added before StartAssessment so that every stimulus from the first
			// trial on is recorded. They stay attached to the protocol after this returns.
			nBack.onShowStimulus += symbols.Add;
			nBack.onAssessmentEnded += () => ended = true;
			nBack.StartAssessment();
			Run(nBack, () => ended, afterUpdate);
			return symbols;
		}

		/// <summary>
		/// Worked cases: n 1 with -1 targets fails. n 2 with 4 targets needs 2 + 4 = 6 trials but a
		/// block has 5, so it fails. n 2 with 3 targets needs exactly 5, so it passes.
		/// </summary>
		[Theory]
		[InlineData(1, -1, 5, true)]   // negative target count
		[InlineData(2, 4, 5, true)]    // targets + n leading non-targets exceed the block
		[InlineData(2, 3, 5, false)]   // targets + n fill the block exactly
		public void TargetLayout_RejectsTargetsThatDoNotFitAfterTheFirstNTrials(int n, int targets, int trials, bool throws)
		{
			// The constructor sits outside Assert.Throws, so a bad config has to be rejected only
			// when InitializeAssessment runs, with a message starting "Invalid!".
			var nBack = new NBackProtocol(Config(n, trials, targets));
			if (throws)
				Assert.StartsWith("Invalid!", Assert.Throws<Exception>(() => nBack.InitializeAssessment()).Message);
			else
			{
				nBack.InitializeAssessment();
				Assert.True(nBack.IsInitializedAssessment);
			}
		}

		[Fact]
		public void EveryBlock_HasItsTargetCount_NoneInTheFirstNTrials_TargetsRepeatTheSymbolNBack_OthersDiffer()
		{
			// With 3 targets in 7 trials and the first 3 trials barred, the targets take 3 of the
			// 4 trials 3 to 6, in each of the 3 blocks, for 21 symbols in all.
			const int n = 3, trials = 7, targets = 3, blocks = 3;
			var symbols = RunAssessment(new NBackProtocol(Config(n, trials, targets, blocks)));

			// One symbol is shown per trial.
			Assert.Equal(trials * blocks, symbols.Count);
			// g counts across the whole run, so a later block's first n trials are compared with
			// the end of the previous block. For example, in block 1 g = 7 is compared with
			// symbols[4]. The check below therefore also requires that these trials do not repeat
			// across the block boundary.
			for (int block = 0; block < blocks; block++)
			{
				// With four symbols a non-target never repeats the symbol n back, so repeats are exactly the targets.
				var repeats = Enumerable.Range(block * trials, trials)
					.Where(g => g >= n && symbols[g] == symbols[g - n]).Select(g => g - block * trials).ToList();
				// The number of repeats equals the target count exactly, on the grounds given
				// above.
				Assert.Equal(targets, repeats.Count);
				Assert.All(repeats, t => Assert.True(t >= n, $"target at trial {t} of block {block}"));
			}
		}

		[Fact]
		public void ZeroBack_ShowsTheFixedTargetSymbolOnTargetTrialsOnly()
		{
			// n 0 with zero-back target 3 across 6 trials and 2 targets. Symbol 3 has to appear
			// exactly twice, so non-target trials never show it.
			var symbols = RunAssessment(new NBackProtocol(Config(0, 6, 2, zeroBackTarget: 3)));

			Assert.Equal(6, symbols.Count);
			Assert.Equal(2, symbols.Count(s => s == 3));
		}

		[Fact]
		public void Answer_ZeroIsCorrectOnTargetTrials_NonZeroIsCorrectOnOthers()
		{
			// n 1 with 7 trials and 3 targets leaves 4 non-target trials.
			var nBack = new NBackProtocol(Config(1, 7, 3));
			var symbols = new List<int>();
			var seen = new List<(bool target, int answer, bool reportedTarget, Accuracy accuracy)>();
			int answeredTrial = -1, targetAnswers = 0, otherAnswers = 0;
			nBack.onUserResponded += (response, isTarget, accuracy) =>
			{
				// When the response event fires, the current trial's symbol is already the last
				// one recorded. For n 1, a target is a symbol equal to the one just before it.
				int g = symbols.Count - 1;
				seen.Add((g > 0 && symbols[g] == symbols[g - 1], response, isTarget, accuracy));
			};
			// This list belongs to the test. RunAssessment records into its own separate list.
			nBack.onShowStimulus += symbols.Add;

			RunAssessment(nBack, () =>
			{
				// Answers once per trial, on the first tick that sees the Stimulus state.
				if (nBack.trialState != TrialState.Stimulus || answeredTrial == nBack.currentTrial) return;
				answeredTrial = nBack.currentTrial;
				int g = symbols.Count - 1;
				bool target = g > 0 && symbols[g] == symbols[g - 1];
				// Targets are answered 0, 1, 0; non-targets 1, 0, 1, 0, so every pairing occurs.
				((AbstractProtocol)nBack).UserResponded(target ? targetAnswers++ % 2 : 1 - otherAnswers++ % 2);
			});

			// Answer 0 is the target key and 1 the non-target key. Each is correct only on its own
			// kind of trial.
			var expected = new Dictionary<(bool, int), Accuracy>
			{
				{ (true, 0), Accuracy.Correct }, { (true, 1), Accuracy.Incorrect },
				{ (false, 1), Accuracy.Correct }, { (false, 0), Accuracy.Incorrect },
			};
			// Every one of the 7 trials is answered exactly once.
			Assert.Equal(7, seen.Count);
			// 3 targets answered 0, 1, 0 and 4 non-targets answered 1, 0, 1, 0 give all four
			// target/answer pairs.
			Assert.Equal(4, seen.Select(s => (s.target, s.answer)).Distinct().Count());
			Assert.All(seen, s =>
			{
				// The isTarget flag the protocol reports has to agree with the target worked out
				// from the shown symbols.
				Assert.Equal(s.target, s.reportedTarget);
				Assert.Equal(expected[(s.target, s.answer)], s.accuracy);
			});
		}

		[Fact]
		public void PressDuringFixate_IsPrePushAndLocksTheTrial_LaterOrOutOfWindowPressesAreIgnored()
		{
			// One block of 3 trials, n 1, 1 target.
			var nBack = new NBackProtocol(Config(1, 3, 1));
			var answers = new List<(int trial, int response, Accuracy accuracy)>();
			// Keyed by trial and state, so each switch case fires on the first tick of that state
			// and not on later ticks in it.
			var pressed = new HashSet<(int, TrialState)>();
			nBack.onUserRespondedData += e => answers.Add((e.trialInBlock, e.response, e.responseAccuracy));

			// As the game's input does: through the base class, since a literal 0 would pick the UserResponse overload.
			AbstractProtocol input = nBack;
			RunAssessment(nBack, () =>
			{
				int trial = nBack.currentTrialInBlock;
				if (nBack.currentBlock > 0 || !pressed.Add((trial, nBack.trialState))) return;
				switch ((trial, nBack.trialState))
				{
					case (0, TrialState.Fixate): input.UserResponded(0); break;   // pre-push
					case (0, TrialState.Stimulus): input.UserResponded(1); break; // locked out
					case (1, TrialState.New): input.UserResponded(0); break;      // before the fixate
					case (1, TrialState.Stimulus): input.UserResponded(1); input.UserResponded(0); break; // duplicate
					case (1, TrialState.Done): input.UserResponded(0); break;     // after the stimulus
				}
			});

			// Only two presses count: the fixate press on trial 0 and the first stimulus press on
			// trial 1. The later press on trial 0, the press before trial 1's fixate, the
			// duplicate and the press after the stimulus are all ignored.
			Assert.Equal(2, answers.Count);
			Assert.Equal((0, 0, Accuracy.PrePush), answers[0]);
			Assert.Equal((1, 1), (answers[1].trial, answers[1].response));
			// A press during the stimulus gets ordinary scoring. Whether it is correct depends on
			// the random symbols, so only PrePush is ruled out.
			Assert.NotEqual(Accuracy.PrePush, answers[1].accuracy);
		}

		[Fact]
		public void BlockEnd_StartsAnIntermissionBeforeTheNextBlock_LastBlockEndsTheAssessment()
		{
			// Two blocks of 3 trials with a 0.03 s intermission.
			var nBack = new NBackProtocol(Config(1, 3, 1, blocks: 2));
			string trace = string.Empty;
			var watch = new Stopwatch();
			double overshoot = 0, intermission = 0;
			nBack.onShowFixate += () => trace += "F";
			nBack.onBeginBlockIntermission += () =>
			{
				watch.Start();
				// Time past the end of the last trial (a slow frame) counts toward the intermission.
				overshoot = nBack.trialTime - nBack.config.trialDuration;
				trace += "B";
				// When the intermission begins, the counters already point at the first trial of
				// the next block.
				Assert.Equal((1, 0), (nBack.currentBlock, nBack.currentTrialInBlock));
			};
			// The measured intermission is the slow-frame overshoot plus the wall time between the
			// two intermission events.
			nBack.onEndBlockIntermission += () => { intermission = overshoot + watch.Elapsed.TotalSeconds; trace += "E"; };
			nBack.onAssessmentEnded += () => trace += "A";

			RunAssessment(nBack);
			// The extra ticks after the end check that nothing more fires, because the trace has
			// to stay unchanged.
			for (int i = 0; i < 100; i++) nBack.Update();

			// One F per trial: three, then B and E for the intermission, three more, then A once
			// at the end.
			Assert.Equal("FFFBEFFFA", trace);
			// The limit sits a little below the 0.03 s intermission to leave room for timer
			// resolution.
			Assert.True(intermission > 0.025, $"intermission lasted {intermission} s");
		}

		/// <summary>
		/// Case one, n 2: trial 2 repeats trial 0's symbol 1, so it is a target. Trial 3 (3 against
		/// 2) and trial 4 (3 against 1) are not. Case two, n 0: the targets are the trials that
		/// report the zero-back symbol 3.
		/// </summary>
		[Theory]
		[InlineData(2, 0, new[] { 1, 2, 1, 3, 3 }, new[] { false, false, true, false, false })]
		[InlineData(0, 3, new[] { 3, 1, 3 }, new[] { true, false, true })]
		public void Freeform_TargetIsTheReportedSymbolNBack_AndAnswersAreScoredAgainstIt(int n, int zeroBackTarget, int[] reported, bool[] targets)
		{
			var nBack = new NBackProtocol(Config(n, 10, 2, zeroBackTarget: zeroBackTarget));
			nBack.StartFreeform();
			var outcomes = new List<NBackDataEvent>();

			for (int i = 0; i < reported.Length; i++)
			{
				// The protocol fills in this event's trialInBlock and isTarget, which the check
				// below reads after the call.
				var stimulus = new NBackDataEvent(NBackDataEvent.EventType.Stimulus, stimulus: reported[i]);
				// Every trial is answered "target", except the last, which gets no answer.
				var answer = i < reported.Length - 1 ? NBackProtocol.UserResponse.Target : NBackProtocol.UserResponse.NoResponse;
				// The callback receives scored response events. It is not called for NoResponse,
				// so there is one fewer outcome than reported trials.
				nBack.UserRespondedFreeform(answer, stimulus, outcomes.Add);

				Assert.Equal((i, targets[i]), (stimulus.trialInBlock, stimulus.isTarget));
			}

			Assert.Equal(reported.Length - 1, outcomes.Count);
			Assert.All(outcomes, o =>
			{
				// Response 0 is how the Target answer is recorded.
				Assert.Equal(0, o.response);
				// Since every answer is "target", it is correct exactly on the target trials.
				Assert.Equal(targets[o.trialInBlock] ? Accuracy.Correct : Accuracy.Incorrect, o.responseAccuracy);
			});
		}

		[Fact]
		public void Freeform_ServesTargetsFromTheReportedSymbolNBack_AndNonTargetsThatDiffer()
		{
			var nBack = new NBackProtocol(Config(1, 10, 2));
			nBack.StartFreeform();

			// The first symbol is served with the default intent.
			int served = nBack.GetNextStimulusFreeform().stimulus;
			// The reported symbol differs from the served one: a served 2 is reported as 3, a
			// served 3 as 0.
			int reported = (served + 1) % 4;
			nBack.UserRespondedFreeform(NBackProtocol.UserResponse.Target, new NBackDataEvent(stimulus: reported));

			// The reported symbol, not the one served, is what the next target has to repeat.
			Assert.Equal(reported, nBack.GetNextStimulusFreeform(NBackProtocol.StimulusIntent.Target).stimulus);
			// Beyond the reported ones, the served symbols are the reference.
			int previous = nBack.GetNextStimulusFreeform(NBackProtocol.StimulusIntent.Target).stimulus;
			// The second target repeats the first target, which was itself the reported symbol, so
			// the two are equal.
			Assert.Equal(reported, previous);
			// With n 1, each of the 20 non-targets has to differ from the symbol served just
			// before it.
			for (int i = 0; i < 20; i++)
			{
				int next = nBack.GetNextStimulusFreeform(NBackProtocol.StimulusIntent.NonTarget).stimulus;
				Assert.NotEqual(previous, next);
				previous = next;
			}
		}
	}
}
