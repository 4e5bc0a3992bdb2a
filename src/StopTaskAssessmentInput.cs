/*
 * Drives the player during the stop-task assessment: it listens to the StopTask protocol's events,
 * turns key presses or taps into a response code (1 high, 0 low) for the protocol, and on its
 * verdict plays a hit, a miss, or a fall for a press that came too early or should have been
 * withheld. Input opens at each fixation and closes after one response, when the stimulus hides,
 * and at a block intermission, whose end restores the game state saved at its start.
 */
using UnityEngine;
using static UIManager;

public class StopTaskAssessmentInput : PlayerInput
{
    Game.States previousState = Game.States.Playing;

    public StopTaskAssessmentInput (Player self) : base(self)
    {
        SubscribeToStopTask ();
    }

    public void SubscribeToStopTask()
    {
        // Removing before adding keeps one subscription per handler even if this is called again.
        Game.Instance.StopTask.onUserResponded -= OnUserResponded;
        Game.Instance.StopTask.onUserResponded += OnUserResponded;

        Game.Instance.StopTask.onShowFixate -= OnFixate;
        Game.Instance.StopTask.onShowFixate += OnFixate;

        Game.Instance.StopTask.onHideStimulus -= OnHideStimulus;
        Game.Instance.StopTask.onHideStimulus += OnHideStimulus;

        Game.Instance.StopTask.onBeginBlockIntermission -= OnBeginIntermission;
        Game.Instance.StopTask.onBeginBlockIntermission += OnBeginIntermission;

        Game.Instance.StopTask.onEndBlockIntermission -= OnEndIntermission;
        Game.Instance.StopTask.onEndBlockIntermission += OnEndIntermission;
    }

    void OnUserResponded(int attack, bool isStop, StopTaskProtocol.ResponseAccuracy accuracy, StopTaskProtocol.ResponseInhibition inhibition)
    {
        Game.Instance.uiManager.HideStimulusCues();

        // Inhibition is checked before accuracy: a press before the stimulus or a press on a stop
        // trial knocks the player down with zero damage, shows the matching cue and skips the
        // accuracy result.
        if (inhibition == StopTaskProtocol.ResponseInhibition.PrePush)
        {
            self.ReceiveHit(0);
            self.FallDown();
            Game.Instance.uiManager.ShowCue(Feedback.TooSoon); 
            return;
        }

        if (inhibition == StopTaskProtocol.ResponseInhibition.FailedToInhibit)
        {
            self.ReceiveHit(0);
            self.FallDown();
            Game.Instance.uiManager.ShowCue(Feedback.DontAttack);
            return;
        }

        // Accuracy values other than Correct and Incorrect only hide the stimulus cues.
        if (accuracy == StopTaskProtocol.ResponseAccuracy.Correct)
        {
            AssessmentHit(attack);
        }

        if (accuracy == StopTaskProtocol.ResponseAccuracy.Incorrect)
        {
            AssessmentMiss(attack);

            Game.Instance.uiManager.ShowCue(Feedback.WrongAttack);
        }
        
    }

    public void AssessmentHit(int attackType)
    {
        // The first registered enemy is always the target, so at least one must exist.
        Enemy enemy = EnemyRegistry.GetEnemies()[0];
        self.targetEnemy = enemy;

        // Unlike the n-back version, the enemy also takes a zero-damage hit before its fall
        // animation.
        enemy.ReceiveHit(0);

        enemy.animationAdapter.FallDown();
        
        FaceTarget();
        self.animationAdapter.Attack(attackType);
    }

    void AssessmentMiss (int attackType)
    {
        FaceTarget();

        self.animationAdapter.Attack (attackType);
        // The attack plays faster and the adapter's Miss runs 0.2 s later; preventBeam stays set
        // until OnFixate clears it.
        self.animationAdapter.animator.SetFloat("AttackAnimSpeed", 1.5f);

        (self.animationAdapter as RPGCharacterAdapter).preventBeam = true;

        self.animationAdapter.Invoke("Miss", 0.2f);
    }

    void FaceTarget ()
    {
        // The direction from the player to the enemy is the look direction; only the yaw is
        // applied.
        var lookAngles = Quaternion.LookRotation(
            EnemyRegistry.GetEnemies()[0].transform.position - self.transform.position).eulerAngles;
        self.transform.rotation = Quaternion.Euler(0, lookAngles.y, 0);
    }

    void OnFixate()
    {
        self.GetUp();
        allowInput = InputDirection.All;
        self.RestoreColour();
        Game.Instance.uiManager.HideFeedbackCues();

        (self.animationAdapter as RPGCharacterAdapter).preventBeam = false;
    }

    void OnHideStimulus()
    {
        allowInput = InputDirection.None;
    }

    void OnBeginIntermission()
    {
        // Player.Update skips GetInput outside Playing and Tutorial, so no responses are read
        // until OnEndIntermission puts this saved state back.
        previousState = Game.Instance.State;
        Game.Instance.State = Game.States.Intermission;
        Game.Instance.uiManager.HideStimulusCues();
        Game.Instance.uiManager.HideFeedbackCues();
        allowInput = InputDirection.None;
        self.GetUp();
    }

    void OnEndIntermission()
    {
        Game.Instance.State = previousState;
    }

    public override void GetInput ()
    {
        if(allowInput == InputDirection.None) {
			return;
		}

        //
        // Keyboard Controller Support
        //
        int result = -1;
        if (Input.anyKeyDown)
        {
            if (Input.GetKeyDown (KeyCode.UpArrow)
                || Input.GetButtonDown ("LeftHi") || Input.GetButtonDown ("RightHi"))
            {
                result = 1;
            } 
            else if (Input.GetKeyDown (KeyCode.DownArrow)
                    || Input.GetButtonDown ("LeftLo") || Input.GetButtonDown ("RightLo"))
            {
                result = 0;
            }
        }

        //
        // Click/Tap Support
        //
        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch (0);

            if (Input.GetTouch (0).phase == TouchPhase.Began)
            {
                // Touch y is measured from the bottom, so a tap in the lower half answers low (0)
                // and the upper half high (1); a tap overrides a key press in the same frame.
                result = touch.position.y < Screen.height / 2 ? 0 : 1;
            }
        }

        if (result >= 0)
        {
            Game.Instance.StopTask.UserResponded(result);
            // One response per stimulus: input reopens only at the next fixation.
            allowInput = InputDirection.None;
        }
    }
}
