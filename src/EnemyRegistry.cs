using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A MonoBehaviour so that we can get Start() and Destroy() notifications, but really
/// just a static list of all Enemies currently in the scene.
/// </summary>
public class EnemyRegistry : MonoBehaviour {
	/// <summary>
	/// Static, so it outlives scenes and every spawner shares it; duplicates are not prevented.
	/// </summary>
	private static List<Enemy> enemies = new List<Enemy>();

	public static bool IsEmpty() {
		return enemies.Count == 0;
	}

	// Returns a reference to the list of enemies. Do not modify!
	// This method exists so that the TargetingSystem is able
	// to check states and select targets.
	public static List<Enemy> GetEnemies() {
		// The live list is returned, not a copy; changes by callers alter the registry.
		return enemies;
	}

	public static void Add(Enemy enemy) {
		enemies.Add(enemy);
	}

	public static void Remove(Enemy enemy) {
		enemies.Remove(enemy);
	}

	public static bool Contains(Enemy enemy) {
		return enemies.Contains(enemy);
	}

    /// <summary>
    /// Hides the instance ToString with a static summary of count and contents.
    /// </summary>
    public static new string ToString() {
        string str = string.Empty;
        str += "Enemy count: " + enemies.Count;
        str += "\n" + Utils.GetContents(enemies);
        return str;
    }
} // class EnemyRegistry
