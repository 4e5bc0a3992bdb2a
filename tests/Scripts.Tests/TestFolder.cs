using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
	/// <summary>
	/// What the tests share: a fresh data folder with nobody signed in, the engine, PlayerPrefs and
	/// the game's saved data reset, invariant number format, and the engine log captured.
	/// </summary>
	public abstract class TestFolder : IDisposable
	{
		public const float FrameTime = 1 / 60f;

		public readonly string dataPath = Path.Combine(Path.GetTempPath(), "ninja-tests-" + Guid.NewGuid().ToString("N"));
		readonly List<(string level, string message)> logs = new List<(string, string)>();
		readonly string previousDataPath = Environment.GetEnvironmentVariable("NINJA_DATA_PATH");

		protected TestFolder()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Directory.CreateDirectory(dataPath);
			Environment.SetEnvironmentVariable("NINJA_DATA_PATH", dataPath);
			Engine.Reset();
			PlayerPrefs.DeleteAll();
			// These two are read from persistentDataPath once, when their class loads.
			Save.unsentPath = Path.Combine(dataPath, "unsent");
			ConfigFile.defaultPath = dataPath;
			ConfigFile.contents.Clear();
			Save.highScores = new List<int>();
			Debug.Logged += OnLogged;
		}

		void OnLogged(string level, string message)
		{
			lock (logs) logs.Add((level, message));
		}

		public List<string> Logged(string level)
		{
			lock (logs) return logs.FindAll(l => l.level == level).ConvertAll(l => l.message);
		}

		/// <summary>
		/// Frames in real time until the condition holds; fails after the given seconds.
		/// </summary>
		public void RunUntil(Func<bool> done, float seconds = 10)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "not there within " + seconds + " s");
				Engine.RunRealTime(FrameTime);
			}
		}

		public void Dispose()
		{
			Debug.Logged -= OnLogged;
			Engine.Reset();
			Environment.SetEnvironmentVariable("NINJA_DATA_PATH", previousDataPath);
			try { Directory.Delete(dataPath, true); } catch (IOException) { }
		}
	}
}
