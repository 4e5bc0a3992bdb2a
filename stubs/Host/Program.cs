// Stand-in for the Unity player: builds the scene in code ("Main", or the one named on the command
// line), runs the frame loop in real time at about 60 frames a second and reads typed commands,
// one a line, from standard input. The log is printed as it comes.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Engine.LoadScene = Scenes.Build;
			SceneManager.LoadScene(args.Length > 0 ? args[0] : "Main");

			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			var clock = Stopwatch.StartNew();
			double waitUntil = 0, lastFrame = 0;
			while (true)
			{
				// A frame first, so the scene has started before the first command, as in the player.
				double now = clock.Elapsed.TotalSeconds;
				Engine.Frame((float)Math.Min(now - lastFrame, 0.1));
				lastFrame = now;

				string command;
				while (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out command))
				{
					if (command.Trim() == "quit") return 0;
					waitUntil = clock.Elapsed.TotalSeconds + Commands.Execute(command, Console.Out);
				}
				if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) return 0;

				double sleep = lastFrame + 1.0 / 60 - clock.Elapsed.TotalSeconds;
				if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
			}
		}
	}
}
