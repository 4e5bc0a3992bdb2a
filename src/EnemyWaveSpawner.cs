using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds randomized waves from weighted enemy types and raises game speed as waves progress.
/// </summary>
public class EnemyWaveSpawner : MonoBehaviour {
	static int serialNumber = 1;

	// Helper class for spawning enemies
	[System.Serializable]
	public class EnemyType {
		public GameObject prefab;
		public int count = 0;
		public float probability = 1f;
		/// <summary>
		/// A max of 0 excludes the type; -1 means unlimited.
		/// </summary>
		public int max = -1;	// -1 to disable this feature.
	}

	public event System.Action<int> onWaveChanged;

	// Helper class for encapsulating a wave
	public class Wave {
		public List<GameObject> prefabs = new List<GameObject>();
		public float timeBetweenEnemies;
	}

	public int waveCount = 0;
	public int minEnemies;
	public int maxEnemies;
	public int numEnemies;
	public float timeBetweenEnemies;
	public float timeBetweenWaves;
	private float timer;
    public float playSpeed = 1f;

    private float playTime;

	// The current wave of enemies being spawned
	public Wave wave;

	// The current wave's enemy locations
	public List<GameObject> spawnNodes;

	// Pool of enemy prefabs to generate randomized waves from, possibly with designer-driven
	// probability and maximum enemy counts per game.
	public List<EnemyType> enemyTypes = new List<EnemyType>();
	/// <summary>
	/// Filled by prefab name in Start; the difficulty code uses them unchecked, so each named
	/// prefab must be in enemyTypes.
	/// </summary>
	EnemyType roller, orb, emok, creep;

	// Index of current spawnNode (wave position)
	private int spawnNodeIndex = -1;
	private int spawnNodeIndexOverride = -1;

	void Start() {
		foreach (EnemyType enemyType in enemyTypes) {
			switch (enemyType.prefab.name) {
				case "SimpleEnemyRoller":
					roller = enemyType;
					break;
				case "BlockingEnemyOrb":
					orb = enemyType;
					break;
				case "MultiAttackEnemyEmok":
					emok = enemyType;
					break;
				case "MemoryEnemyCreep":
					creep = enemyType;
					break;
			} // switch
		} // foreach

		switch (Game.Instance.BrawlMode) {
			case Game.BrawlModes.Memory:
				InitMemoryDifficulty();
				break;
		} // switch
	} // Start

	private void InitMemoryDifficulty() {
		timeBetweenWaves = 5f;
	}

	/// <summary>
	/// Wave size equals the wave number unless a mode overrides it below.
	/// </summary>
	private void UpdateWaveDifficultyPre() {
		minEnemies = waveCount;
		maxEnemies = waveCount;

		// Gap shrinks 3% per wave, e.g. 1s becomes about 0.74s by wave 10.
		timeBetweenEnemies *= 0.97f;
		wave.timeBetweenEnemies = timeBetweenEnemies;

		switch (Game.Instance.BrawlMode) {
			case Game.BrawlModes.Twitch:
				UpdateTwitchDifficulty();
				break;
			case Game.BrawlModes.Memory:
				UpdateMemoryDifficulty();
				break;
			case Game.BrawlModes.Mixed:
				UpdateMixedDifficulty();
				break;
			default:
				Debug.LogError("Cannot update wave difficulty, BrawlMode set to: " + Game.Instance.BrawlMode + "!\n");
				break;
		}
	}

	private void GenerateWave() {
		wave = new Wave();
		waveCount++;
		// After wave 10 hints stay off for the rest of the game.
		if (waveCount > 10) Game.Instance.allowHints = false;

		UpdateWaveDifficultyPre();

		// Determine how many enemies to spawn this wave
		numEnemies = Random.Range(minEnemies, maxEnemies + 1);

		// Get the sum probability of all enemies
		float sumProbability = enemyTypes.Select(p => p.probability).Sum();
		
		// Reset enemy counts for keeping track of count/max
		foreach (EnemyType enemyType in enemyTypes) {
			enemyType.count = 0;
		}

		// Randomly generate an enemy spawning lineup for this wave
		while (wave.prefabs.Count < numEnemies) {
			// Generate a value somewhere in the probability space
			float r = Random.value * sumProbability;

			// Walk through the enemies, backing off by probability of each enemy
			// until one of them puts r <= 0f, and adding the enemy to the wave
			foreach (EnemyType enemyType in enemyTypes) {
				// Weighted pick by subtracting weights; a type at its max wastes the roll and the
				// loop rolls again, so if every type with weight is capped this loop never ends.
				r -= enemyType.probability;
				if (r <= 0f) {
					// Enemy limits
					if (enemyType.count >= enemyType.max && enemyType.max > -1) {
						break; // try another one!
					}

					wave.prefabs.Add(enemyType.prefab);
					enemyType.count++;
					break;
				}
			}
		}

		UpdateWavePost();

		// Notify subscribers
		if (onWaveChanged != null)
			onWaveChanged(waveCount);
	}

    private void UpdateWavePost() {
        if (Game.Instance.BrawlMode == Game.BrawlModes.Twitch) {
            // Guarantees one emok by wave 4 in Twitch mode if none was rolled.
            if (waveCount == 4 && emok.count < 1) {
                wave.prefabs.Add(emok.prefab);
                emok.count++;
            }
        }
        else if (Game.Instance.BrawlMode == Game.BrawlModes.Memory) {
            // Memory mode always appends a creep on top of the rolled enemies, so no wave is
            // empty.
            wave.prefabs.Add(creep.prefab);
            creep.count++;
        }
    }

    private void UpdateMemoryDifficulty() {
        int prelude = 10;
        // The first ten waves have only the extra creep.
        if (waveCount <= prelude) {
            minEnemies = 0;
            maxEnemies = 0;
        }
        else {
            minEnemies = waveCount - prelude;
            maxEnemies = waveCount - prelude;
        }

		// Settings carry over between cases, so each tier changes only what it lists.
		switch (waveCount - prelude) {
			case 1:
				roller.max = -1;
				roller.probability = 1f;
				creep.max = 0;
				creep.probability = 0f;
				break;
			case 5: // 1st
				roller.probability = 0.6f;
				orb.max = 1;
				orb.probability = 0.2f;
				break;
			case 7: // 2nd
				roller.probability = 0.6f;
				orb.max = 2;
				orb.probability = 0.2f;
				creep.max = 1;
				creep.probability = 0.2f;
				break;
			case 10: // 3rd
				orb.max = 5;
				creep.max = 2;
				break;
			case 15:
				orb.max = 7;
				creep.max = 3;
				break;
			case 20: // 4th
				orb.max = -1;
				creep.max = -1;
				break;
			default:
				break;
        } // switch
    }

    private void UpdateTwitchDifficulty() {
        // Update difficulty for the new wave
        switch (waveCount) {
            case 1:
                // Start easy
                roller.max = -1;
                roller.probability = 1f;
                break;
            case 3:
                // Introduce hard enemy
                roller.probability = 0.7f;
                orb.max = 1;
                orb.probability = 0.3f;
                break;
            case 5:
                // Increase hard enemies
                roller.probability = 0.7f;
                orb.max = 3;
                orb.probability = 0.2f;
                emok.max = 1;
                emok.probability = 0.1f;
                break;
            case 10:
                // Harder levels
                roller.probability = 0.7f;
                orb.max = 5;
                orb.probability = 0.2f;
                emok.max = 2; 
                emok.probability = 0.1f;
                break;
            case 15:
                roller.probability = 0.7f;
                orb.max = 7;
                orb.probability = 0.2f;
                emok.max = 3;
                emok.probability = 0.1f;
                break;
            case 20:
                orb.max = -1;
                emok.max = -1;
                break;
            default:
                break;
        }
    }

    private void UpdateMixedDifficulty() {
        // Update difficulty for the new wave
        switch (waveCount) {
            case 1:
                // Start easy
                roller.max = -1;
                roller.probability = 0.5f;
                break;
            case 3:
                roller.probability = 0.5f;
                orb.max = 1;
                orb.probability = 0.2f;
                creep.max = 1;
                creep.probability = 0.3f;
                break;
            case 5:
                roller.probability = 0.4f;
                orb.max = 3;
                orb.probability = 0.2f;
                creep.max = 1;
                creep.probability = 0.2f;
                emok.max = 1;
                emok.probability = 0.2f;
                break;
            case 10:
                roller.probability = 0.7f;
                orb.max = 5;
                orb.probability = 0.2f;
                emok.max = 2;
                emok.probability = 0.1f;
                break;
            case 15:
                roller.probability = 0.7f;
                orb.max = 7;
                orb.probability = 0.2f;
                emok.max = 3;
                emok.probability = 0.1f;
                break;
            case 20:
                orb.max = -1;
                creep.max = -1;
                break;
            default:
                break;
        }
    }

    // Just instantiates the current wave prefab and removes from the list
    private void SpawnNext() {
		// A new wave is generated only once the registry is empty; otherwise spawning waits for
		// the last enemy to go.
		if (wave == null) {
			if (EnemyRegistry.IsEmpty()) {
				// A wave reached to natural conclusion with no enemies remaining in the scene,
				// so generate a new wave
				GenerateWave();
			} else {
                // When the remaining enemy is removed, the wave will spawn
				return; // wave still not defeated...
            }
		}
		
		if (wave.prefabs.Count <= 0) {
			Debug.LogWarning("EnemyWaveSpawner cannot SpawnNext() because wave is empty!");
			// Clearing the wave lets the next call generate a fresh one.
			wave = null;
			return;
		}

		if (spawnNodeIndexOverride > -1) {
			spawnNodeIndex = spawnNodeIndexOverride;
			spawnNodeIndexOverride = -1;
		} else {
			spawnNodeIndex = Random.Range(0, spawnNodes.Count);
		}
		Transform trans = spawnNodes[spawnNodeIndex].transform;
		GameObject enemy = Instantiate(wave.prefabs[0], trans.position, trans.rotation);
		enemy.name = enemy.name + " " + serialNumber++;
		enemy.SetActive(true);

		// Compared by name since the instance's name has a serial appended but the prefab's does
		// not.
		if (wave.prefabs[0].name == emok.prefab.name) {
			// Emok hides from player, so move the next node to a random non-player nodes
			OverrideNextNode();
		}

		wave.prefabs.RemoveAt(0);

		// Time scales with Time.timeScale, so higher playSpeed shortens the real gaps.
		timer = wave.timeBetweenEnemies;

		// Spawning the last enemy
		if (wave.prefabs.Count <= 0) {
			wave = null;
			timer = timeBetweenWaves;
		} 
	}

	private void OverrideNextNode() {
		// With fewer than two nodes the loop below could never find a different node.
		if (spawnNodes.Count < 2) return;

		do {
			spawnNodeIndexOverride = Random.Range(0, spawnNodes.Count);
		} while (spawnNodeIndexOverride == spawnNodeIndex);
	}

    void Update() {

        if (Game.Instance.State != Game.States.Playing) return;

        timer -= Time.deltaTime;
        playTime += Time.deltaTime;

        // Speed creeps up by one hundredth per real second until the cap for the current wave
        // band, e.g. 1.1 after wave 9 up to 1.6 after wave 19.
        if (waveCount > 9 && playSpeed < 1.1f ||
            waveCount > 11 && playSpeed < 1.2f ||
            waveCount > 13 && playSpeed < 1.3f ||
            waveCount > 15 && playSpeed < 1.4f ||
            waveCount > 17 && playSpeed < 1.5f ||
            waveCount > 19 && playSpeed < 1.6f) {
            // Unscaled time, so the ramp does not speed itself up.
            playSpeed += Time.unscaledDeltaTime / 100f;
        }
        Time.timeScale = playSpeed;

        if (doit) {
            doit = false;
            GenerateWave();
        }

        // Spawn a new enemy every timeBetweenEnemies
        if (timer > 0)
            return;
        
        SpawnNext();
    } // Update()

    public bool doit = false;
} // class EnemyWaveSpawner
