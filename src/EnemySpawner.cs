/*
 * Spawns copies of randomly chosen prefabs at this object's position, either once when the
 * spawnNow flag is set or every spawnPeriod seconds while the game is playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour {
    /// <summary>
    /// Shared by every spawner, so each spawned name gets a distinct numeric suffix.
    /// </summary>
    static int serialNumber = 1;
    public List<GameObject> enemyPrefabs = new List<GameObject>();
    private GameObject enemyPrefab;

    public float spawnPeriod = 0f;
    private float spawnTimer;

    public bool spawnNow = false;

    void Start() {
        if (enemyPrefabs == null || enemyPrefabs.Count == 0) {
            Debug.LogWarning("EnemySpawner is missing enemyPrefab reference!");
            gameObject.SetActive(false);
        }
    }

    public GameObject SpawnEnemy() {
        // Integer Random.Range excludes the upper bound, so i falls in 0 to Count-1.
        var i = UnityEngine.Random.Range(0, enemyPrefabs.Count);
        Debug.Log("EnemySpawner spawning prefab at index " + i + "\n");
        GameObject enemy = Instantiate(enemyPrefabs[i], transform.position, transform.rotation);
        enemy.name = enemy.name + " " + serialNumber++;
        enemy.SetActive(true);
        return enemy;
    }

    void Update() {
        if (spawnNow) {
            spawnNow = false;
            SpawnEnemy();
        }

        if (Game.Instance.State != Game.States.Playing) {
            return;
        }

        spawnTimer -= Time.deltaTime;

        // A zero period turns timed spawning off; spawnTimer starts at zero, so the first timed
        // spawn comes on the first playing frame.
        if (spawnTimer > 0 || spawnPeriod == 0f) {
            return;
        }

        spawnTimer = spawnPeriod;
        SpawnEnemy();
    }
} // class EnemySpawner
