using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
	/// <summary>
	/// The Main scene as the host builds it, on a fresh data folder with nobody signed in; frames run
	/// on demand and the engine log is kept.
	/// </summary>
	public sealed class GameScene : IDisposable
	{
		public const float FrameTime = 1 / 60f;

		public readonly string dataPath;
		public readonly Game game;
		public readonly List<(string level, string message)> logs = new List<(string, string)>();
		readonly string previousDataPath = Environment.GetEnvironmentVariable("NINJA_DATA_PATH");

		/// <param name="beforeStart">runs on the fresh data folder before the scene is built, e.g. to
		/// leave saved preferences or unsent results as an earlier run would.</param>
		public GameScene(Action<string> beforeStart = null)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			dataPath = Path.Combine(Path.GetTempPath(), "ninja-tests-" + Guid.NewGuid().ToString("N"));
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
			beforeStart?.Invoke(dataPath);
			game = Host.Scenes.BuildMain();
			Frame();
		}

		void OnLogged(string level, string message)
		{
			lock (logs) logs.Add((level, message));
		}

		public List<string> Logged(string level)
		{
			lock (logs) return logs.FindAll(l => l.level == level).ConvertAll(l => l.message);
		}

		public void Frame()
		{
			Engine.Frame(FrameTime);
		}

		/// <summary>
		/// Frames of game time, run as fast as they go.
		/// </summary>
		public void Run(float seconds)
		{
			for (float t = 0; t < seconds; t += FrameTime) Frame();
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

		/// <summary>
		/// A button (LeftHi, LeftLo, RightHi, RightLo) goes down for one frame.
		/// </summary>
		public void Press(string button)
		{
			Input.SimulateButtonDown(button);
			Frame();
		}

		public T Find<T>(string name) where T : Component
		{
			return Host.Commands.Find(name).GetComponent<T>();
		}

		public void Dispose()
		{
			Debug.Logged -= OnLogged;
			Engine.Reset();
			Environment.SetEnvironmentVariable("NINJA_DATA_PATH", previousDataPath);
			try { Directory.Delete(dataPath, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// The results server stand-in on the development server's port, with one account.
	/// </summary>
	public sealed class LocalServer : IDisposable
	{
		public const string Alias = "ninja";
		public const string Password = "shuriken";

		public readonly string resultsFolder = Path.Combine(Path.GetTempPath(), "ninja-results-" + Guid.NewGuid().ToString("N"));
		readonly ResultsServer server;

		public LocalServer()
		{
			server = new ResultsServer(ResultsServer.DefaultPort, resultsFolder, new Dictionary<string, string> { { Alias, Password } });
			server.Start();
		}

		public string[] Results()
		{
			return Directory.Exists(resultsFolder) ? Directory.GetFiles(resultsFolder) : new string[0];
		}

		public void Dispose()
		{
			server.Stop();
			try { Directory.Delete(resultsFolder, true); } catch (IOException) { }
		}
	}
}
