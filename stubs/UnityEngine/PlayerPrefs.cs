// Stand-in for the Unity engine's PlayerPrefs: kept in playerprefs.json under
// Application.persistentDataPath, written on every change, read again when that path changes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>Kept in playerprefs.json under persistentDataPath, written on every change and read
	/// again whenever persistentDataPath changes.</summary>
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static string loadedFrom;

		static string PrefsFile => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		static Dictionary<string, object> Values()
		{
			string file = PrefsFile;
			if (file == loadedFrom) return values;
			values = new Dictionary<string, object>();
			loadedFrom = file;
			try
			{
				if (System.IO.File.Exists(file))
					foreach (var p in JObject.Parse(System.IO.File.ReadAllText(file)).Properties())
						values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.ToString();
			}
			catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + file + ": " + e.Message); }
			return values;
		}

		static void Write()
		{
			var json = new JObject();
			foreach (var pair in values) json[pair.Key] = JToken.FromObject(pair.Value);
			System.IO.File.WriteAllText(loadedFrom, json.ToString());
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (gate) return Values().TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		}

		static void Set(string key, object value)
		{
			// Saves the file on every set, unlike Unity, which writes prefs to disk only on
			// PlayerPrefs.Save or when the application quits.
			lock (gate) { Values()[key] = value; Write(); }
		}

		public static bool HasKey(string key) { lock (gate) return Values().ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static void SetInt(string key, int value) => Set(key, value);
		public static void DeleteAll() { lock (gate) { Values().Clear(); Write(); } }
	}
}
