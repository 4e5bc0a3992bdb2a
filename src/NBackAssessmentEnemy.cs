/*
 * Drives an n-back assessment opponent entirely from protocol events: a fixation makes it walk in,
 * a stimulus shows the symbol and starts an attack, and the stimulus hiding lands that attack if
 * it is still pending. Each player response can cancel the attack and score points, with the
 * prepush flag and the Attacking state carrying the outcome through to the landing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NBackAssessmentEnemy : Enemy {
    public NBackProtocol nBack;
    public Image currentStimulus;

    private int cueCount = 0;
    public static int pointValueMax = 200;
    public int pointChunkSize = 20;
    private bool playerPrepushed = false;
    public Color stimulusColour0 = new Color32(128, 0, 128, 255); // 0 purple
    public Color stimulusColour1 = Color.cyan; // cyan
    public Color stimulusColour2 = Color.green; // green
    public Color stimulusColour3 = new Color32(255, 165, 0, 255); // 3 orange
    public Color stimulusColour4 = Color.magenta; // 4 magenta
    public Color stimulusColour5 = new Color32(0, 128, 128, 255); // 5 teal
    public Color stimulusColour6 = Color.red; // 6 red
    public Color stimulusColour7 = new Color32(160, 96, 32, 255); // 7 terracotta

    protected void Start() {
        nBack = Game.Instance.NBack;

        // Set up component behaviours
        thinkBehaviour = gameObject.AddComponent<AssessmentThink>();
        moveBehaviour = gameObject.AddComponent<SmokeBombApproach>();
        attackBehaviour = gameObject.AddComponent<AssessmentAttack>();
        base.Start();

        // Register callbacks with protocol
        nBack.onShowFixate += this.SmokeBombApproach;
        // Handlers are attached before StartAssessment is called, so events from the protocol's
        // first trial reach this enemy.
        nBack.onShowStimulus += BeginAttack;
        nBack.onHideStimulus += LandAttack;
        nBack.onUserRespondedData += OnPlayerAction;

        // Start the protocol
        nBack.StartAssessment();
        cueCount = 0;

        state = States.Idle;
    }

    public void SmokeBombApproach() {
        // Reset animation back to approach
        animationAdapter.ClearAnimations(); // ends charging or attacking
        RestoreColour();

        // Begin moving again
        Move();
        Game.Instance.uiManager.HideStimulusCues();
    }

    public void BeginAttack(int stimulus) {
        ShowStimulus(stimulus);

        // A response made before this stimulus suppresses the attack, though the symbol is still
        // shown; LandAttack clears the flag.
        if (playerPrepushed) return;

        state = States.Attacking;
        attackState = AttackStates.Pre;

        animationAdapter.Attack(0, nBack.config.stimulusDuration);

        // Memory duel cues
        int cuesTotal = 5;
        // Duel cues appear only for the first five attacks of this enemy; Start resets cueCount.
        if (cueCount < cuesTotal) {
            Game.Instance.uiManager.ShowMemoryDuelCues(true, MySide);
            cueCount++;
        }
    }

    private void ShowStimulus(int stimulus) {
        // Get reference to n-back protocol
        NBackProtocolConfig config = (NBackProtocolConfig)nBack.config;

        // Use the same type of symbol as the protocol
        var type = config.symbolType;
        // The stimulus value indexes the sprite array for the protocol's symbol type, so stimulus
        // 3 with Icons shows icons[3]; an unknown type logs an error and leaves the previous
        // sprite in place.
        switch (type) {
            case NBackProtocolConfig.SymbolTypes.Colours:
                currentStimulus.sprite = Game.Instance.uiManager.colours[stimulus];
                break;
            case NBackProtocolConfig.SymbolTypes.Icons:
                currentStimulus.sprite = Game.Instance.uiManager.icons[stimulus];
                break;
            case NBackProtocolConfig.SymbolTypes.ColouredIcons:
                currentStimulus.sprite = Game.Instance.uiManager.colouredIcons[stimulus];
                break;
            case NBackProtocolConfig.SymbolTypes.Numbers:
                currentStimulus.sprite = Game.Instance.uiManager.numbers[stimulus];
                break;
            case NBackProtocolConfig.SymbolTypes.Spacial:
                currentStimulus.sprite = Game.Instance.uiManager.spacial[stimulus];
                break;
            default:
                Debug.LogErrorFormat("No stimulus sprite defined for {0}!\n", type);
                break;
        } // switch
        currentStimulus.gameObject.SetActive(true);
    }

    // Invoked on n-back stimulus timeout (missed response)
    public void LandAttack() {
        // Clear the stimulus cue
        currentStimulus.gameObject.SetActive(false);
        Game.Instance.uiManager.ShowMemoryDuelCues(false, MySide);
        playerPrepushed = false;

        // A correct response has already set Idle, so only an unanswered attack reaches the
        // player.
        if (state != States.Attacking) return;

        // Attack player
        attackState = AttackStates.Post;
        Player player = target.GetComponent<Player>();
        if (player != null) {
            // The hit does zero damage; the miss shows through the fall, the landing animation and
            // the TooLate cue.
            player.ReceiveHit(0, restoreColour: true);
            player.FallDown();

            animationAdapter.LandAttack();
            Game.Instance.uiManager.ShowCue(UIManager.Feedback.TooLate);
        }
    }

    // Invoked on user respond (even pre-push)
    private void OnPlayerAction(NBackDataEvent data) {
        // Remembered so the next BeginAttack shows its symbol without starting an attack.
        if (data.responseAccuracy == NBackProtocol.ResponseAccuracy.PrePush)
            playerPrepushed = true;

        // Only correct responses end the attack and score; any other accuracy leaves the attack to
        // land when the stimulus hides.
        if (data.responseAccuracy == NBackProtocol.ResponseAccuracy.Correct) {
            CancelAttack();
            UpdateHealthBar();
            AwardSuccessfulAttackPoints(data);
        }

        // Hack for incorrect responses, making sure the last attack nonetheless ends
        currentStimulus.gameObject.SetActive(false);
        Game.Instance.uiManager.ShowMemoryDuelCues(false, MySide);
    }

    private void UpdateHealthBar() {
        // The boss health bar tracks the protocol's remaining progress rather than hitpoints.
        Game.Instance.uiManager.bossHealthSlider.value = nBack.remainingProgress;
    }

    public void CancelAttack() {
        // Player survived, recover from attack and allow another attack round to start
        this.state = States.Idle;
    }

    /// <summary>
    /// Faster responses score more: the factor 1 - span/duration is squared, scaled by
    /// pointValueMax and doubled on target trials, then rounded down to a multiple of
    /// pointChunkSize plus one chunk. A factor of 0.5 gives 50, stepped to 60, or 100 on a target,
    /// stepped to 120; even a zero factor scores 20.
    /// </summary>
    private void AwardSuccessfulAttackPoints(NBackDataEvent data) {
        // Award points
        float span = 1 - data.span / Game.Instance.NBack.config.stimulusDuration;
        float spanSquared = Mathf.Pow(span, 2f);
        float possiblePoints = spanSquared * pointValueMax * (data.isTarget ? 2 : 1);
        int trialPointIncrement = (((int)possiblePoints) / pointChunkSize) * pointChunkSize + pointChunkSize;
        Game.Instance.score += trialPointIncrement;
    }
} // class NBackAssessmentEnemy
