using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Scripts.Tests
{
	/// <summary>
	/// The Main scene as the host builds it, on a fresh data folder with nobody signed in; frames run
	/// on demand.
	/// </summary>
	public sealed class GameScene : TestFolder
	{
		public readonly Game game;

		/// <param name="beforeStart">runs on the fresh data folder before the scene is built, e.g. to
		/// leave saved preferences or unsent results as an earlier run would.</param>
		public GameScene(Action<string> beforeStart = null)
		{
			beforeStart?.Invoke(dataPath);
			game = Host.Scenes.BuildMain();
			Frame();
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
			return Directory.Exists(resultsFolder) ? Directory.GetFiles(resultsFolder, "*.json") : new string[0];
		}

		public void Dispose()
		{
			server.Stop();
			try { Directory.Delete(resultsFolder, true); } catch (IOException) { }
		}
	}
}
