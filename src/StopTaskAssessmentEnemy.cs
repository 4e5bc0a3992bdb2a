using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boss for the stop-signal task; attacks, blocks and scoring follow StopTaskProtocol events.
/// </summary>
public class StopTaskAssessmentEnemy : Enemy {
    public StopTaskProtocol stopTask;

    public static int pointValueMax = 200;
    public int pointChunkSize = 20;
    private bool playerPrepushed = false;

    protected void Start() {
        stopTask = Game.Instance.StopTask;

        // Set up component behaviours
        thinkBehaviour = gameObject.AddComponent<AssessmentThink>();
        moveBehaviour = gameObject.AddComponent<SmokeBombApproach>();
        attackBehaviour = gameObject.AddComponent<AssessmentAttack>();
        base.Start();

        // Must follow base.Start so the animation adapter exists.
        animationAdapter.Configure(RPGCharacterAdapter.Presets.AssessmentEnemy.ToString());

        // Register callbacks with protocol
        stopTask.onShowFixate += this.SmokeBombApproach;
        stopTask.onShowStimulus += BeginAttack;
        stopTask.onHideStimulus += LandAttack;
        stopTask.onUserRespondedData += OnPlayerAction;
        stopTask.onShowStop += SwitchToBlocking;

        // Start the protocol
        stopTask.StartAssessment();
        state = States.Idle;    
    }

    public void SmokeBombApproach() {
        // Reset animation back to approach
        animationAdapter.EndBlock();
        animationAdapter.ClearAnimations(); // ends charging or attacking
        RestoreColour();

        // Begin moving again
        Move();
        Game.Instance.uiManager.HideStimulusCues();
    }

    public void BeginAttack(int attack) {
        if (playerPrepushed) return;

        state = States.Attacking;
        attackState = AttackStates.Pre; 

        // The protocol's integer stimulus is cast directly, so its values must match
        // Actor.AttackType.
        attackType = (Actor.AttackType)attack; // oof; hack.
        switch (attackType) {
            case AttackType.High:
                material.color = highAttackColour;
                break;
            case AttackType.Low:
                material.color = lowAttackColour;
                break;
        }

        animationAdapter.Attack(attack);
        Game.Instance.uiManager.ShowTwitchDuelCue(attackType, MySide);
    }

    // Only reached if the StopTask's stimulus timed out
    public void LandAttack() {
        // Pre-push is cleared at every stimulus end, even when no attack lands.
        playerPrepushed = false;
        if (state != States.Attacking)
            return;
    
        // Player failed to inhibit, so cancel the attack
        if (attackType == Actor.AttackType.Null) return;

        // The enemy blocked and the player held back, so the enemy is knocked down and the player
        // scores for stopping.
        if (attackType == Actor.AttackType.Blocking) {
            ReceiveHit(0, restoreColour: true);
            animationAdapter.BreakBlock();
            animationAdapter.FallDown();
            UpdateHealthBar();
            AwardStoppingPoints();
            return;
        }

        // The enemy attacks the player
        attackState = AttackStates.Post;
        Player player = target.GetComponent<Player>();
        if (player != null) {
            player.ReceiveHit(0, restoreColour: true);
            player.FallDown();

            animationAdapter.LandAttack();
            Game.Instance.uiManager.ShowCue(UIManager.Feedback.TooLate);
        }
    }

    // Called for any user response
    private void OnPlayerAction(StopTaskDataEvent data) {
        if (data.responseInhibition == StopTaskProtocol.ResponseInhibition.PrePush)
            playerPrepushed = true;

        // Cancels the landing for this round; LandAttack then returns early.
        if (data.responseInhibition == StopTaskProtocol.ResponseInhibition.FailedToInhibit)
            attackType = AttackType.Null;

        // Only a correct response on a go trial (no stop to fail) cancels the attack and scores.
        if (data.responseAccuracy == StopTaskProtocol.ResponseAccuracy.Correct &&
            data.responseInhibition == StopTaskProtocol.ResponseInhibition.Null) {
            CancelAttack();
            UpdateHealthBar();
            AwardAttackingPoints(data);
        }
    }

    private void AwardAttackingPoints(StopTaskDataEvent data) {
        // Award points
        float span = 1 - data.span / Game.Instance.StopTask.config.stimulusDuration;
        float spanSquared = Mathf.Pow(span, 2f);
        float possiblePoints = spanSquared * pointValueMax;
        int trialPointIncrement = (((int)possiblePoints) / pointChunkSize) * pointChunkSize + pointChunkSize;
        Game.Instance.score += trialPointIncrement;
    }

    /// <summary>
    /// Stop rewards scale with the running average score per trial, so they keep pace with the
    /// player.
    /// </summary>
    private void AwardStoppingPoints() {
        // Award points
        int trialPointIncrement = 0;
        if (Game.Instance.score == 0) {
            // First round, so initialize to reasonable amount
            trialPointIncrement = pointValueMax / 2;
        }
        else {
            // Integer division; currentTrial must not be zero here. Example: score 600 over 4
            // trials gives 150, doubled 300, so 300+20=320, capped at 400.
            float possiblePoints = Game.Instance.score / Game.Instance.StopTask.currentTrial;
            trialPointIncrement = ((int)(possiblePoints * 2) / pointChunkSize) * pointChunkSize + pointChunkSize;
            trialPointIncrement = Mathf.Min(trialPointIncrement, pointValueMax * 2);
        }
        Game.Instance.score += trialPointIncrement;
    }

    /// <summary>
    /// Called on the stop signal; LandAttack then reads Blocking instead of attacking.
    /// </summary>
    private void SwitchToBlocking() {
        // Player registered Stop!, so enemy blocks
        attackType = AttackType.Blocking;
        animationAdapter.Block();
        if (!playerPrepushed)
            Game.Instance.uiManager.ShowTwitchDuelCue(attackType, MySide);
    }

    public void CancelAttack() {
        // Player survived, recover from attack and allow another attack round to start
        this.state = States.Idle;
    }

    private void UpdateHealthBar() {
        Game.Instance.uiManager.bossHealthSlider.value = stopTask.remainingProgress;
    }

} // class StopTaskAssessmentEnemy
