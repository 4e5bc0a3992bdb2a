using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Xunit;

namespace Scripts.Tests.Rules
{
	/// <summary>
	/// Engine data kept in a fresh temp folder, nobody signed in (so protocols never reach WebTools),
	/// invariant number format, and the engine log captured while a test runs.
	/// </summary>
	public abstract class RuleTestBase : IDisposable
	{
		static readonly string dataPath = MakeDataPath();

		static string MakeDataPath()
		{
			string path = Path.Combine(Path.GetTempPath(), "ninja-rule-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			Environment.SetEnvironmentVariable("NINJA_DATA_PATH", path);
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(path, true); } catch (IOException) { } };
			return path;
		}

		protected readonly List<(string level, string message)> logs = new List<(string, string)>();
		readonly Action<string, string> onLogged;

		protected RuleTestBase()
		{
			Assert.NotNull(dataPath);
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			UnityEngine.PlayerPrefs.DeleteAll();
			onLogged = (level, message) => { lock (logs) logs.Add((level, message)); };
			UnityEngine.Debug.Logged += onLogged;
		}

		public void Dispose() { UnityEngine.Debug.Logged -= onLogged; }

		protected List<string> Logged(string level)
		{
			lock (logs) return logs.FindAll(l => l.level == level).ConvertAll(l => l.message);
		}

		/// <summary>Ticks Update() as fast as it goes, calling afterUpdate after each tick, until done.</summary>
		protected static void Run(AbstractProtocol protocol, Func<bool> done, Action afterUpdate = null)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 5, "the protocol did not get there within 5 s");
				protocol.Update();
				afterUpdate?.Invoke();
			}
		}
	}
}
