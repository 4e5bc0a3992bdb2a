/*
 * Plays the N-back and stop-signal assessments end to end against LocalServer. Each test signs in
 * through GameScene, shortens the protocol with Sessions.Short, picks the mode and calls Play. It
 * then steps frames with RunUntil to a given trial and state, presses answer buttons by name, and
 * checks the cue shown, the score and the boss bar. Finally it reads the results JSON the server
 * received through Sessions.Delivered.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using Xunit;
using TrialState = AbstractProtocol.TrialState;

namespace Scripts.Tests
{
	/// <summary>
	/// The N-back and stop-signal assessments, played from the start menu with
	/// short timings, signed in, to their results on the server stand-in.
	/// </summary>
	public class AssessmentJobTests
	{
		[Fact]
		public void NBack_EarlyWrongAndLateAnswersGetTheirCues_ARightOneScoresAndLowersTheBossBar_BlocksPause_ResultsAreSent()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				var game = scene.game;
				// Play begins only after Save.authCode is non-negative; the delivered JSON is
				// later checked for the signed-in alias.
				scene.RunUntil(() => Save.authCode >= 0);
				// Three trials a block over two blocks gives trials 0 to 5, with trial 3 opening
				// the second block.
				Sessions.Short(game.NBack.config, trials: 3, targets: 1, blocks: 2);
				game.Mode = Game.Modes.NBackAssessment;
				game.Play();
				NBackProtocol nBack = game.NBack;
				var symbols = new List<int>();
				// Each shown symbol is appended, so the test reads symbols[i] as trial i's
				// stimulus when it picks answers.
				nBack.onShowStimulus += symbols.Add;
				var stimulus = scene.Find<NBackAssessmentEnemy>("NBackBoss").currentStimulus;

				// Trial 0: a press during the fixate.
				scene.RunUntil(() => nBack.trialState == TrialState.Fixate);
				scene.Press("LeftHi");
				Assert.True(Sessions.Shown("TooSoon"));

				// Trial 1, 1-back: Low answers "same as the last", High "different".
				scene.RunUntil(() => nBack.currentTrial == 1 && nBack.trialState == TrialState.Stimulus);
				Assert.True(stimulus.gameObject.activeSelf);
				// The right buttons answer the trial, and the answer is picked from the recorded
				// symbols, so the score must rise.
				scene.Press(symbols[1] == symbols[0] ? "RightLo" : "RightHi");
				Assert.True(game.score > 0);
				// Two of six trials are over after trial 1, so the bar reads 1 - 2/6, about 0.667,
				// checked to three places.
				Assert.Equal(1 - 2 / 6f, game.uiManager.bossHealthSlider.value, 3);
				Assert.False(stimulus.gameObject.activeSelf);

				// Trial 2: the wrong answer.
				scene.RunUntil(() => nBack.currentTrial == 2 && nBack.trialState == TrialState.Stimulus);
				int score = game.score;
				scene.Press(symbols[2] == symbols[1] ? "LeftHi" : "LeftLo");
				Assert.True(Sessions.Shown("WrongAttack"));
				Assert.Equal(score, game.score);

				scene.RunUntil(() => game.State == Game.States.Intermission);
				scene.RunUntil(() => game.State == Game.States.Playing);

				// Trial 3: no answer until the stimulus hides.
				scene.RunUntil(() => nBack.currentTrial == 3 && nBack.trialState == TrialState.Done);
				Assert.True(Sessions.Shown("TooLate"));

				var json = Sessions.Delivered(scene, server);
				Assert.Equal("1-back", (string)json["observationTask"]);
				Assert.Equal("Assessment", (string)json["observationPurpose"]);
				Assert.Equal(LocalServer.Alias, (string)json["userData"]["alias"]);
				Assert.Equal(game.score, (int)json["gameSummary"]["score"]);
				var summary = json["trialSummary"];
				// The pre-pushed trial has no stimulus onset for its response, so it is left out.
				Assert.Equal(5, (int)summary["totalTrials"]);
				// Trial 1's right answer and trial 2's wrong one must each appear once, in
				// whichever target group they fell.
				foreach (string answer in new[] { "correctTrials", "incorrectTrials" })
					Assert.Equal(1, (int)summary["targetTrials"][answer]["numTrials"] + (int)summary["nonTargetTrials"][answer]["numTrials"]);
			}
		}

		[Fact]
		public void StopSignal_AnEarlyPressAndAFailedStopGetTheirCues_AHeldStopIsBlockedAndScores_TheDelayFollows_ResultsAreSent()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				var game = scene.game;
				scene.RunUntil(() => Save.authCode >= 0);
				var config = (StopTaskProtocolConfig)game.StopTask.config;
				// Four trials a block over two blocks gives trials 0 to 7; the loop waits out the
				// block pause before trial 4.
				Sessions.Short(config, trials: 4, targets: 2, blocks: 2);
				config.stimulusDuration = 0.45f;
				config.trialDuration = 0.85f;
				config.initialStopDelay = 0.1f;
				config.stopDelayDelta = 0.02f;
				game.Mode = Game.Modes.StopTaskAssessment;
				game.Play();
				StopTaskProtocol stop = game.StopTask;
				// A loop trial is a stop trial only when stopTrial, set as the stop signal shows,
				// equals it.
				int shown = -1, stopTrial = -1;
				stop.onShowStimulus += s => shown = s;
				stop.onShowStop += () => stopTrial = stop.currentTrial;
				var boss = scene.Find<StopTaskAssessmentEnemy>("StopTaskBoss");

				scene.RunUntil(() => stop.trialState == TrialState.Fixate);
				scene.Press("LeftHi");
				Assert.True(Sessions.Shown("TooSoon"));

				int goes = 0, stops = 0;
				for (int trial = 1; trial < 8; trial++)
				{
					if (trial == 4) scene.RunUntil(() => game.State == Game.States.Intermission);
					scene.RunUntil(() => stop.currentTrial == trial && stop.trialState == TrialState.Stimulus);
					float delay = stop.currentStopDelay;
					// Past the moment a stop would show.
					scene.RunUntil(() => stop.trialTime > config.fixateDuration + delay + 0.15f);
					Assert.Equal(TrialState.Stimulus, stop.trialState);
					int score = game.score;
					string answer = shown == 0 ? "RightLo" : "RightHi";   // Low 0, High 1
					// On a go trial the right answer raises the score, and the boss bar tracks the
					// protocol's remaining progress.
					if (stopTrial != trial)
					{
						goes++;
						scene.Press(answer);
						Assert.True(game.score > score);
						Assert.Equal(stop.remainingProgress, scene.Find<Slider>("BossHealth").value);
						continue;
					}
					Assert.Equal(Actor.AttackType.Blocking, boss.attackType);
					// The first stop is held until the trial ends, which scores and lengthens the
					// delay by 0.02 s; later stops are answered, which shortens it by 0.02 s.
					if (stops++ == 0)
					{
						scene.RunUntil(() => stop.trialState == TrialState.Done);
						Assert.True(game.score > score);
						Assert.Equal(delay + config.stopDelayDelta, stop.currentStopDelay, 4);
					}
					else
					{
						scene.Press(answer);
						Assert.True(Sessions.Shown("DontAttack"));
						Assert.Equal(delay - config.stopDelayDelta, stop.currentStopDelay, 4);
					}
				}
				Assert.True(stops >= 2, "two stop trials after the first");

				var json = Sessions.Delivered(scene, server);
				Assert.Equal("stoptask", (string)json["observationTask"]);
				Assert.Equal("NIH", (string)json["observationPurpose"]);
				var summary = json["trialSummary"];
				// Eight trials less the pre-pushed trial 0 leave 7, and only the first stop was
				// held back.
				Assert.Equal(7, (int)summary["totalTrials"]);
				Assert.Equal(stops, (int)summary["stopTrials"]["numTrials"]);
				Assert.Equal(1, (int)summary["stopTrials"]["inhibitedTrials"]["numTrials"]);
				Assert.Equal(goes, (int)summary["goTrials"]["correctTrials"]["numTrials"]);
			}
		}
	}
}
