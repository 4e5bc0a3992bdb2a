/*
 * Animation adapter for the Emok rig that drives its animator's triggers and bools. Attack picks
 * one of two melee animations at random. FallDown also enables an electrocute effect object.
 */
using System;
using UnityEngine;

public class EmokAdapter : AnimationAdapter
{
	public GameObject electrocute;
	public override void Attack (int attack = 0)
	{
		// The caller's index is overwritten: the integer Range excludes 2, so this is 0 or 1,
		// picking Melee Attack 01 or 02.
		attack = UnityEngine.Random.Range (0, 2);
		string animStr = attack == 0 ? "Melee Attack 01" : "Melee Attack 02";
		animator.SetTrigger(animStr);
	}

	public override void Block ()
	{
		animator.SetBool ("Defend", true);
	}

	public override void EndBlock ()
	{
		animator.SetBool ("Defend", false);
	}

	public void Spin()
	{
		animator.SetTrigger ("Spin Attack");
	}

	public override void FallDown ()
	{
		animator.SetTrigger ("Die");
		electrocute.SetActive (true);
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
		animator.SetBool ("Move Forward", moving);
	}

    public override void MoveImmediate()
    {
        animator.Play("Move Forward");
        Move();
    }
}
