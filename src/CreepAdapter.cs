/*
 * Animation adapter for the creep rig that maps the shared adapter calls onto its animator's
 * triggers and bools. It can delay the melee trigger to match a requested impact time. The delayed
 * trigger runs as a coroutine kept in delayedAttack, which FallDown and ClearAnimations stop.
 */
using UnityEngine;

public class CreepAdapter : AnimationAdapter
{
	/// <summary>
	/// Subtracted from the requested pre-impact time to get the trigger delay.
	/// </summary>
	private float preImpactAnimTime = 0.5f;

	public override void Attack (int attack = 0)
	{
		// The attack index is not used; there is one melee trigger.
		animator.SetTrigger ("Melee Attack");
	}

	public override void Attack (int attack, float preImpactTime)
	{
		// Example: preImpactTime 1.2 triggers after 0.7 s; anything at or below 0.5 triggers at
		// once.
		float delay = preImpactTime - preImpactAnimTime;
		if (delay <= 0) {
			Attack (attack);
		} else {
			delayedAttack = StartCoroutine (TriggerAnimation (delay, "Melee Attack"));
		}
	}

	public override void Block ()
	{
		animator.SetBool ("Defend", true);
	}

	public override void EndBlock ()
	{
		animator.SetBool ("Defend", false);
	}

	public override void FallDown ()
	{
		animator.SetTrigger ("Die");

		// Cancel the enemy attack
		if (delayedAttack != null)
			StopCoroutine (delayedAttack);
	}

	public override void GetUp ()
	{
		animator.SetTrigger ("Revive");
	}

	public override void Miss ()
	{
	}

	public override void ReceiveHit ()
	{
		animator.SetTrigger ("Take Damage");
	}

	protected override void Move(bool moving = true)
	{
		animator.SetBool ("Run", moving);
	}

    public override void MoveImmediate()
    {
        animator.Play("Run");
        Move();
    }

	public override void ClearAnimations ()
	{
		if (delayedAttack != null) StopCoroutine (delayedAttack);
		animator.ResetTrigger ("Defend");
		animator.ResetTrigger ("Die");
		animator.ResetTrigger ("Melee Attack");
		animator.ResetTrigger ("Revive");
		animator.ResetTrigger ("Take Damage");
	}
}
