// Part of the stand-in for the Unity player: the scenes, built in code as the editor would have
// saved them. Art is blank and named; hit points, timings, speeds and distances are set here.
using System.Collections.Generic;
using System.Linq;
using Ninja;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Scenes
	{
		public static void Build(string name)
		{
			// In Unity, loading a scene name that is not in the build logs an error and loads
			// nothing; here every name except ProtocolTest builds the main scene.
			if (name == "ProtocolTest") Make("ProtocolTest").AddComponent<ProtocolTest>();
			else BuildMain();
		}

		/// <summary>
		/// The game's scene; returns its Game.
		/// </summary>
		public static Game BuildMain()
		{
			var camera = Make("Main Camera", null, new Vector3(0, 2, -10));
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			var follow = camera.AddComponent<SimpleFollow>();
			follow.followX = true;
			follow.quickness = 2;
			var shake = camera.AddComponent<PerlinShake>();
			shake.decorate = follow;
			shake.duration = 0.3f;
			shake.amplitude = 0.2f;

			var player = Player(shake);
			follow.target = player.transform;

			var ground = Make("Ground").AddComponent<InfiniteTileManager>();
			ground.cameraPosition = camera.transform;
			ground.tilesLoop = new List<GameObject>();
			// The loop lays its tiles one length apart from the camera's start x, left to right.
			for (int i = 0; i < 3; i++) ground.tilesLoop.Add(Model("Tile" + (i + 1), ground.transform, new Vector3(i * ground.xTileLength, 0, 0)));

			var game = Make("Game").AddComponent<Game>();
			game.player = player;
			Make("Framerate").AddComponent<Framerate>();

			var ui = UI(player);
			game.uiManager = ui;
			game.instructions = Find<InstructionsManager>("Instructions");

			var prefabs = new[] { Roller(), Orb(), Emok(), Creep() };
			var spawner = Make("EnemyWaveSpawner", null, Vector3.zero, false).AddComponent<EnemyWaveSpawner>();
			spawner.timeBetweenEnemies = 1.5f;
			spawner.timeBetweenWaves = 3;
			spawner.spawnNodes = new List<GameObject> { Make("SpawnLeft", spawner.transform, new Vector3(-9, 0, 0)), Make("SpawnRight", spawner.transform, new Vector3(9, 0, 0)) };
			spawner.enemyTypes = prefabs.Select((p, i) => new EnemyWaveSpawner.EnemyType { prefab = p, probability = i == 0 ? 1 : 0, max = i == 0 ? -1 : 0 }).ToList();
			game.waveSpawner = spawner;
			var lane = Make("Lane", ground.transform).AddComponent<SetLineRenderer>();
			lane.lr = lane.gameObject.AddComponent<LineRenderer>();
			lane.startAnchor = spawner.spawnNodes[0];
			lane.endAnchor = spawner.spawnNodes[1];

			game.nBackBoss = Boss<NBackAssessmentEnemy, CreepAdapter>("NBackBoss");
			var stimulus = Stimulus("NBackStimulus", game.nBackBoss.transform);
			game.nBackBoss.GetComponent<NBackAssessmentEnemy>().currentStimulus = stimulus;
			game.stopTaskBoss = Boss<StopTaskAssessmentEnemy, TankerAdapter>("StopTaskBoss");
			var tanker = Find<TankerAdapter>("StopTaskBossModel");
			tanker.shield = Make("Shield", tanker.transform, Vector3.zero, false);
			tanker.shieldFizzle = tanker.shield.AddComponent<ParticleSystem>();

			var bossSpawner = Make("BossSpawner", null, new Vector3(8, 0, 0)).AddComponent<EnemySpawner>();
			bossSpawner.enemyPrefabs.Add(Boss<BossEnemy, RPGCharacterAdapter>("BossEnemy"));

			Tutorial<TutorialSequenceManager>("BrawlTutorial", Game.BrawlModes.Twitch, Tutor<SimpleTutorialEnemy>("SimpleTutorialEnemy"), null);
			var memoryTutor = Tutor<MemoryTutorialEnemy>("MemoryTutorialEnemy");
			Tutorial<MemoryTutorialSequenceManager>("MemoryTutorial", Game.BrawlModes.Memory, memoryTutor, new[] { NBackProtocol.StimulusIntent.NonTarget, NBackProtocol.StimulusIntent.Target });
			return game;
		}

		static Player Player(PerlinShake shake)
		{
			var o = Make("Player");
			o.tag = "Player";
			var player = o.AddComponent<Player>();
			player.hitpoints = player.hitpointsMax = 3;
			player.attackRange = 3.5f;
			player.attackTimePre = 0.15f;
			player.attackTimePost = 0.15f;
			player.highAttackProximity = player.lowAttackProximity = 1;
			player.missTime = 0.5f;
			player.missColour = Color.grey;
			player.hurtColour = Color.red;
			player.cameraShake = shake;
			var adapter = Model("PlayerModel", o.transform, Vector3.zero, Color.white).AddComponent<RPGCharacterAdapter>();
			adapter.beamAnchorL = Make("BeamAnchorL", adapter.transform, new Vector3(-0.3f, 1.5f, 0));
			adapter.beamAnchorR = Make("BeamAnchorR", adapter.transform, new Vector3(0.3f, 1.5f, 0));
			adapter.blueBeam = Beam("BlueBeam", o.transform);
			adapter.redBeam = Beam("RedBeam", o.transform);
			adapter.electrocute = Make("Electrocute", adapter.transform, Vector3.zero, false);
			return player;
		}

		static Beam Beam(string name, Transform parent)
		{
			var beam = Make(name, parent).AddComponent<Beam>();
			// The prefab parts are active, as prefab assets are; their holder keeps them out of the scene.
			var prefabs = Make(name + "Prefabs", null, Vector3.zero, false).transform;
			var body = Make(name + "Body", prefabs);
			body.AddComponent<LineRenderer>();
			beam.prefab = new Beam.BeamParts { start = Make(name + "Start", prefabs), body = body, end = Make(name + "End", prefabs) };
			return beam;
		}

		static GameObject Enemy<T>(string name, Color colour) where T : Enemy
		{
			// The template is a scene object built inactive, where Unity would keep a prefab asset
			// outside the scene. The show command lists only active objects, so the template stays
			// out of its list, though Commands.Find still reaches it by name.
			var o = Make(name, null, Vector3.zero, false);
			var enemy = o.AddComponent<T>();
			enemy.hitpoints = 1;
			enemy.movementSpeed = 3;
			enemy.targetDistanceMin = 1.6f;
			enemy.targetDistanceMax = 2.2f;
			enemy.attackRange = 2.5f;
			enemy.thinkTimeMin = 0.5f;
			enemy.thinkTimeMax = 1.5f;
			enemy.attackTimePre = 1;
			enemy.attackTimePost = 0.5f;
			enemy.normalColour = colour;
			enemy.hurtColour = Color.red;
			enemy.attackColour = Color.yellow;
			enemy.highAttackColour = Color.cyan;
			enemy.lowAttackColour = Color.magenta;
			return o;
		}

		static GameObject Roller()
		{
			var o = Enemy<SimpleEnemy>("SimpleEnemyRoller", Color.green);
			Model("RollerModel", o.transform, Vector3.zero, Color.green).AddComponent<RollerAdapter>();
			return o;
		}

		static GameObject Orb()
		{
			var o = Enemy<BlockingEnemy>("BlockingEnemyOrb", Color.blue);
			o.GetComponent<Enemy>().hitpoints = 2;
			var adapter = Model("OrbModel", o.transform, Vector3.zero, Color.blue).AddComponent<OrbAdapter>();
			adapter.regularMaterial = new Material(Shader.Find("Standard")) { color = Color.blue };
			adapter.fadedMaterial = new Material(Shader.Find("Standard")) { color = Color.grey };
			return o;
		}

		static GameObject Emok()
		{
			var o = Enemy<MultiAttackEnemy>("MultiAttackEnemyEmok", Color.white);
			var adapter = Model("EmokModel", o.transform, Vector3.zero, Color.white).AddComponent<EmokAdapter>();
			adapter.electrocute = Make("Electrocute", adapter.transform, Vector3.zero, false);
			return o;
		}

		static GameObject Creep()
		{
			var o = Enemy<MemoryEnemy>("MemoryEnemyCreep", Color.black);
			Model("CreepModel", o.transform, Vector3.zero, Color.black).AddComponent<CreepAdapter>();
			o.AddComponent<MemoryAttack>().stimulusImage = Stimulus("CreepStimulus", o.transform);
			return o;
		}

		static GameObject Boss<T, TAdapter>(string name) where T : Enemy where TAdapter : AnimationAdapter
		{
			var o = Enemy<T>(name, Color.white);
			var boss = o.GetComponent<T>();
			boss.hitpoints = 5;
			boss.targetDistanceMin = boss.targetDistanceMax = 2;
			Model(name + "Model", o.transform, Vector3.zero, Color.white).AddComponent<TAdapter>();
			o.transform.position = new Vector3(8, 0, 0);
			return o;
		}

		static GameObject Tutor<T>(string name) where T : TutorialEnemy
		{
			var o = Enemy<T>(name, Color.green);
			Model(name + "Model", o.transform, Vector3.zero, Color.green).AddComponent<RollerAdapter>();
			if (typeof(T) != typeof(MemoryTutorialEnemy)) return o;
			// Waits, showing its symbol, until the player attacks; moving already, so a queued
			// attack waits for its Start.
			var attack = o.AddComponent<MemoryAttack>();
			attack.stimulusImage = Stimulus("TutorStimulus", o.transform);
			attack.infinitePreAttack = true;
			o.GetComponent<T>()._state = global::Enemy.States.Moving;
			return o;
		}

		/// <summary>
		/// A tutorial: two enemies walk up, one from each side, and wait; each is attacked once.
		/// The memory tutorial's enemies show the given stimuli while they wait.
		/// </summary>
		static void Tutorial<T>(string name, Game.BrawlModes mode, GameObject tutor, NBackProtocol.StimulusIntent[] stimuli) where T : TutorialSequenceManager
		{
			var manager = Make(name).AddComponent<T>();
			manager.tutorialMode = Game.Modes.Brawl;
			manager.brawlMode = mode;
			manager.sequenceObjects = new List<GameObject>();
			var sides = new[] { PlayerInput.InputDirection.Right, PlayerInput.InputDirection.Left };
			for (int i = 0; i < 2; i++)
			{
				var spawner = Make(name + "Spawner" + (i + 1), manager.transform, new Vector3(i == 0 ? 7 : -7, 0, 0)).AddComponent<EnemySpawner>();
				spawner.enemyPrefabs.Add(tutor);
				var approach = Step(manager, name + "Step" + (2 * i + 1), "An enemy comes from the " + (i == 0 ? "right" : "left") + ".");
				approach.enemySpawner = spawner;
				approach.onCurrentEnemyArrived = true;
				approach.allowInput = PlayerInput.InputDirection.None;
				if (stimuli != null) approach.memoryAttack = stimuli[i];
				var attack = Step(manager, name + "Step" + (2 * i + 2), "Attack it: " + (i == 0 ? "RightHi or RightLo." : "LeftHi or LeftLo."));
				attack.onPlayerFinishedAttack = true;
				attack.allowInput = sides[i];
			}
			Step(manager, name + "Done", "Well done!").allowInput = PlayerInput.InputDirection.All;
		}

		static TutorialSequenceObject Step(TutorialSequenceManager manager, string name, string text)
		{
			var o = Make(name, manager.transform, Vector3.zero, false);
			var step = o.AddComponent<TutorialSequenceObject>();
			step.sequenceManager = manager;
			step.activations = new List<GameObject> { Text(name + "Text", o.transform, text).gameObject };
			manager.sequenceObjects.Add(o);
			return step;
		}

		static UIManager UI(Player player)
		{
			var o = Make("UI");
			var ui = o.AddComponent<UIManager>();
			ui.colours = Sprites("Colour", 8);
			ui.icons = Sprites("Icon", 8);
			ui.colouredIcons = Sprites("ColouredIcon", 8);
			ui.numbers = Sprites("Number", 8);
			ui.spacial = Sprites("Spacial", 8);

			ui.startMenu = Make("StartMenu", o.transform);
			Text("Title", ui.startMenu.transform, "Choose Mode and BrawlMode on Game, then call Game Play");
			ui.assessmentsLayout = Make("AssessmentsLayout", ui.startMenu.transform, Vector3.zero, false);
			Settings(ui);
			ui.signInManager = SignIn(ui.startMenu.transform);

			ui.highAttackCues = new List<GameObject> { Make("HighCueLeft", o.transform, Vector3.zero, false), Make("HighCueRight", o.transform, Vector3.zero, false) };
			ui.lowAttackCues = new List<GameObject> { Make("LowCueLeft", o.transform, Vector3.zero, false), Make("LowCueRight", o.transform, Vector3.zero, false) };
			ui.memoryCues = new List<GameObject> { Make("MemoryCueLeft", o.transform, Vector3.zero, false), Make("MemoryCueRight", o.transform, Vector3.zero, false) };
			ui.feedbackCues = new[] { "TooSoon", "TooLate", "WrongAttack", "DontAttack" }.Select(n => Animated(n, o.transform, false)).ToList();
			ui.attackBothSameDifferent = Animated("HintSameDifferent", o.transform, false);
			ui.attackUpBlue = Animated("HintUpBlue", o.transform, false);
			ui.attackDownPurple = Animated("HintDownPurple", o.transform, false);
			ui.bossHealthSlider = Make("BossHealth", o.transform).AddComponent<Slider>();
			ui.bossHealthSlider.value = 1;

			ui.highScoreGroup = Make("HighScores", o.transform, Vector3.zero, false);
			ui.highScoreTexts = new List<TextMeshProUGUI>();
			ui.highScoreAnimators = new List<Animator>();
			for (int i = 1; i <= 5; i++)
			{
				var text = Text("HighScore" + i, ui.highScoreGroup.transform, string.Empty);
				ui.highScoreTexts.Add(text);
				ui.highScoreAnimators.Add(text.gameObject.AddComponent<Animator>());
				ui.highScoreAnimators[i - 1].enabled = false;
			}

			var health = Make("HealthBar", o.transform).AddComponent<HealthBarManager>();
			health.player = player;
			health.healthImages = Enumerable.Range(1, 3).Select(i => Animated("Heart" + i, health.transform, true)).ToList();
			return ui;
		}

		static void Settings(UIManager ui)
		{
			var settings = Make("Settings", ui.startMenu.transform);

			var server = Make("ServerSettings", settings.transform).AddComponent<ServerDropdownManager>();
			server.selectionLayout = Make("ServerSelection", server.transform);
			var dropdown = Make("ServerDropdown", server.selectionLayout.transform).AddComponent<TMP_Dropdown>();
			foreach (var name in System.Enum.GetNames(typeof(WebTools.ServerNames))) dropdown.options.Add(new TMP_Dropdown.OptionData(name));
			dropdown.onValueChanged.AddListener(server.SelectServer);
			server.serverDropdown = dropdown;
			server.serverClick = dropdown.gameObject.AddComponent<ClickPasser>();
			server.passwordLayout = Make("ServerPasswordLayout", server.transform, Vector3.zero, false);
			server.passwordInput = Field("ServerPassword", server.passwordLayout.transform, server.OnEndEdit);
			server.errorMessage = Text("ServerError", server.transform, string.Empty);
			server.errorAnimator = server.errorMessage.gameObject.AddComponent<Animator>();
			ui.serverDropdownManager = server;

			var toggles = Make("ServerToggles", settings.transform).AddComponent<ServerToggleManager>();
			toggles.prod = Toggle("ProductionToggle", toggles.transform, toggles.ClickedProductionServerToggle);
			toggles.staging = Toggle("StagingToggle", toggles.transform, toggles.ClickedStagingServerToggle);
			toggles.demo = Toggle("DemoToggle", toggles.transform, toggles.ClickedDemoServerToggle);
			toggles.dev = Toggle("DevelopmentToggle", toggles.transform, toggles.ClickedDevelopmentServerToggle);

			var unlock = Make("AssessmentUnlock", settings.transform).AddComponent<AssessmentUnlockManager>();
			unlock.selectionLayout = Make("UnlockSelection", unlock.transform);
			unlock.unlockToggle = Toggle("UnlockToggle", unlock.selectionLayout.transform, unlock.UnlockAssessments);
			unlock.unlockClick = unlock.unlockToggle.gameObject.AddComponent<ClickPasser>();
			unlock.passwordLayout = Make("UnlockPasswordLayout", unlock.transform, Vector3.zero, false);
			unlock.passwordInput = Field("UnlockPassword", unlock.passwordLayout.transform, unlock.OnEndEdit);
			unlock.errorMessage = Text("UnlockError", unlock.transform, string.Empty);
			unlock.errorAnimator = unlock.errorMessage.gameObject.AddComponent<Animator>();

			var symbols = Make("NBackSymbols", settings.transform).AddComponent<NBackSymbolToggleManager>();
			Toggle("RandomToggle", symbols.transform, symbols.ClickedRandom);
			Toggle("ColoursToggle", symbols.transform, symbols.ClickedColours);
			Toggle("IconsToggle", symbols.transform, symbols.ClickedIcons);
			Toggle("ColouredIconsToggle", symbols.transform, symbols.ClickedColouredIcons);
			Toggle("NumbersToggle", symbols.transform, symbols.ClickedNumbers);
			Toggle("SpacialToggle", symbols.transform, symbols.ClickedSpacial);

			var sizes = Make("SetSize", settings.transform).AddComponent<NBackSymbolSliderManager>();
			sizes.sliderSizeText = Text("SetSizeText", sizes.transform, "4");
			var slider = Make("SetSizeSlider", sizes.transform).AddComponent<Slider>();
			slider.minValue = 2;
			slider.maxValue = 8;
			slider.value = 4;
			slider.onValueChanged.AddListener(sizes.UpdateSetSize);

			// The counter stays on screen during play, written by Framerate; the toggle shows and hides it.
			var fpsText = Text("FpsText", ui.transform, string.Empty);
			fpsText.gameObject.SetActive(false);
			var fps = Toggle("FpsToggle", settings.transform, ui.ClickedFPSToggle);
			fps.onValueChanged.AddListener(fpsText.gameObject.SetActive);
			var fpsManager = fps.gameObject.AddComponent<FramesPerSecondToggleManager>();
			fpsManager.textObject = fpsText;
			Find<Framerate>("Framerate").textObject = fpsText;

			var instructions = Make("Instructions", ui.transform).AddComponent<InstructionsManager>();
			instructions.zeroBackTarget = Make("ZeroBackTarget", instructions.transform).AddComponent<Image>();
			instructions.symbolATarget = new List<Image> { Make("SymbolA", instructions.transform).AddComponent<Image>() };
			instructions.symbolB = new List<Image> { Make("SymbolB", instructions.transform).AddComponent<Image>() };
			instructions.symbolC = new List<Image> { Make("SymbolC", instructions.transform).AddComponent<Image>() };
			instructions.symbolD = new List<Image> { Make("SymbolD", instructions.transform).AddComponent<Image>() };
		}

		static SignInManager SignIn(Transform parent)
		{
			var signIn = Make("SignIn", parent).AddComponent<SignInManager>();
			signIn.signInLayout = Make("SignInLayout", signIn.transform);
			signIn.signInName = Field("SignInName", signIn.signInLayout.transform, null);
			signIn.signInPass = Field("SignInPassword", signIn.signInLayout.transform, null);
			signIn.signInError = Text("SignInError", signIn.transform, string.Empty);
			signIn.signInErrorAnimator = signIn.signInError.gameObject.AddComponent<Animator>();
			signIn.signOutLayout = Make("SignOutLayout", signIn.transform);
			signIn.signOutStatusText = Text("SignOutStatus", signIn.signOutLayout.transform, string.Empty);
			signIn.signOutStatusAnimator = signIn.signOutStatusText.gameObject.AddComponent<Animator>();
			signIn.signInButtonText = Text("SignInButtonText", signIn.transform, "Sign In");
			return signIn;
		}

		// Builders for the parts above.

		static GameObject Make(string name, Transform parent = null, Vector3 position = default(Vector3), bool active = true)
		{
			var o = new GameObject(name);
			if (parent != null) o.transform.SetParent(parent, false);
			o.transform.localPosition = position;
			o.SetActive(active);
			return o;
		}

		static GameObject Model(string name, Transform parent, Vector3 position, Color colour = default(Color))
		{
			var o = Make(name, parent, position);
			o.AddComponent<Renderer>().material = new Material(Shader.Find("Standard")) { color = colour };
			o.AddComponent<Animator>();
			return o;
		}

		static Image Stimulus(string name, Transform parent)
		{
			var o = Make(name, parent, new Vector3(0, 2.5f, 0), false);
			o.AddComponent<Billboard>();
			return o.AddComponent<Image>();
		}

		static Animator Animated(string name, Transform parent, bool active)
		{
			return Make(name, parent, Vector3.zero, active).AddComponent<Animator>();
		}

		static TextMeshProUGUI Text(string name, Transform parent, string text)
		{
			var t = Make(name, parent).AddComponent<TextMeshProUGUI>();
			t.text = text;
			return t;
		}

		static TMP_InputField Field(string name, Transform parent, UnityEngine.Events.UnityAction<string> onEndEdit)
		{
			var field = Make(name, parent).AddComponent<TMP_InputField>();
			if (onEndEdit != null) field.onEndEdit.AddListener(onEndEdit);
			return field;
		}

		static Toggle Toggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onValueChanged)
		{
			var toggle = Make(name, parent).AddComponent<Toggle>();
			toggle.onValueChanged.AddListener(onValueChanged);
			return toggle;
		}

		static List<Sprite> Sprites(string name, int count)
		{
			// Unity's Sprite has no Blank method. These sprites are named by set and index, such
			// as Colour0 to Colour7 for a count of 8, and the show command prints that name for an
			// Image that holds one.
			return Enumerable.Range(0, count).Select(i => Sprite.Blank(name + i)).ToList();
		}

		static T Find<T>(string name) where T : Component
		{
			return Commands.Find(name).GetComponent<T>();
		}
	}
}
