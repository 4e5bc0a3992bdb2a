/*
 * Drives Save's static members and ConfigFile directly, then checks both the values in memory and
 * what ended up on disk or in PlayerPrefs. The unsent-results test stores two submissions under
 * different aliases and changes the sign-in. It then uploads to a LocalServer twice: first with
 * the ping aimed at an address where nothing listens, then at the development server. It waits on
 * logged errors and file counts. The config test writes raw text, reads it, then writes files and
 * reads them back to check the round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
	/// <summary>
	/// Save's rules: the high score list, the unsent results file, and ConfigFile's reading and
	/// writing. Each test has its own data folder.
	/// </summary>
	public class SaveTests : TestFolder
	{
		[Fact]
		public void AchievedScore_KeepsTheBestFiveBestFirst_AndReturnsThePlaceTaken_TheLowerOfEqualOnes_OrMinusOneOffTheList()
		{
			// Worked through the list: 10 goes first (place 0), 30 goes above it (0), 20 goes
			// between (1), 5 goes after 10 (3), and 1 goes last (4). That fills five places, so 0
			// is off the list (-1).
			Assert.Equal(0, Save.AchievedScore(10));
			Assert.Equal(0, Save.AchievedScore(30));
			Assert.Equal(1, Save.AchievedScore(20));
			Assert.Equal(3, Save.AchievedScore(5));
			Assert.Equal(4, Save.AchievedScore(1));
			Assert.Equal(-1, Save.AchievedScore(0));
			// The new 10 goes after the 10 already there, at place 3, and pushes 1 off the end.
			Assert.Equal(3, Save.AchievedScore(10));
			Assert.Equal(new[] { 30, 20, 10, 10, 5 }, Save.highScores);
			// The list is also stored in PlayerPrefs under the key's enum name.
			Assert.Equal(new[] { 30, 20, 10, 10, 5 }, PlayerPrefsX.GetIntArray(Save.Key.highscores.ToString()));
		}

		[Fact]
		public void UnsentResults_KeepTheSubmissionWithTheAccountOfTheirTime_GoOnlyAfterAPing_AndOnlyDeliveredOnesAreDeleted()
		{
			// Nested arrays, a null and an object check that the submission is stored and
			// delivered unchanged.
			const string submission = "{\"task\":\"1-back\",\"score\":120,\"rate\":0.25,\"rows\":[[1,\"a\"],[2,null]],\"summary\":{\"done\":true}}";
			Save.serverAddress = WebTools.devServer;
			Save.alias = LocalServer.Alias;
			Save.authCode = ResultsServer.AuthCode(LocalServer.Alias, LocalServer.Password);
			// The file keeps the submission beside the alias, authCode and serverAddress of the
			// moment it was saved, as the checks below show.
			Save.SaveUnsent(submission);
			string good = Directory.GetFiles(Save.unsentPath).Single();
			var saved = JObject.Parse(File.ReadAllText(good));
			Assert.True(JToken.DeepEquals(JObject.Parse(submission), saved["submission"]));
			Assert.True(JToken.DeepEquals(new JObject { ["alias"] = LocalServer.Alias, ["authCode"] = Save.authCode, ["serverAddress"] = WebTools.devServer },
				saved["submissionAccount"]));

			// One more, for an account the server does not know; then someone else signs in.
			Save.alias = "stranger";
			// This file is named after the stranger alias, which is followed by a space.
			Save.SaveUnsent(submission);
			Save.alias = "someone";
			// The current sign-in changes, but each saved file keeps its own account.
			Save.authCode = 7;

			using (var server = new LocalServer())
			{
				// The ping goes to the chosen server, where nothing answers: nothing is sent.
				Save.serverAddress = "http://localhost:1";
				Save.TryUploadUnsent();
				RunUntil(() => Logged("Error").Any(l => l.StartsWith("WebTools: PingServer")));
				Engine.RunRealTime(0.3f);
				Assert.Empty(server.Results());
				Assert.Equal(2, Directory.GetFiles(Save.unsentPath).Length);

				Save.serverAddress = WebTools.devServer;
				Save.TryUploadUnsent();
				// The known account's file is delivered and deleted. The stranger's send is
				// refused with a SendResults error, so its file stays.
				RunUntil(() => Directory.GetFiles(Save.unsentPath).Length == 1 && Logged("Error").Any(l => l.StartsWith("WebTools: SendResults")));
				Assert.True(JToken.DeepEquals(JObject.Parse(submission), JObject.Parse(File.ReadAllText(server.Results().Single()))));
				Assert.StartsWith("stranger ", Path.GetFileName(Directory.GetFiles(Save.unsentPath).Single()));
			}
		}

		[Fact]
		public void ConfigFile_LowerCaseKeys_CommentsSkipped_SplitAtTheFirstEquals_LaterLinesWin_ReadsMerge_AndWritesReadBack()
		{
			// The text has two comment lines (one indented), a blank line, a padded value that
			// contains '=', Mode given twice in different case, and a bare key.
			File.WriteAllText(Path.Combine(dataPath, "a.cfg"),
				"// Server = not read\n   // Mode = nor this\n\n  Server = http://host/?a=b&c=d  \nMode = one\nMODE = two\nFlag\n");
			ConfigFile.ReadFile("a.cfg", dataPath);
			// Keys are lower-cased, so Mode and MODE become one key.
			Assert.Equal(new[] { "flag", "mode", "server" }, ConfigFile.contents.Keys.OrderBy(k => k));
			// Only the first '=' splits the line, and the value is trimmed.
			Assert.Equal("http://host/?a=b&c=d", ConfigFile.Get("Server"));
			Assert.Equal("two", ConfigFile.Get("mode"));
			// A line with no '=' keeps its key with a null value.
			Assert.Null(ConfigFile.contents["flag"]);

			ConfigFile.WriteFile(new Dictionary<string, string> { { "Url", "x=y" }, { "Name", " padded " } }, "b.cfg", dataPath);
			// The key's case is kept on write, and the value is written with its spaces. Reading
			// trims them again.
			Assert.Equal(new[] { "Url = x=y", "Name =  padded " }, File.ReadAllLines(Path.Combine(dataPath, "b.cfg")));
			ConfigFile.ReadFile("b.cfg", dataPath);
			Assert.Equal("x=y", ConfigFile.Get("url"));
			Assert.Equal("padded", ConfigFile.Get("name"));
			// A second read merges into the contents: mode from the first file is still present.
			Assert.Equal("two", ConfigFile.Get("mode"));

			// Without data, what was read is written back.
			ConfigFile.contents.Remove("flag");
			var before = new Dictionary<string, string>(ConfigFile.contents);
			ConfigFile.WriteFile(null, "c.cfg", dataPath);
			// Clearing first ensures the result comes only from c.cfg.
			ConfigFile.contents.Clear();
			Assert.Equal(before.OrderBy(p => p.Key), ConfigFile.ReadFile("c.cfg", dataPath).OrderBy(p => p.Key));
		}
	}
}
