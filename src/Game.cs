using UnityEngine;
using Ninja;

/// <summary>
/// The game's core: holds the mode, the state and the protocols, begins the session chosen on the
/// start menu and ends it when the state becomes Over.
/// </summary>
public class Game : MonoBehaviour
{
	public enum States { Menu, Playing, Tutorial, Intermission, Ending, Over }
	public enum Modes { Brawl, NBackAssessment, StopTaskAssessment }
	public enum BrawlModes { Twitch, Memory, Mixed }

	public static Game Instance { get; private set; }

	public Modes Mode;
	public BrawlModes BrawlMode;

	private States state = States.Menu;
	public States State
	{
		get { return state; }
		set
		{
			bool over = value == States.Over && state != States.Over;
			state = value;
			if (over) Invoke("GameOver", 0);
		}
	}

	public Player player;
	public UIManager uiManager;
	public EnemyWaveSpawner waveSpawner;
	public GameObject nBackBoss;
	public GameObject stopTaskBoss;
	public InstructionsManager instructions;

	// The settings menus change these configs before a session; each session runs on fresh
	// protocols made from them.
	public NBackProtocol NBack = new NBackProtocol();
	public StopTaskProtocol StopTask = new StopTaskProtocol();
	public AbstractProtocol currentProtocol;

	public int score;
	public bool allowHints = true;

	private float playStartTime;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		Save.StartConfigFile();
		Save.TryUploadUnsent();

		if (Save.signedIn) uiManager.signInManager.SignIn();
	}

	/// <summary>
	/// The start menu's play button: begins the session chosen by Mode and BrawlMode.
	/// </summary>
	public void Play()
	{
		NBack = new NBackProtocol(NBack.config as NBackProtocolConfig);
		StopTask = new StopTaskProtocol(StopTask.config as StopTaskProtocolConfig);
		NBack.onCollectGameData += CollectGameData;
		StopTask.onCollectGameData += CollectGameData;
		instructions.ContextualizeInstructions((NBack.config as NBackProtocolConfig).symbolType);

		score = 0;
		playStartTime = Time.time;
		State = States.Playing;
		uiManager.startMenu.SetActive(false);

		switch (Mode)
		{
			case Modes.Brawl:
				if (BrawlMode != BrawlModes.Memory) StopTask.StartFreeform();
				if (BrawlMode != BrawlModes.Twitch) NBack.StartFreeform();
				waveSpawner.gameObject.SetActive(true);
				break;
			case Modes.NBackAssessment:
				currentProtocol = NBack;
				NBack.onAssessmentEnded += EndAssessment;
				nBackBoss.SetActive(true);
				break;
			case Modes.StopTaskAssessment:
				currentProtocol = StopTask;
				StopTask.onAssessmentEnded += EndAssessment;
				stopTaskBoss.SetActive(true);
				break;
		}
	}

	void Update()
	{
		NBack.Update();
		StopTask.Update();
	}

	private AbstractProtocol.GameSummaryData CollectGameData()
	{
		return new AbstractProtocol.GameSummaryData { score = score, playSeconds = (int)(Time.time - playStartTime) };
	}

	private void EndAssessment()
	{
		State = States.Over;
	}

	private void GameOver()
	{
		if (NBack.IsStartedFreeform) NBack.Stop();
		if (StopTask.IsStartedFreeform) StopTask.Stop();

		int index = Save.AchievedScore(score);
		uiManager.ShowHighScores();
		if (index < 0) return;

		uiManager.highScoreTexts[index].color = new Color(0, 1, 0, 0.75f);
		uiManager.highScoreAnimators[index].enabled = true;
		uiManager.highScoreAnimators[index].speed = 2;
		uiManager.Pulse(uiManager.highScoreAnimators[index]);
	}
}
