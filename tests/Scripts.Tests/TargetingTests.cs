/*
 * Each test builds a brawl with its wave spawner switched off, puts enemies of one exact type at
 * chosen x positions on the lane, and fires attacks from the origin. Attack resets the player
 * before each swing and checks that its state agrees with whether a target was found. The tests
 * then compare the returned target by reference: the nearest enemy ahead, a different one, or
 * null.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using AttackType = Actor.AttackType;
using Direction = Player.AttackDirection;

namespace Scripts.Tests
{
	/// <summary>
	/// Which enemy a player's attack goes to (Player.FindValidEnemyInDirection), reached through
	/// Player.Attack as the input calls it, on enemies placed on the lane of a twitch brawl whose
	/// wave spawner is held back. The player stands at the origin with a reach of 3.5.
	/// </summary>
	public class TargetingTests
	{
		static GameScene Brawl()
		{
			var scene = new GameScene();
			scene.game.Play();
			// Turned off after Play, so only the enemies that Place adds are on the lane.
			scene.game.waveSpawner.gameObject.SetActive(false);
			return scene;
		}

		/// <summary>Enemies made from the scene's prefabs, started, then put at those x.</summary>
		static T[] Place<T>(GameScene scene, params float[] xs) where T : Enemy
		{
			var prefabs = scene.game.waveSpawner.enemyTypes.Select(t => t.prefab)
				.Concat(scene.Find<EnemySpawner>("BossSpawner").enemyPrefabs);
			// The type must match exactly, so a subclass of T is not picked; First throws if
			// neither the wave spawner nor the BossSpawner holds such a prefab.
			GameObject prefab = prefabs.First(p => p.GetComponent<Enemy>().GetType() == typeof(T));
			var enemies = xs.Select(x =>
			{
				var o = (GameObject)Object.Instantiate(prefab);
				o.SetActive(true);
				return o.GetComponent<T>();
			}).ToArray();
			// One frame runs the new enemies first, and only then are their positions set, so the
			// placed x are the ones in effect when the attack is made.
			scene.Frame();
			for (int i = 0; i < xs.Length; i++) enemies[i].transform.position = new Vector3(xs[i], 0, 0);
			return enemies;
		}

		/// <summary>A fresh attack from the origin; returns the enemy it goes to, or null on a miss.</summary>
		static Enemy Attack(GameScene scene, Direction direction, AttackType type)
		{
			Player player = scene.game.player;
			// Clearing the miss timer and forcing Idle lets every call be a fresh attack, whatever
			// state the previous call left behind.
			player.missTimer = 0;
			player.state = Player.States.Idle;
			player.transform.position = Vector3.zero;
			player.Attack(direction, type);
			// Missing with no target, Attacking with one; the emok's reflected attack leaves the
			// player Idle, so that test calls Player.Attack itself.
			Assert.Equal(player.targetEnemy == null ? Player.States.Missing : Player.States.Attacking, player.state);
			return player.targetEnemy;
		}

		[Fact]
		public void Attack_GoesToTheNearestEnemyAheadWithinReach()
		{
			using (var scene = Brawl())
			{
				// Going right, 2 is the nearest within reach 3.5 and 3.6 is beyond it; going left,
				// -1.5 is the only candidate.
				var rollers = Place<SimpleEnemy>(scene, -1.5f, 2, 3, 3.6f);
				Assert.Same(rollers[1], Attack(scene, Direction.Right, AttackType.High));
				Assert.Same(rollers[0], Attack(scene, Direction.Left, AttackType.Low));

				rollers[1].transform.position = rollers[2].transform.position = new Vector3(-5, 0, 0);
				Assert.Null(Attack(scene, Direction.Right, AttackType.High));
				// An enemy at exactly 3.5 is hit, so the reach limit includes its end.
				rollers[3].transform.position = new Vector3(3.5f, 0, 0);
				Assert.Same(rollers[3], Attack(scene, Direction.Right, AttackType.High));
			}
		}

		[Fact]
		public void Attack_PassesOverAnOrbWhileItBlocks()
		{
			using (var scene = Brawl())
			{
				var orb = Place<BlockingEnemy>(scene, 1.5f)[0];
				var roller = Place<SimpleEnemy>(scene, 3)[0];
				// While it is Attacking, the orb at 1.5 is skipped and the roller at 3 is hit;
				// once the roller is gone, neither attack type finds anything.
				orb.state = Enemy.States.Attacking;
				Assert.Same(roller, Attack(scene, Direction.Right, AttackType.High));
				roller.transform.position = new Vector3(-5, 0, 0);
				Assert.Null(Attack(scene, Direction.Right, AttackType.Low));

				orb.state = Enemy.States.Thinking;
				Assert.Same(orb, Attack(scene, Direction.Right, AttackType.Low));
			}
		}

		[Fact]
		public void Attack_OnAnEmok_LandsOnItsWeakSpotOnly_AMissFlashesTheHint_ABeatenOneReflectsItOntoThePlayer()
		{
			using (var scene = Brawl())
			{
				var ui = scene.game.uiManager;
				Player player = scene.game.player;
				var emok = Place<MultiAttackEnemy>(scene, 2)[0];
				emok.currentVulnerability = AttackType.Low;

				// A High attack on a Low weak spot misses, counts a down miss, shows the purple
				// down hint and interrupts the emok.
				Assert.Null(Attack(scene, Direction.Right, AttackType.High));
				// Its first weak spot is the stop task's first trial.
				Assert.Equal(0, scene.game.StopTask.currentTrialInBlock);
				Assert.Equal(1, ui.downMisses);
				Assert.True(ui.attackDownPurple.gameObject.activeSelf);
				Assert.Equal(Enemy.States.Interrupted, emok.state);

				Assert.Same(emok, Attack(scene, Direction.Right, AttackType.Low));
				Assert.Equal(0, ui.downMisses);
				Assert.False(ui.attackDownPurple.gameObject.activeSelf);
				Assert.Equal(AttackType.High, emok.currentVulnerability);

				// Beaten, it throws any attack back while nothing else can be hit that way.
				emok.hitpoints = 0;
				var roller = Place<SimpleEnemy>(scene, 3)[0];
				// With a live roller in reach the roller is still chosen and the player keeps 3
				// hitpoints.
				Assert.Same(roller, Attack(scene, Direction.Right, AttackType.Low));
				Assert.Equal(3, player.hitpoints);
				roller.transform.position = new Vector3(-5, 0, 0);
				player.missTimer = 0;
				player.transform.position = Vector3.zero;
				// With the roller moved behind, the beaten emok becomes the target and takes one
				// hitpoint from the player.
				player.Attack(Direction.Right, AttackType.High);
				Assert.Same(emok, player.targetEnemy);
				Assert.Equal(2, player.hitpoints);
				Assert.Equal(Player.States.Idle, player.state);
			}
		}

		[Fact]
		public void Attack_OnTheBoss_LandsOnlyAsTheCounterToTheAttackItIsMaking()
		{
			using (var scene = Brawl())
			{
				var boss = Place<BossEnemy>(scene, 2)[0];
				var cases = new[]
				{
					(Enemy.States.Thinking, AttackType.High, AttackType.Low, false),
					(Enemy.States.Attacking, AttackType.High, AttackType.High, false),
					(Enemy.States.Attacking, AttackType.High, AttackType.Low, true),
					(Enemy.States.Attacking, AttackType.Low, AttackType.Low, false),
					(Enemy.States.Attacking, AttackType.Low, AttackType.High, true),
					(Enemy.States.Attacking, AttackType.Blocking, AttackType.High, false),
					(Enemy.States.Attacking, AttackType.Blocking, AttackType.Low, false),
				};
				// Only an Attacking boss doing High or Low is hit, and only by the opposite type;
				// Thinking or Blocking is never hit.
				foreach (var (state, bossAttack, counter, lands) in cases)
				{
					boss.state = state;
					boss.attackType = bossAttack;
					Assert.True(lands == (Attack(scene, Direction.Right, counter) == boss), state + " " + bossAttack + " countered " + counter);
				}
			}
		}
	}
}
