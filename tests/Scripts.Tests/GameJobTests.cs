/*
 * Plays the Main scene frame by frame with scripted button presses and checks scores, hit points,
 * animator triggers, high scores and the result files sent to a LocalServer. Until steps game
 * frames until a condition holds or fails after a time limit. Fight plays as a player who knows
 * the rules: it picks the nearest enemy in reach that Answer gives an attack for and presses that
 * side and height. Track and SameAsBefore keep the symbols memory creeps have shown so a creep's
 * right answer can be derived. Most tests seed UnityEngine.Random so their waves repeat run after
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ninja;
using UnityEngine;
using Xunit;
using AttackType = Actor.AttackType;

namespace Scripts.Tests
{
	/// <summary>
	/// The brawl modes, boss duel, tutorials, high scores and scenery, played in the Main scene as the
	/// host builds it.
	/// </summary>
	public class GameJobTests
	{
		/// <summary>Game-time frames until the condition holds; fails after that much game time.</summary>
		internal static void Until(GameScene scene, Func<bool> done, float seconds)
		{
			// The condition is checked before each frame, so one that already holds costs no
			// frame; t grows by FrameTime per frame, and the assert fails once t reaches the
			// limit.
			for (float t = 0; !done(); t += GameScene.FrameTime)
			{
				Assert.True(t < seconds, "not there within " + seconds + " s of game time");
				scene.Frame();
			}
		}

		/// <summary>
		/// Each read builds a fresh list from the registry, so it always holds the enemies present
		/// now.
		/// </summary>
		static List<Enemy> Enemies => EnemyRegistry.GetEnemies().ToList();

		static List<JObject> Delivered(GameScene scene, LocalServer server, int count)
		{
			// Waits until exactly count result files exist, then parses each file as JSON.
			scene.RunUntil(() => server.Results().Length == count);
			return server.Results().Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
		}

		/// <summary>
		/// One frame of play by a player who knows the rules: the nearest enemy in reach that can be
		/// hit gets the attack it asks for. Returns it, or null when nothing was attacked.
		/// </summary>
		static Enemy Fight(GameScene scene, List<NBackDataEvent> shown)
		{
			Player player = scene.game.player;
			// Creeps' symbols are recorded before answering, so a creep shown this frame is
			// already in the list.
			Track(shown);
			Enemy target = null;
			AttackType type = AttackType.Null;
			// reach starts at the attack range and shrinks to each chosen enemy's distance; an
			// enemy farther than that is skipped, so the nearest answerable enemy wins and, on a
			// tie, the later one.
			float reach = player.attackRange;
			// While the player is busy no enemy is considered, so the frame simply passes.
			foreach (Enemy enemy in player.isBusy ? new List<Enemy>() : Enemies)
			{
				float distance = Mathf.Abs(enemy.transform.position.x - player.transform.position.x);
				AttackType answer = Answer(enemy, shown);
				if (distance > reach || answer == AttackType.Null) continue;
				target = enemy;
				type = answer;
				reach = distance;
			}
			if (target == null)
			{
				// A frame still runs when nothing is attacked, so Until loops advance game time.
				scene.Frame();
				return null;
			}
			string side = target.transform.position.x < player.transform.position.x ? "Left" : "Right";
			// For example, an enemy at lower x that wants a High attack gives "LeftHi"; Press runs
			// the frame itself.
			scene.Press(side + (type == AttackType.High ? "Hi" : "Lo"));
			return target;
		}

		/// <summary>Keeps the symbols the creeps have shown, in order.</summary>
		static void Track(List<NBackDataEvent> shown)
		{
			foreach (var creep in EnemyRegistry.GetEnemies().OfType<MemoryEnemy>())
			{
				var symbol = creep.GetComponent<MemoryAttack>().stimulusEvent;
				// A symbol already in the list is not added again, so the list keeps the order of
				// first sight.
				if (symbol != null && !shown.Contains(symbol)) shown.Add(symbol);
			}
		}

		static AttackType Answer(Enemy enemy, List<NBackDataEvent> shown)
		{
			switch (enemy)
			{
				case MultiAttackEnemy emok:
					// An emok is answered with the attack it is currently vulnerable to, and only
					// while it has hit points left.
					return emok.hitpoints > 0 ? emok.currentVulnerability : AttackType.Null;
				case BlockingEnemy orb:
					// An orb takes only High, and never while it is attacking.
					return orb.state == Enemy.States.Attacking ? AttackType.Null : AttackType.High;
				case MemoryEnemy creep:
					if (!creep.CheckAttackableBy(null)) return AttackType.Null;
					// Low answers a repeated symbol, High a different one.
					return SameAsBefore(creep, shown) ? AttackType.Low : AttackType.High;
				default:
					return AttackType.High;
			}
		}

		/// <summary>1-back: the creep's symbol is the one last answered (or let pass).</summary>
		static bool SameAsBefore(MemoryEnemy creep, List<NBackDataEvent> shown)
		{
			var now = creep.GetComponent<MemoryAttack>().stimulusEvent;
			// Events with a negative trialInBlock are left out; among the rest the highest trial
			// counts, so trials -1, 0 and 1 give trial 1.
			var before = shown.Where(s => s.trialInBlock >= 0).OrderBy(s => s.trialInBlock).LastOrDefault();
			// With no earlier symbol the creep counts as different and gets High.
			return before != null && before.stimulus == now.stimulus;
		}

		static Animator Animator(string name) => Host.Commands.Find(name).GetComponent<Animator>();

		[Fact]
		public void Twitch_EnemiesWalkUpTheLaneAndAreBeaten_TheirHitsCostHearts_DeathShowsTheHighScore_EmokResultsAreSent()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				var game = scene.game;
				Player player = game.player;
				// Play only starts once Save.authCode is non-negative.
				scene.RunUntil(() => Save.authCode >= 0);
				UnityEngine.Random.InitState(1);
				game.Play();

				Until(scene, () => Enemies.Any(e => e.state == Enemy.States.Thinking), 10);
				Vector3 first = Enemies[0].transform.position;
				Assert.Equal(0, first.y);
				Assert.Equal(0, first.z);
				// The first enemy to stop and think stands on the lane, at least 1.6 from the
				// player and within its own attack range.
				Assert.InRange(Mathf.Abs(first.x - player.transform.position.x), 1.6f, Enemies[0].attackRange);

				var shown = new List<NBackDataEvent>();
				Until(scene, () => Fight(scene, shown) != null, 5);
				Until(scene, () => !player.isBusy, 1);
				// Beating the first enemy scores 10.
				Assert.Equal(10, game.score);
				int emokHits = 0;
				Until(scene, () =>
				{
					var emok = Fight(scene, shown) as MultiAttackEnemy;
					if (emok != null) Assert.Same(emok, player.targetEnemy);
					// Fighting continues until two hits on emoks have landed, each with the emok
					// as the player's target.
					return emok != null && ++emokHits == 2;
				}, 120);
				Assert.InRange(game.waveSpawner.waveCount, 4, 6);
				Assert.Equal(3, player.hitpoints);

				// Now the player stands still: each enemy hit costs a heart and shakes the camera, also
				// after the health bar was switched off and on.
				var healthBar = scene.Find<HealthBarManager>("HealthBar");
				healthBar.enabled = false;
				healthBar.enabled = true;
				var shake = scene.Find<PerlinShake>("Main Camera");
				// Worked: at 3 hit points the next hit triggers "lose" on Heart3, then Heart2 and
				// Heart1, and each one shakes the camera.
				for (int hp = 3; hp > 0; hp--)
				{
					Until(scene, () => player.hitpoints < hp, 20);
					Assert.True(shake.isShaking);
					Assert.Contains("lose", Animator("Heart" + hp).triggers);
				}
				// At zero hit points the game is Ending at once and Over within three seconds.
				Assert.Equal(Game.States.Ending, game.State);
				Until(scene, () => game.State == Game.States.Over, 3);

				var results = Delivered(scene, server, 1);
				// One result file arrives: the stop task, carrying the game's final score.
				Assert.Equal("stoptask", (string)results[0]["observationTask"]);
				Assert.Equal(game.score, (int)results[0]["gameSummary"]["score"]);

				// A revived player can be hurt again.
				player.RevivePlayer();
				player.ReceiveHit();
				// After the revive, one hit leaves 2 hit points.
				Assert.Equal(2, player.hitpoints);
			}
		}

		[Fact]
		public void Memory_CreepsShowSymbols_LowAnswersSameHighDifferent_WrongAnswersMissAndBringTheHint_ResultsAreSent()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				var game = scene.game;
				var ui = game.uiManager;
				scene.RunUntil(() => Save.authCode >= 0);
				UnityEngine.Random.InitState(2);
				game.BrawlMode = Game.BrawlModes.Memory;
				game.Play();
				// The icon list is indexed by stimulus number, which the sprite check below relies
				// on.
				var symbols = ui.GetNBackIcons((game.NBack.config as NBackProtocolConfig).symbolType);
				var shown = new List<NBackDataEvent>();

				// Two creeps beaten by right answers, each while it shows its symbol.
				for (int beaten = 1; beaten <= 2; beaten++)
				{
					Until(scene, () => Enemies.OfType<MemoryEnemy>().Any(c => c.CheckAttackableBy(null)), 15);
					// Single asserts that only one creep is present at a time.
					var creep = Enemies.OfType<MemoryEnemy>().Single();
					var attack = creep.GetComponent<MemoryAttack>();
					Assert.True(attack.stimulusImage.gameObject.activeInHierarchy);
					Assert.Same(symbols[attack.stimulusEvent.stimulus], attack.stimulusImage.sprite);
					Until(scene, () => Fight(scene, shown) != null, 1);
					Until(scene, () => !game.player.isBusy, 1);
					// Each creep beaten adds 10 points.
					Assert.Equal(10 * beaten, game.score);
				}

				// Wrong answers miss; from the second of one kind the hint flashes, a right one hides it.
				Animator hint = ui.attackBothSameDifferent;
				// At most three wrong answers may pass before the hint must appear.
				for (int wrong = 0; !hint.gameObject.activeSelf; wrong++)
				{
					Assert.True(wrong < 3, "no hint after three wrong answers");
					Until(scene, () => !game.player.isBusy && Enemies.OfType<MemoryEnemy>().Any(c => c.CheckAttackableBy(null)), 15);
					var creep = Enemies.OfType<MemoryEnemy>().Single();
					Track(shown);
					string side = creep.transform.position.x < game.player.transform.position.x ? "Left" : "Right";
					// The answer is reversed on purpose: High for a repeated symbol, Low for a
					// different one.
					scene.Press(side + (SameAsBefore(creep, shown) ? "Hi" : "Lo"));
					Assert.Null(game.player.targetEnemy);
					Assert.Equal(Player.States.Missing, game.player.state);
					// A miss leaves no target, puts the player in Missing and keeps the creep at
					// one hit point.
					Assert.Equal(1, creep.hitpoints);
				}
				Assert.Contains("flash", hint.triggers);
				Until(scene, () => Fight(scene, shown) is MemoryEnemy, 15);
				Until(scene, () => !game.player.isBusy, 1);
				Assert.False(hint.gameObject.activeSelf);
				// One right answer after the hint makes three creeps beaten, 30 points.
				Assert.Equal(30, game.score);

				Until(scene, () => game.State == Game.States.Over, 90);
				var results = Delivered(scene, server, 1);
				Assert.Equal("1-back", (string)results[0]["observationTask"]);
				Assert.Equal("Freeform", (string)results[0]["observationPurpose"]);
			}
		}

		[Fact]
		public void Mixed_BringsCreepsAndEmoksAtOnce_BothFreeformResultsAreSent()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				var game = scene.game;
				scene.RunUntil(() => Save.authCode >= 0);
				UnityEngine.Random.InitState(3);
				game.BrawlMode = Game.BrawlModes.Mixed;
				game.Play();
				Assert.True(game.NBack.IsStartedFreeform);
				Assert.True(game.StopTask.IsStartedFreeform);

				// Thirty hit points keep the player alive while both kinds of enemy are answered.
				game.player.hitpoints = 30;
				var shown = new List<NBackDataEvent>();
				var answered = new HashSet<Type>();
				Until(scene, () =>
				{
					Enemy enemy = Fight(scene, shown);
					if (enemy is MemoryEnemy || enemy is MultiAttackEnemy) answered.Add(enemy.GetType());
					// Each protocol counts its trials from -1.
					return answered.Count == 2 && game.NBack.currentTrialInBlock >= 0 && game.StopTask.currentTrialInBlock >= 0;
				}, 180);

				// One hit point lets the next enemy hit end the game.
				game.player.hitpoints = 1;
				Until(scene, () => game.State == Game.States.Over, 60);
				// Sorting the two task names makes the check independent of the order in which the
				// files arrive.
				var tasks = Delivered(scene, server, 2).Select(r => (string)r["observationTask"]).OrderBy(t => t);
				Assert.Equal(new[] { "1-back", "stoptask" }, tasks);
			}
		}

		[Fact]
		public void Boss_AttacksHighOrLowWithFakeOuts_OnlyItsCounterLands_ItsDeathEndsTheGame()
		{
			using (var scene = new GameScene())
			{
				var game = scene.game;
				Player player = game.player;
				UnityEngine.Random.InitState(4);
				// The state is set directly instead of calling Play, so the only enemy is the boss
				// spawned below.
				game.State = Game.States.Playing;
				player.hitpoints = 20;
				scene.Find<EnemySpawner>("BossSpawner").spawnNow = true;
				Until(scene, () => Enemies.Count == 1, 1);
				var boss = Enemies.OfType<BossEnemy>().Single();
				var attack = boss.GetComponent<BossAttack>();
				// The boss is winding up while it attacks in the Pre phase of its attack.
				Func<bool> winding = () => boss.state == Enemy.States.Attacking && boss.attackState == Actor.AttackStates.Pre;

				// Left alone: a fake-out ends before its blow, a real attack costs a hit point.
				var fakes = new HashSet<bool>();
				// The loop runs until both a fake-out and a real attack have been seen.
				while (fakes.Count < 2)
				{
					Until(scene, winding, 10);
					bool fake = attack.blockAttack;
					int hp = player.hitpoints;
					Until(scene, () => !winding(), 2);
					// A fake-out leaves hit points as they were; a real blow costs one.
					Assert.Equal(fake ? hp : hp - 1, player.hitpoints);
					fakes.Add(fake);
				}

				// Low counters a high attack and High a low one; five counters beat it.
				while (game.State == Game.States.Playing)
				{
					Until(scene, () => winding() && !player.isBusy, 10);
					int hp = boss.hitpoints;
					string side = boss.transform.position.x < player.transform.position.x ? "Left" : "Right";
					// Each press counters with the height opposite to the boss's attack.
					scene.Press(side + (boss.attackType == AttackType.High ? "Lo" : "Hi"));
					Assert.Same(boss, player.targetEnemy);
					Until(scene, () => boss.hitpoints < hp, 1);
				}
				Assert.Equal(0, boss.hitpoints);
				Assert.Equal(Game.States.Over, game.State);
				Assert.True(game.uiManager.highScoreGroup.activeSelf);
				// The boss's points are the whole score, so they top the high score list.
				Assert.Equal("1. " + boss.pointValue, game.uiManager.highScoreTexts[0].text);
			}
		}

		[Theory]
		[InlineData("BrawlTutorial")]
		[InlineData("MemoryTutorial")]
		public void Tutorial_StepsMoveOnWhenTheEnemyArrivesAndWhenThePlayerFinishesAnAttack(string name)
		{
			using (var scene = new GameScene())
			{
				var game = scene.game;
				var tutorial = scene.Find<TutorialSequenceManager>(name);
				Host.Commands.Find(name).SendMessage("BeginSequence");
				Assert.Equal(Game.States.Tutorial, game.State);
				var steps = tutorial.sequenceObjects;
				string[] sides = { "Right", "Left" };
				for (int i = 0; i < 2; i++)
				{
					// Even steps show while the enemy approaches and odd steps once it stands in
					// target distance; the first enemy comes from the right, the second from the
					// left.
					Assert.True(steps[2 * i].activeSelf);
					Until(scene, () => steps[2 * i + 1].activeSelf, 10);
					Enemy enemy = tutorial.currentEnemy;
					Assert.True(enemy.isInTargetDistance);
					Assert.Equal(i == 0, enemy.transform.position.x > game.player.transform.position.x);
					if (enemy is MemoryTutorialEnemy)
					{
						scene.Frame();
						Assert.True(enemy.GetComponent<MemoryAttack>().stimulusImage.gameObject.activeInHierarchy);
					}

					// A press toward the empty side leaves the player Idle; only the enemy's side
					// starts an attack.
					scene.Press(sides[1 - i] + "Hi");
					Assert.Equal(Player.States.Idle, game.player.state);
					scene.Press(sides[i] + "Lo");
					Assert.Same(enemy, game.player.targetEnemy);
					Assert.True(steps[2 * i + 1].activeSelf);
					Until(scene, () => steps[2 * i + 2].activeSelf, 1);
					// The next step appears once the attack finishes, with the enemy down to 0 hit
					// points.
					Assert.Equal(0, enemy.hitpoints);
				}
				Assert.True(steps[4].activeSelf);
			}
		}

		[Fact]
		public void HighScores_KeepTheBestFive_TheNewEntryIsPulsedAtGameOver()
		{
			// The saved high scores are written before the scene starts, as an earlier run would
			// leave them.
			using (var scene = new GameScene(path => Save.highScores = new List<int> { 50, 40, 25, 20, 10 }))
			{
				var game = scene.game;
				var ui = game.uiManager;
				UnityEngine.Random.InitState(5);
				game.Play();
				var shown = new List<NBackDataEvent>();
				Until(scene, () => { Fight(scene, shown); return game.score == 30; }, 30);
				Until(scene, () => ui.highScoreGroup.activeSelf, 60);

				Assert.Equal(Game.States.Over, game.State);
				// The game ends with a score of 30: it is inserted third and 10 falls off the end.
				Assert.Equal(new[] { 50, 40, 30, 25, 20 }, Save.highScores);
				Assert.Equal(new[] { "1. 50", "2. 40", "3. 30", "4. 25", "5. 20" }, ui.highScoreTexts.Select(t => t.text));
				// Only the new entry's animator is enabled.
				Assert.Equal(new[] { false, false, true, false, false }, ui.highScoreAnimators.Select(a => a.enabled));
				Assert.Contains("pulse1", ui.highScoreAnimators[2].triggers);
			}
		}

		[Fact]
		public void Scenery_CameraFollowsAndShakes_TilesLoop_BillboardsFaceTheCamera_BeamsAndTheLaneFollowTheirAnchors()
		{
			using (var scene = new GameScene())
			{
				Player player = scene.game.player;
				Transform camera = Host.Commands.Find("Main Camera").transform;
				Vector3 start = camera.position;
				var tiles = new[] { "Tile1", "Tile2", "Tile3" }.Select(n => Host.Commands.Find(n).transform).ToList();
				// For each player position the camera catches up within eight seconds, keeps its
				// height and depth, and the three tiles stay 56 apart around it.
				foreach (float x in new[] { 130f, -100f })
				{
					player.transform.position = new Vector3(x, 0, 0);
					scene.Run(8);
					Assert.Equal(x, camera.position.x, 2);
					Assert.Equal(new Vector2(start.y, start.z), new Vector2(camera.position.y, camera.position.z));
					var xs = tiles.Select(t => t.position.x).OrderBy(v => v).ToList();
					Assert.Equal(new[] { 56f, 56f }, new[] { xs[1] - xs[0], xs[2] - xs[1] });
					Assert.InRange(camera.position.x, xs[0], xs[2]);
				}

				player.ReceiveHit(1);
				scene.Frame();
				// A hit shakes the camera's height for one frame; half a second later it has
				// settled back.
				Assert.NotEqual(start.y, camera.position.y);
				scene.Run(0.5f);
				Assert.Equal(start.y, camera.position.y, 4);

				// The prefab at index 3 is a creep with a symbol, placed beside the player, who
				// stands at x = -100.
				var creep = (GameObject)UnityEngine.Object.Instantiate(scene.game.waveSpawner.enemyTypes[3].prefab, new Vector3(-97, 0, 0), Quaternion.identity);
				creep.SetActive(true);
				Transform symbol = creep.GetComponent<MemoryAttack>().stimulusImage.transform;
				symbol.gameObject.SetActive(true);
				camera.rotation = Quaternion.LookRotation(new Vector3(1, 0, 1));
				scene.Frame();
				// After one frame the symbol faces the same way as the turned camera.
				Assert.True(Vector3.Distance(camera.forward, symbol.forward) < 1e-5f);

				// A mage's cast shoots its beam from the clip's animation event, sent here by name.
				var mage = Host.Commands.Find("PlayerModel");
				mage.GetComponent<RPGCharacterAdapter>().Configure("MagePlayer");
				mage.GetComponent<RPGCharacterAdapter>().Attack(0);
				player.targetEnemy = creep.GetComponent<Enemy>();
				mage.SendMessage("Shoot");
				var line = Engine.Objects.Single(o => o.name == "RedBeamBody(Clone)").GetComponent<LineRenderer>();
				Assert.True(line.gameObject.activeInHierarchy);
				Transform anchor = Host.Commands.Find("BeamAnchorR").transform;
				player.transform.position += Vector3.left;
				scene.Frame();
				// After the player moves, the beam's first point follows the anchor.
				Assert.Equal(anchor.position, line.positions[0]);
				scene.Run(0.5f);
				// The beam is gone within half a second.
				Assert.DoesNotContain(Engine.Objects, o => o.name == "RedBeamBody(Clone)");

				var lane = scene.Find<LineRenderer>("Lane");
				Host.Commands.Find("SpawnLeft").transform.position = new Vector3(-20, 0, 0);
				scene.Frame();
				// The lane's first point follows the left spawn point.
				Assert.Equal(new Vector3(-20, 0, 0), lane.positions[0]);
			}
		}
	}
}
