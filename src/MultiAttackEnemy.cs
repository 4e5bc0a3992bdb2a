/*
 * Runs an enemy whose weak side alternates between high and low, tying each exchange to a
 * stop-task freeform trial held in the attack behaviour's event pair. ReportAttack logs each
 * response against that pair; once Die attaches a stop event, responses count as self-harm, and
 * DestroySelf logs a no-response if none came.
 */
using UnityEngine;

public class MultiAttackEnemy : Enemy {
    public Actor.AttackType currentVulnerability;
    public bool reportedStopEvent = false;

    protected void Start() {
        thinkBehaviour = gameObject.AddComponent<SimpleThink>();
        moveBehaviour = gameObject.AddComponent<SimpleApproach>();
        attackBehaviour = gameObject.AddComponent<TwitchAttack>();
        base.Start();

        this.onHealthChanged += OnHealthChanged;
        // This random pick is flipped at once by SwitchVulnerabilityColour, so the side in play is
        // the opposite of this draw.
        currentVulnerability = UnityEngine.Random.value > 0.5f ? Actor.AttackType.High : Actor.AttackType.Low;
        SwitchVulnerabilityColour();
        BeginStimulusEvent();

        // Only values up to six are rerolled; integer Random.Range excludes 6, giving 2 to 5, so
        // for example 4 hitpoints yield a pointValue of 40.
        if (hitpoints <= 6)
            hitpoints = UnityEngine.Random.Range(2, 6);

        pointValue = hitpoints * 10;
    }

    /// <summary>
    /// Flips the weak side and paints the new side's colour, so Low becomes High with
    /// highAttackColour; any other value falls through to Low.
    /// </summary>
    private void SwitchVulnerabilityColour() {
        switch (currentVulnerability) {
            case Actor.AttackType.Low:
                currentVulnerability = Actor.AttackType.High;
                material.color = highAttackColour;
                break;
            case Actor.AttackType.High:
            default:
                currentVulnerability = Actor.AttackType.Low;
                material.color = lowAttackColour;
                break;
        }
        normalColour = material.color;
        attackColour = material.color;
    }

    public void OnHealthChanged(int hp, int damage) {
        if (hp <= 0) return;
        InterruptAction();
        RestoreColour();
    }

    public void BeginStimulusEvent() {
        StopTaskProtocol stopTask = Game.Instance.StopTask;
        TwitchAttack attackBehaviour = (this.attackBehaviour as TwitchAttack);
        StopTaskProtocol.StopTaskDataEventPair eventPair = attackBehaviour.eventPair;
        // The weak side, cast to int, picks the next freeform stimulus, and clearing stopEvent
        // makes later responses count as plain hits or misses.
        eventPair.stimulusEvent = stopTask.GetNextStimulusFreeform((int)currentVulnerability);
        eventPair.stopEvent = null;
    }

    public void InterruptAction() {
        (attackBehaviour as TwitchAttack).InterruptAttack();
        this.state = States.Interrupted;
    }

    public void ReflectAttack(Actor actor) {
        actor.ReceiveHit(1, restoreColour: true);
        RPGCharacterAdapter adapter = actor.animationAdapter as RPGCharacterAdapter;
        if (adapter != null)
            adapter.Electrocute();
    }

    /// <summary>
    /// Returns AttackResult.Hit if attackType matches the current vulnerability, AttackResult.Miss
    /// otherwise, or AttackResult.HurtSelf once a stop event has been registered.
    /// </summary>
    public Enemy.AttackResult ReportAttack(Actor.AttackType attackType)
    {
        StopTaskProtocol stopTask = Game.Instance.StopTask;
        TwitchAttack attackBehaviour = (this.attackBehaviour as TwitchAttack);
        StopTaskProtocol.StopTaskDataEventPair eventPair = attackBehaviour.eventPair;
        stopTask.UserRespondedFreeform((int)attackType, eventPair);

        if (eventPair.stopEvent != null) // hack. Should be UserRespondedFreeform the return type.
            reportedStopEvent = true;

        Enemy.AttackResult result =
            attackType == this.currentVulnerability ? Enemy.AttackResult.Hit :
            AttackResult.Miss;

        // A stop event on the pair, which Die sets, overrides a match, so striking a dying enemy
        // returns HurtSelf.
        if (eventPair.stopEvent != null) // hack. Should be UserRespondedFreeform the return type.
            result = Enemy.AttackResult.HurtSelf;

        if (result == Enemy.AttackResult.Miss)
            InterruptAction();

        // With no stop event, a hit flips the weak side, and either outcome opens a fresh stimulus
        // for the next response.
        if (eventPair.stopEvent == null) {
            if (result == Enemy.AttackResult.Hit)
                SwitchVulnerabilityColour();

            BeginStimulusEvent();
        }

        return result;
    }   

    protected override void Die() {
        if (state == States.Dying) return;

        Sound.PlayRandomized(deathSounds);
        state = States.Dying;

        animationAdapter.FallDown();
        // DestroySelf runs two seconds later, leaving a window in which responses meet the stop
        // event set just below.
        Invoke("DestroySelf", 2);
        Game.Instance.score += pointValue;

        TwitchAttack attackBehaviour = (this.attackBehaviour as TwitchAttack);
        attackBehaviour.eventPair.stopEvent =
            Game.Instance.StopTask.GetStopEventFreeform(attackBehaviour.eventPair.stimulusEvent);
    }

    protected override void DestroySelf() {
        // If no response was reported after the stop event, the trial is closed as a no-response
        // with -1.
        if (!reportedStopEvent) {
            StopTaskProtocol.StopTaskDataEventPair eventPair = (attackBehaviour as TwitchAttack).eventPair;
            Game.Instance.StopTask.UserRespondedFreeform(-1, eventPair, noResponse: true);
        }

        base.DestroySelf();
    }
} // class MultiAttackEnemy
