// Replacement for the third-party PlayerPrefsX script the game used: an int array kept in
// PlayerPrefs, as one comma-separated string. Empty when the key is absent.
using System;
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX
{
	public static bool SetIntArray(string key, int[] intArray)
	{
		PlayerPrefs.SetString(key, string.Join(",", intArray));
		return true;
	}

	public static int[] GetIntArray(string key)
	{
		string text = PlayerPrefs.GetString(key, "");
		return text.Length == 0 ? new int[0] : text.Split(',').Select(int.Parse).ToArray();
	}
}
