/*
 * Tests that drive a built scene through typed host commands ("add", "set", "call", "wait",
 * "press") and then check component state, animator triggers and logged messages. Most tests build
 * their own GameScene in a using block; the protocol test instead resets the engine and loads a
 * scene by name. Static state that outlives a scene, such as UIManager.showFPS, Engine.LoadScene
 * and the Debug.Logged handler, is restored in finally blocks so later tests start from defaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ninja;
using TMPro;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
	/// <summary>
	/// The frame rate counter and the editor helpers, driven by the host's typed commands.
	/// </summary>
	public class EditorJobTests
	{
		/// <summary>
		/// Returns the last object in Engine.Objects whose name starts with the prefix plus
		/// "(Clone)", so among several spawned clones the last listed one wins; Last throws when
		/// none exists.
		/// </summary>
		static GameObject Spawned(string prefix) => Engine.Objects.Last(o => o.name.StartsWith(prefix + "(Clone)"));

		[Fact]
		public void FpsToggle_ShowsFramesPerSecondInFpsText_HidesIt_ShownWhilePlaying_AndIsRememberedForTheNextScene()
		{
			// UIManager.showFPS is static and outlives the first scene, which the second scene
			// relies on, so finally must set it back to false for other tests.
			try
			{
				using (var scene = new GameScene())
				{
					var text = scene.Find<TextMeshProUGUI>("FpsText");
					// The counter text starts hidden because the toggle starts off.
					Assert.False(text.gameObject.activeInHierarchy);

					Sessions.Do(scene, "set FpsToggle isOn true", "wait 1");
					Assert.True(text.gameObject.activeInHierarchy);
					// One second of waiting gives a reading of 60: the text shows the whole
					// number, while Framerate.Instance.fps is checked to within 0.5.
					Assert.Equal("60", text.text);
					Assert.Equal(60, Framerate.Instance.fps, 0.5f);

					Sessions.Do(scene, "set FpsToggle isOn false", "wait 0.1");
					Assert.False(text.gameObject.activeInHierarchy);
					// The text is overwritten with "stale" after Play, so the check below proves
					// the counter keeps rewriting it during play.
					Sessions.Do(scene, "set FpsToggle isOn true", "call Game Play", "set FpsText text stale", "wait 1");
					Assert.True(text.gameObject.activeInHierarchy);
					Assert.Equal("60", text.text);
					Assert.Empty(scene.Logged("Error"));
				}
				// FramesPerSecondToggleManager sets the toggle from UIManager.showFPS at its Start.
				using (var scene = new GameScene())
				{
					// This is a fresh scene, yet the toggle is on, because the static showFPS set
					// by the toggle above carries over.
					Assert.True(scene.Find<UnityEngine.UI.Toggle>("FpsToggle").isOn);
					Assert.Empty(scene.Logged("Error"));
				}
			}
			finally { UIManager.showFPS = false; }
		}

		[Fact]
		public void ProtocolTestScene_StartsTwoBack_AndTakesTheArrowKeys_UntilStopped()
		{
			var logs = new List<string>();
			// Each message is stored as "level: message", so the assertions can match on prefixes
			// such as "Log: " and "Error".
			System.Action<string, string> onLogged = (level, message) => { lock (logs) logs.Add(level + ": " + message); };
			Debug.Logged += onLogged;
			// The current scene loader is kept so finally can restore it; meanwhile
			// Host.Scenes.Build lets SceneManager.LoadScene build the ProtocolTest scene.
			var loadScene = Engine.LoadScene;
			try
			{
				// The engine is cleared before a scene other than the one GameScene builds is
				// loaded.
				Engine.Reset();
				Engine.LoadScene = Host.Scenes.Build;
				UnityEngine.SceneManagement.SceneManager.LoadScene("ProtocolTest");
				var test = Host.Commands.Find("ProtocolTest").GetComponent<ProtocolTest>();
				Engine.RunRealTime(0.7f);   // past the default 0.5 s fixate: the first stimulus shows
				// The chosen protocol is the 2-back, held in both nBack and aProtocol as the same
				// object.
				Assert.Same(test.nBack, test.aProtocol);
				Assert.Contains(logs, l => l.StartsWith("Log: Creating 2-Back :::"));
				Assert.Contains(logs, l => l.Contains("Stimulus package *"));

				// RightArrow is response 1 ("new"); the first two trials of a 2-back are never targets.
				Host.Commands.Execute("press RightArrow", TextWriter.Null);
				Engine.Frame(GameScene.FrameTime);
				// The log line is matched exactly, colour markup included.
				Assert.Contains("Log: User responded TARGET. <color=lime>Correct</color>", logs);

				Host.Commands.Execute("set ProtocolTest stop true", TextWriter.Null);
				Engine.Frame(GameScene.FrameTime);
				// The end message is matched with its trailing newline.
				Assert.Contains("Log: ASSESSMENT ENDED\n", logs);
				Assert.DoesNotContain(logs, l => l.StartsWith("Error"));
			}
			finally
			{
				// Unsubscribing, restoring the loader and resetting keep later tests from logging
				// into this list or loading through Host.Scenes.Build.
				Debug.Logged -= onLogged;
				Engine.LoadScene = loadScene;
				Engine.Reset();
			}
		}

		[Fact]
		public void InspectorHelpers_InTheMenu_DoWhatTheirFlagsSay()
		{
			using (var scene = new GameScene())
			{
				var player = scene.game.player;
				// EditorOnly: the player's hit points at its Start.
				Sessions.Do(scene, "add Game EditorOnly", "set Game playerHitpoints 7", "wait 0.05");
				Assert.Equal(7, player.hitpoints);

				// TestAnimationAdapter on the player: one-shot flags, the move toggle and the beam.
				Sessions.Do(scene, "add Player TestAnimationAdapter", "set Player beamToTest BlueBeam", "set Player beamStartAnchor BeamAnchorL",
					"set Player beamEndAnchor BeamAnchorR", "set Player attackHi true", "set Player move true", "set Player beam true", "wait 0.05");
				var animator = scene.Find<Animator>("PlayerModel");
				// attackHi fires Attack3Trigger and move sets the Moving bool on the player's
				// model.
				Assert.Contains("Attack3Trigger", animator.triggers);
				Assert.True(animator.bools["Moving"]);
				Assert.True(scene.Find<Beam>("BlueBeam").isActive);
				// A second beam request turns the active beam off, so the flag acts as a toggle,
				// while attackLo fires the low attack trigger.
				Sessions.Do(scene, "set Player beam true", "set Player attackLo true", "wait 0.05");
				Assert.False(scene.Find<Beam>("BlueBeam").isActive);
				Assert.Contains("AttackKick2Trigger", animator.triggers);

				// UITester on the UI: init hides the start menu, on shows and pulses the first high score, off hides them.
				Sessions.Do(scene, "add UI UITester", "set UI init true", "set UI on true", "wait 0.05");
				Assert.False(Host.Commands.Find("StartMenu").activeSelf);
				Assert.True(Host.Commands.Find("HighScores").activeSelf);
				var first = scene.Find<Animator>("HighScore1");
				Assert.True(first.enabled);
				// The pulsed high score animator runs at double speed.
				Assert.Equal(2, first.speed);
				Assert.Contains("pulse1", first.triggers);
				Sessions.Do(scene, "set UI off true", "wait 0.05");
				Assert.False(Host.Commands.Find("HighScores").activeSelf);

				// PerlinShake.startShake on the camera.
				Sessions.Do(scene, "set \"Main Camera\" startShake true", "wait 0.05");
				Assert.True(scene.Find<PerlinShake>("Main Camera").isShaking);

				// EnemySpawner.spawnNow, also outside play; TutorialEnemy.testAttack and testApproach on the tutorial
				// enemy it spawns, once it has walked up and waits.
				Sessions.Do(scene, "set BrawlTutorialSpawner1 spawnNow true", "wait 3");
				// "wait 3" gives the spawned tutorial enemy time to walk up, after which it stands
				// Idle.
				var tutor = Spawned("SimpleTutorialEnemy").GetComponent<SimpleTutorialEnemy>();
				Assert.Equal(Enemy.States.Idle, tutor.state);
				Sessions.Do(scene, "set \"" + tutor.name + "\" testAttack true", "wait 0.05");
				Assert.Equal(Enemy.States.Attacking, tutor.state);
				Sessions.Do(scene, "wait 2");
				// Two seconds after testAttack the blow has landed: hit points go from 7 to 6.
				Assert.Equal(6, player.hitpoints);
				// The enemy is moved to x = 6; half a second later it is still there, so while
				// idle it does not approach on its own.
				tutor.transform.position = new Vector3(6, 0, 0);
				Sessions.Do(scene, "wait 0.5");
				Assert.Equal(6, tutor.transform.position.x);
				Sessions.Do(scene, "set \"" + tutor.name + "\" testApproach true", "wait 0.05");
				Assert.Equal(Enemy.States.Moving, tutor.state);
				// testApproach puts it in the Moving state and toward the player, so x drops below
				// 6.
				Assert.True(tutor.transform.position.x < 6);
				Assert.Contains("testApproach\n", scene.Logged("Log"));

				// CustomClickEvent: a click hands its animator and delay to the event's handler.
				Sessions.Do(scene, "add Heart1 CustomClickEvent", "set Heart1 anim Heart1", "set Heart1 delay 0.5", "set Heart1 myEvent Heart1 ReceivingMethod", "call Heart1 OnPointerClick");
				// The handler's log line is matched only by its start and end, so the text between
				// the name and the delay can vary.
				Assert.Contains(scene.Logged("Log"), l => l.StartsWith("ReceivingMethod Heart1") && l.EndsWith(" 0.5"));
				Assert.Empty(scene.Logged("Error"));
			}
		}

		[Fact]
		public void TestAssessmentEnemyTeleport_SmokeBombsTheStopTaskBossAwayFromThePlayer()
		{
			using (var scene = new GameScene())
			{
				Sessions.Do(scene, "set Game Mode StopTaskAssessment", "call Game Play", "wait 1");
				var boss = scene.Find<StopTaskAssessmentEnemy>("StopTaskBoss");
				// After one second of StopTask play the boss has closed in to within 2.5 of its
				// target.
				Assert.True(boss.distanceToTarget < 2.5f);
				Sessions.Do(scene, "add Game TestAssessmentEnemy", "set Game assessmentEnemy StopTaskBoss", "set Game teleport true", "wait 0.02");
				// One teleport leaves the boss more than 6 away and walking back.
				Assert.True(boss.distanceToTarget > 6, "distance " + boss.distanceToTarget);
				Assert.Equal(Enemy.States.Moving, boss.state);
				// The teleport flag is cleared once used, so each set gives one teleport.
				Assert.False(scene.Find<TestAssessmentEnemy>("Game").teleport);
			}
		}
	}
}
