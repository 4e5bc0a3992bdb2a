/*
 * Enemy whose attacks are n-back trials: during the Pre phase of an attack the player can answer
 * by striking, with a Low strike meaning Target and any other meaning NotTarget. ReportAttack
 * sends the answer to the n-back protocol, cancels the attack and turns the recorded accuracy into
 * Hit or Miss. The result callback also counts repeated wrong answers per kind to show a hint.
 */
using UnityEngine;

public class MemoryEnemy : Enemy
{
	NBackDataEvent outcomePacket;
	NBackProtocol.UserResponse userResponse;

	protected new void Start ()
	{
		thinkBehaviour = gameObject.AddComponent<SimpleThink>();
		moveBehaviour = gameObject.AddComponent<QueuedApproach>();
		// Prefers a MemoryAttack already on the object, since it needs a stimulus image set in the
		// editor; one is added only as a fallback.
		attackBehaviour = gameObject.GetComponent<MemoryAttack>();
		if (attackBehaviour == null)
		{
			Debug.LogError( gameObject + "MemoryEnemy does not have pre-existing attackBehaviour... please set one!");
			attackBehaviour = gameObject.AddComponent<MemoryAttack>();
		}
		// The wind-up lasts as long as a stimulus is shown.
		attackTimePre = Game.Instance.NBack.config.stimulusDuration;

		base.Start();
	}

	private void PushAwayFromOtherMemoryEnemy()
	{
	}

	public bool CheckAttackableBy( Actor actor)
	{
		// if not attacking, does not count as an atack
		bool ret = false;
		
		// Only the Pre phase of an attack can be answered.
		if (state != Enemy.States.Attacking)
		{
			ret = false;
		} 
		else if (attackState != Actor.AttackStates.Pre)
		{
			// if attack cannot be parried, completely ignore attack attempt!
			ret = false;
		} 
		else if (attackState == Actor.AttackStates.Pre)
		{
			ret = true;
		}
		
		return ret;
	}

	public AttackResult ReportAttack( AttackType attackType)
	{
		userResponse = attackType == Actor.AttackType.Low ? NBackProtocol.UserResponse.Target : NBackProtocol.UserResponse.NotTarget;
		Game.Instance.NBack.UserRespondedFreeform( userResponse, (attackBehaviour as MemoryAttack).stimulusEvent, OnFreeformResponseResult);
		InterruptAttack();

		// Reads outcomePacket, which OnFreeformResponseResult sets.
		return outcomePacket.responseAccuracy == NBackProtocol.ResponseAccuracy.Correct ? AttackResult.Hit : AttackResult.Miss;
	}

	private void OnFreeformResponseResult( NBackDataEvent data)
	{
		outcomePacket = data;

		UIManager ui = Game.Instance.uiManager;
		if (outcomePacket.responseAccuracy == NBackProtocol.ResponseAccuracy.Incorrect)
		{
			// A wrong Target answer raises upMisses and a wrong NotTarget answer raises
			// downMisses; the hint flashes once a count reaches 2.
			if (userResponse == NBackProtocol.UserResponse.Target)
			{
				ui.upMisses++;
				if (ui.upMisses > 1)
				{
					ui.FlashHint( ui.attackBothSameDifferent);
				}
			}
			else if (userResponse == NBackProtocol.UserResponse.NotTarget)
			{
				ui.downMisses++;
				if (ui.downMisses > 1)
				{
					ui.FlashHint( ui.attackBothSameDifferent);
				}
			}
		}
		else
		{
			// A correct answer hides the hint and resets the counter for the other kind, not its
			// own.
			ui.HideHint();
			if (userResponse == NBackProtocol.UserResponse.Target)
				ui.downMisses = 0;
			else if (userResponse == NBackProtocol.UserResponse.NotTarget)
				ui.upMisses = 0;
		}
	}

	/// <summary>
	/// Unlike InterruptAttack, this also sets Interrupted, which Do handles by thinking.
	/// </summary>
	public void InterruptAction()
	{
		(attackBehaviour as MemoryAttack).InterruptAttack();
		state = States.Interrupted;
	}

	public void InterruptAttack()
	{
		animationAdapter.CancelDelayedAttack();
		(attackBehaviour as MemoryAttack).InterruptAttack();
	}
}
