/*
 * Runs the whole game in a GameScene against a LocalServer, driving the UI with typed host
 * commands through Sessions.Do. It checks shown objects, texts, Save state and what the server
 * received. A GameScene takes an optional action that runs with the data path before start.
 * SignedIn, KeepPrefs' returned action and inline lambdas seed a session this way, so a second
 * scene built with preferences kept from the first acts as a restart. Delivered waits for the game
 * to end and then for exactly one result on the server, and parses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Scripts.Tests
{
	/// <summary>
	/// What the job tests of the sessions share: saved sign-ins, short protocol timings, typed
	/// commands.
	/// </summary>
	static class Sessions
	{
		/// <summary>Before start: signed in earlier to the development server.</summary>
		public static void SignedIn(string dataPath)
		{
			// Set before start, so the scene signs in on its own. Tests wait for authCode to
			// become 0 or more.
			Save.serverAddress = WebTools.devServer;
			Save.alias = LocalServer.Alias;
			Save.password = LocalServer.Password;
			Save.signedIn = true;
		}

		/// <summary>The saved preferences of this run, to leave for the next start.</summary>
		public static Action<string> KeepPrefs()
		{
			var kept = new Dictionary<string, object>();
			// Values are read now, when KeepPrefs is called, not when the returned action runs.
			foreach (string key in Enum.GetNames(typeof(Save.Key)).Where(PlayerPrefs.HasKey))
				kept[key] = (object)PlayerPrefs.GetString(key, null) ?? PlayerPrefs.GetInt(key);
			return dataPath =>
			{
				// Each value is restored with the same type it was read as.
				foreach (var pair in kept)
					if (pair.Value is string s) PlayerPrefs.SetString(pair.Key, s);
					else PlayerPrefs.SetInt(pair.Key, (int)pair.Value);
			};
		}

		public static void Short(AbstractProtocolConfig config, int trials, int targets, int blocks)
		{
			// Block layout and timings are changed on the live config object, so they have to be
			// set before Play.
			config.trialsPerBlock = trials;
			config.targetsPerBlock = targets;
			config.blocksPerAssessment = blocks;
			// Windows of a quarter second or more, so a slow frame does not move a press into the next.
			config.fixateDuration = 0.25f;
			config.stimulusDuration = 0.3f;
			config.trialDuration = 0.6f;
			// A short intermission between blocks keeps multi-block runs quick.
			config.intermissionDuration = 0.1f;
		}

		/// <summary>Host commands, as typed; a wait lets the frames run.</summary>
		public static void Do(GameScene scene, params string[] lines)
		{
			foreach (string line in lines)
			{
				var output = new StringWriter();
				// Execute returns seconds to wait and writes its messages to the output. Any
				// "Cannot do" fails the test.
				float wait = Host.Commands.Execute(line, output);
				Assert.DoesNotContain("Cannot do", output.ToString());
				if (wait > 0) scene.Run(wait);
			}
		}

		/// <summary>
		/// activeSelf is the object's own flag, whatever its parents' state.
		/// </summary>
		public static bool Shown(string name) => Host.Commands.Find(name).activeSelf;

		public static JObject Delivered(GameScene scene, LocalServer server)
		{
			// The game has to reach Over before the result is looked for. Exactly one result file
			// is then expected.
			scene.RunUntil(() => scene.game.State == Game.States.Over);
			scene.RunUntil(() => server.Results().Length == 1);
			return JObject.Parse(File.ReadAllText(server.Results()[0]));
		}
	}

	/// <summary>
	/// Sign-in, server choice, assessment unlock, n-back settings, offline results,
	/// config file and build version, used from the start menu.
	/// </summary>
	public class ServiceJobTests
	{
		[Fact]
		public void SignIn_AWrongPasswordIsRefused_TheRightOneSignsIn_SignOut_SavedOnesSignInAgainAtStart_NotWhilePlaying()
		{
			// The server outlives both scenes, so the second scene's startup sign-in reaches it.
			using (var server = new LocalServer())
			{
				Action<string> saved;
				using (var scene = new GameScene())
				{
					var error = scene.Find<TextMeshProUGUI>("SignInError");
					var button = scene.Find<TextMeshProUGUI>("SignInButtonText");
					// The development toggle makes sign-in go to the development server address,
					// which the LocalServer answers, as the other tests rely on.
					Sessions.Do(scene, "set DevelopmentToggle isOn true", "type SignInName " + LocalServer.Alias,
						"type SignInPassword wrong", "call SignIn ClickedSignIn");
					// Sign-in is asynchronous, so frames run until an error text appears.
					scene.RunUntil(() => error.text != "");
					Assert.StartsWith("Sign in failed", error.text);
					Assert.False(Save.signedIn);

					Sessions.Do(scene, "type SignInPassword " + LocalServer.Password, "call SignIn ClickedSignIn");
					scene.RunUntil(() => Save.signedIn);
					// The authCode matches ResultsServer.AuthCode for the same alias and password.
					Assert.Equal(ResultsServer.AuthCode(LocalServer.Alias, LocalServer.Password), Save.authCode);
					Assert.False(Sessions.Shown("SignInLayout"));
					Assert.True(Sessions.Shown("SignOutLayout"));
					Assert.Equal("Signed in as " + LocalServer.Alias, scene.Find<TextMeshProUGUI>("SignOutStatus").text);
					Assert.Equal("Sign Out", button.text);
					// Preferences are captured while signed in, so the next scene starts from a
					// saved sign-in.
					saved = Sessions.KeepPrefs();

					Sessions.Do(scene, "call SignIn ClickedSignOut");
					Assert.False(Save.signedIn);
					// Signing out resets authCode to -1.
					Assert.Equal(-1, Save.authCode);
					Assert.True(Sessions.Shown("SignInLayout"));
					Assert.False(Sessions.Shown("SignOutLayout"));
					Assert.Equal("Sign In", button.text);
				}
				using (var scene = new GameScene(saved))
				{
					// The button already reads Sign Out before the server answers.
					Assert.Equal("Sign Out", scene.Find<TextMeshProUGUI>("SignInButtonText").text);
					// Sign-in is confirmed only once the login log shows status 200.
					scene.RunUntil(() => scene.Logged("Log").Any(l => l.StartsWith("LoginServer:") && l.Contains("answered 200")));
					Assert.True(Save.signedIn);
					// The sign-in panel is on the start menu, hidden while playing.
					Sessions.Do(scene, "call Game Play", "call SignIn ClickedSignOut");
					Assert.True(Save.signedIn);
				}
			}
		}

		[Fact]
		public void ServerChoice_OpensOnlyWithItsPassword_AndChangingServerWhileSignedInSignsOut()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				// Waits for the startup sign-in to finish.
				scene.RunUntil(() => Save.authCode >= 0);
				var dropdown = scene.Find<TMP_Dropdown>("ServerDropdown");
				var error = scene.Find<TextMeshProUGUI>("ServerError");
				Assert.Equal((int)WebTools.ServerNames.Development, dropdown.value);
				// The dropdown stays locked until the server password is given.
				Assert.False(dropdown.interactable);

				Sessions.Do(scene, "call ServerSettings DropdownClicked");
				Assert.True(Sessions.Shown("ServerPasswordLayout"));
				Assert.False(Sessions.Shown("ServerSelection"));
				// After a wrong password the error shows, the dropdown stays locked and the
				// selection is shown again.
				Sessions.Do(scene, "type ServerPassword ninja");
				Assert.Equal("Incorrect Password", error.text);
				Assert.False(dropdown.interactable);
				Assert.True(Sessions.Shown("ServerSelection"));

				Sessions.Do(scene, "call ServerSettings DropdownClicked", "type ServerPassword ninjaPower");
				Assert.True(dropdown.interactable);
				Assert.True(Save.signedIn);
				// Value 1 selects the staging server, as the next check shows.
				Sessions.Do(scene, "set ServerDropdown value 1");
				Assert.Equal(WebTools.stagingServer, Save.serverAddress);
				Assert.False(Save.signedIn);
				Assert.Equal("Signed Out", error.text);
				// One frame has to pass before the sign-in layouts switch.
				scene.Frame();
				Assert.True(Sessions.Shown("SignInLayout"));
				Assert.False(Sessions.Shown("SignOutLayout"));
			}
		}

		[Fact]
		public void AssessmentUnlock_AWrongPasswordIsRefused_TheRightOneShowsTheAssessments_AndIsSaved()
		{
			Action<string> kept;
			using (var scene = new GameScene())
			{
				var error = scene.Find<TextMeshProUGUI>("UnlockError");
				Assert.False(Sessions.Shown("AssessmentsLayout"));
				// Execute, not Do, is used so the refusal text can be read. The toggle cannot be
				// set directly and opens only through its click handler.
				Assert.Contains("not interactable", Execute("set UnlockToggle interactable true"));
				Sessions.Do(scene, "call AssessmentUnlock ToggleClicked");
				Assert.True(Sessions.Shown("UnlockPasswordLayout"));
				Sessions.Do(scene, "type UnlockPassword unlock");
				Assert.Equal("Incorrect Password", error.text);
				Assert.False(Sessions.Shown("AssessmentsLayout"));
				Assert.False(Save.unlockAssessments);

				// The click has to be repeated to reopen the password field before the right
				// password is typed.
				Sessions.Do(scene, "call AssessmentUnlock ToggleClicked", "type UnlockPassword unlockAssessments");
				Assert.True(Sessions.Shown("AssessmentsLayout"));
				Assert.False(Sessions.Shown("UnlockPasswordLayout"));
				Assert.True(scene.Find<Toggle>("UnlockToggle").isOn);
				Assert.True(Save.unlockAssessments);
				Assert.Equal("", error.text);
				// Kept after the unlock, so the restart below shows whether the unlock was saved.
				kept = Sessions.KeepPrefs();
			}
			using (var scene = new GameScene(kept))
			{
				Assert.True(Sessions.Shown("AssessmentsLayout"));
				Assert.True(scene.Find<Toggle>("UnlockToggle").isOn);
			}
		}

		static string Execute(string line)
		{
			var output = new StringWriter();
			// The returned wait is ignored, so no frames run.
			Host.Commands.Execute(line, output);
			return output.ToString();
		}

		[Fact]
		public void NBackSettings_TheChosenSymbolsAndSetSize_GoIntoTheInstructionsAndTheNextSession()
		{
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				var game = scene.game;
				scene.RunUntil(() => Save.authCode >= 0);
				// This is the game's own NBack config, changed in place before play.
				var config = (NBackProtocolConfig)game.NBack.config;
				// Starting from colours makes the icons toggle an actual change.
				config.symbolType = NBackProtocolConfig.SymbolTypes.Colours;
				// Slider value 6 sets the set size, which the label echoes.
				Sessions.Do(scene, "set IconsToggle isOn true", "set SetSizeSlider value 6");
				Assert.Equal("6", scene.Find<TextMeshProUGUI>("SetSizeText").text);

				// 3 trials with 1 target keep the session short.
				Sessions.Short(config, trials: 3, targets: 1, blocks: 1);
				Sessions.Do(scene, "set Game Mode NBackAssessment", "call Game Play");
				Assert.Equal("Icon0", scene.Find<Image>("ZeroBackTarget").sprite.name);
				Assert.Equal("Icon1", scene.Find<Image>("SymbolB").sprite.name);
				var stimulus = scene.Find<NBackAssessmentEnemy>("NBackBoss").currentStimulus;
				// The stimulus image is shown only during a trial, so frames run until it is
				// active.
				scene.RunUntil(() => stimulus.gameObject.activeSelf);
				Assert.StartsWith("Icon", stimulus.sprite.name);

				// The trial summary carries the symbol type and set size into the results.
				var summary = Sessions.Delivered(scene, server)["trialSummary"];
				Assert.Equal("Icons", (string)summary["typeSymbols"]);
				Assert.Equal(6, (int)summary["numSymbols"]);
			}
		}

		[Fact]
		public void OfflineResults_FailedSendsAreSavedAsUnsent_AndTheNextStartSendsThemWithTheirCredentials_ThenDeletesThem()
		{
			string[] unsent;
			// The first server is disposed once sign-in succeeds, so the game's later sends fail.
			var first = new LocalServer();
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				// Signed in at start, then the server goes away; a mixed brawl's two sends fail in one frame.
				using (first) scene.RunUntil(() => Save.authCode >= 0);
				Sessions.Do(scene, "set Game BrawlMode Mixed", "call Game Play");
				// One hitpoint ends the game quickly.
				scene.game.player.hitpoints = 1;
				GameJobTests.Until(scene, () => scene.game.State == Game.States.Over, 60);
				// A mixed brawl produces two results, 1-back and stoptask, so two unsent files are
				// expected.
				scene.RunUntil(() => Save.UnsentExist() && Directory.GetFiles(Save.unsentPath).Length == 2, 5);
				unsent = Directory.GetFiles(Save.unsentPath).Select(File.ReadAllText).ToArray();
				foreach (string file in unsent)
				{
					var account = JObject.Parse(file)["submissionAccount"];
					Assert.Equal(LocalServer.Alias, (string)account["alias"]);
					Assert.Equal(WebTools.devServer, (string)account["serverAddress"]);
					// Each file records the account in use at the time, which is still the
					// signed-in one.
					Assert.Equal(Save.authCode, (int)account["authCode"]);
				}
			}
			// Nobody is signed in now; the server choice is kept.
			using (var server = new LocalServer())
			using (var scene = new GameScene(dataPath =>
				{
					// The second start has the development server chosen but no sign-in. Each file
					// therefore has to carry its own account for the upload.
					Save.serverAddress = WebTools.devServer;
					Directory.CreateDirectory(Save.unsentPath);
					// The earlier files are copied in under new names.
					for (int i = 0; i < unsent.Length; i++) File.WriteAllText(Path.Combine(Save.unsentPath, "earlier " + i + ".txt"), unsent[i]);
					// A file cut short is left where it is; the others still go.
					File.WriteAllText(Path.Combine(Save.unsentPath, "cut short.txt"), unsent[0].Substring(0, 40));
				}))
			{
				// Both good files are delivered and deleted. Only the cut-short one is left.
				scene.RunUntil(() => server.Results().Length == 2 && Directory.GetFiles(Save.unsentPath).Length == 1);
				// The unreadable file must not log an exception.
				Assert.DoesNotContain(scene.Logged("Error"), l => l.Contains("Exception"));
				// Texts such as dates arrive as the data manager wrote them.
				var delivered = server.Results().Select(f => Rules.DataManagerTests.Parse(File.ReadAllText(f))).OrderBy(r => (string)r["observationTask"]).ToList();
				var submissions = unsent.Select(u => Rules.DataManagerTests.Parse(u)["submission"]).OrderBy(r => (string)r["observationTask"]).ToList();
				Assert.Equal(new[] { "1-back", "stoptask" }, delivered.Select(r => (string)r["observationTask"]));
				// Each delivered body equals the submission part of its unsent file.
				Assert.Equal<JToken>(submissions, delivered, JToken.EqualityComparer);
				// createdAt arrives as UTC text with milliseconds.
				Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{3}Z$", (string)delivered[0]["createdAt"]);
			}
		}

		[Fact]
		public void ConfigFile_IsWrittenWithDefaultsWhenMissing_AnExistingOneIsReadAsItIs_UnknownKeysAreWarnedAbout()
		{
			using (var scene = new GameScene())
			{
				// With no file present, a fresh one is written holding two keys.
				Assert.Equal(new[] { "buildversion", "usedevserver" }, ConfigFile.contents.Keys.OrderBy(k => k));
				Assert.Equal("False", ConfigFile.Get("UseDevServer"));
				Assert.DoesNotContain(scene.Logged("Warning"), w => w.Contains("config file"));
			}
			const string byHand = "// kept by hand\nUseDevServer = True\nColour = red\n";
			// A hand-written file is placed in the data folder before start.
			using (var scene = new GameScene(dataPath => File.WriteAllText(Path.Combine(dataPath, ConfigFile.defaultName), byHand)))
			{
				Assert.Equal("True", ConfigFile.Get("UseDevServer"));
				// The unknown key gets one warning that shows the line lower-cased.
				Assert.Equal(new[] { "Unknown key found in config file! Ignoring.\ncolour = red" },
					scene.Logged("Warning").Where(w => w.Contains("config file")));
				// The existing file is left exactly as written.
				Assert.Equal(byHand, File.ReadAllText(Path.Combine(scene.dataPath, ConfigFile.defaultName)));
			}
		}

		[Fact]
		public void BuildVersion_FromResources_IsWrittenIntoTheConfigFile_AndIntoTheResultsJson()
		{
			// The expected version comes from the copy of Resources/version.txt beside the test
			// binaries, trimmed.
			string version = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "version.txt")).Trim();
			using (var server = new LocalServer())
			using (var scene = new GameScene(Sessions.SignedIn))
			{
				scene.RunUntil(() => Save.authCode >= 0);
				Assert.Contains("BuildVersion = " + version, File.ReadAllLines(Path.Combine(scene.dataPath, ConfigFile.defaultName)));

				// 2 trials with no stops give a short stop task session whose results carry the
				// version.
				Sessions.Short(scene.game.StopTask.config, trials: 2, targets: 0, blocks: 1);
				Sessions.Do(scene, "set Game Mode StopTaskAssessment", "call Game Play");
				Assert.Equal(version, (string)Sessions.Delivered(scene, server)["buildVersion"]);
			}
		}
	}
}
