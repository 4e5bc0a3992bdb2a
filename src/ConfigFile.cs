/*
 * Keeps settings from a file of "key = value" lines in one static dictionary that ReadFile merges
 * into and WriteFile can save back. Keys are lowercased on read and on lookup, so lookups ignore
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ConfigFile {

	public static string defaultName = "config.cfg";
	public static string defaultPath = Application.persistentDataPath;

	public static char[] separators = new char[]{ '=' };
	public static string comment = "//";

	public static Dictionary<string, string>  contents = new Dictionary<string, string>();

	public static bool init { get; private set; }
	public static bool exists {
		get {
			return File.Exists (Path.Combine (defaultPath, defaultName));
		}
	}

	public static string Get(string key) {
		string value = null;
		// A missing key gives null.
		contents.TryGetValue (key.ToLowerInvariant (), out value);
		return value;
	}

	public static Dictionary<string, string> ReadFile(string name = "", string path = "")
	{
		if (name == string.Empty) {
			name = defaultName;
		}

		if (path == string.Empty) {
			path = defaultPath;
		}

		var pathName = Path.Combine (path, name);

		Debug.Log ("Reading \n" + pathName);

		try {
			using (var reader = new StreamReader(pathName)) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					// Splits on the first '=' only, so "url = a=b" keeps "a=b" as the value.
					var pair = line.Split(separators, 2);

					if (pair[0].Trim().Length > 0) {
						// The key is trimmed and lowercased before the comment check, so indented
						// "//" lines are skipped too.
						var key = pair[0].Trim().ToLowerInvariant();

						// Ignore commented
						if(key.StartsWith(comment)) {
							continue;
						}

						// A line with no '=' stores the key with a null value.
						var value = pair.Length > 1 ? pair[1].Trim() : null;

						// A later line for the same key replaces the earlier one, also across
						// calls, since contents is not cleared here.
						if(contents.ContainsKey(key)) {
							contents.Remove(key);
						}

						contents.Add(key, value);
					}
				}
			}
		} catch (Exception e) {
			// On failure, entries read before the error stay in contents and are returned.
			Debug.LogError (e);
		}

		return contents;
	}

	public static void WriteFile(Dictionary<string, string> data = null, string filename = "", string path = "")
	{
		if (filename == string.Empty) {
			filename = defaultName;
		}

		if (path == string.Empty) {
			path = defaultPath;
		}

		if (data == null) {
			data = contents;
		}

		var pathName = Path.Combine (path, filename);

		Debug.Log ("Writing \n" + pathName);

		try {
			using (var writer = new StreamWriter(pathName)) {
				foreach(var entry in data) {
					// A null value is written as "key = " and reads back as an empty string.
					writer.WriteLine (entry.Key + " = " + entry.Value);
				}
			}

			// Make the file available to the SD Card, once it is written and closed
			Utils.RefreshAndroidFile(pathName);
		} catch (Exception e) {
			Debug.LogError (e);
		}
	}
}
