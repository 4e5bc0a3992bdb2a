using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Scripts.Tests
{
	/// <summary>
	/// EnemyWaveSpawner's waves per brawl mode: how many enemies each wave has and how many of each
	/// type it may hold, as GenerateWave makes them in a brawl started from the start menu.
	/// </summary>
	public class WaveSpawnerTests
	{
		const string Orb = "BlockingEnemyOrb", Emok = "MultiAttackEnemyEmok", Creep = "MemoryEnemyCreep";

		/// <summary>The first waves of a brawl, one a frame through the inspector's doit flag.</summary>
		static List<List<string>> Waves(Game.BrawlModes mode, int count)
		{
			using (var scene = new GameScene())
			{
				UnityEngine.Random.InitState(7);
				scene.game.BrawlMode = mode;
				scene.game.Play();
				var spawner = scene.game.waveSpawner;
				var waves = new List<List<string>>();
				spawner.onWaveChanged += n =>
				{
					Assert.Equal(waves.Count + 1, n);
					waves.Add(spawner.wave.prefabs.Select(p => p.name).ToList());
				};
				for (int frame = 0; waves.Count < count; frame++)
				{
					Assert.True(frame < 2 * count, "only " + waves.Count + " waves in " + frame + " frames");
					Sessions.Do(scene, "set EnemyWaveSpawner doit true");
					scene.Frame();
				}
				return waves;
			}
		}

		/// <summary>Fails when the wave holds more of a type than allowed; -1 allows any number.</summary>
		static void AtMost(List<string> wave, int number, params (string type, int max)[] limits)
		{
			foreach (var (type, max) in limits)
				Assert.True(max < 0 || wave.Count(t => t == type) <= max, "wave " + number + ": " + string.Join(", ", wave));
		}

		[Fact]
		public void Twitch_WaveNHasNEnemies_OrbsThenEmoksComeInUnderRisingCaps_WaveFourGetsAnEmok()
		{
			var waves = Waves(Game.BrawlModes.Twitch, 19);
			for (int n = 1; n <= 19; n++)
			{
				var wave = waves[n - 1];
				Assert.Equal(n == 4 ? 5 : n, wave.Count);
				Assert.DoesNotContain(Creep, wave);
				int band = n < 3 ? 0 : n < 5 ? 1 : n < 10 ? 2 : n < 15 ? 3 : 4;
				AtMost(wave, n, (Orb, new[] { 0, 1, 3, 5, 7 }[band]), (Emok, new[] { 0, n == 4 ? 1 : 0, 1, 2, 3 }[band]));
			}
			Assert.Equal(1, waves[3].Count(t => t == Emok));
		}

		[Fact]
		public void Memory_TenWavesOfOneCreep_ThenRolledWavesGrowByOne_WithACreepOnTop()
		{
			var waves = Waves(Game.BrawlModes.Memory, 24);
			for (int n = 1; n <= 24; n++)
			{
				var wave = waves[n - 1];
				int rolled = n <= 10 ? 0 : n - 10;
				Assert.Equal(rolled + 1, wave.Count);
				Assert.Equal(Creep, wave.Last());
				Assert.DoesNotContain(Emok, wave);
				int band = rolled < 5 ? 0 : rolled < 7 ? 1 : rolled < 10 ? 2 : 3;
				AtMost(wave.Take(rolled).ToList(), n, (Orb, new[] { 0, 1, 2, 5 }[band]), (Creep, new[] { 0, 0, 1, 2 }[band]));
			}
		}

		[Fact]
		public void Mixed_WaveNHasNEnemies_CreepsOrbsAndEmoksComeInUnderTheirCaps()
		{
			var waves = Waves(Game.BrawlModes.Mixed, 19);
			for (int n = 1; n <= 19; n++)
			{
				var wave = waves[n - 1];
				Assert.Equal(n, wave.Count);
				int band = n < 3 ? 0 : n < 5 ? 1 : n < 10 ? 2 : n < 15 ? 3 : 4;
				AtMost(wave, n, (Orb, new[] { 0, 1, 3, 5, 7 }[band]), (Creep, new[] { 0, 1, 1, 1, 1 }[band]), (Emok, new[] { 0, 0, 1, 2, 3 }[band]));
			}
		}
	}
}
