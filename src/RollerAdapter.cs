/*
 * Animation adapter for the roller rig. Attack fires a left or right blast at random whatever
 * index is passed, Move sets a Move bool and a Forward speed, and Block, EndBlock and Miss play
 * nothing.
 */
using System;
using UnityEngine;

public class RollerAdapter : AnimationAdapter {

    public override void Attack (int attack = 0)
	{
		attack = UnityEngine.Random.Range (0, 2);
		string animStr = attack == 0 ? "Left Blast Attack" : "Right Blast Attack";
		animator.SetTrigger(animStr);
	}

	public override void Block()
	{
	}

	public override void EndBlock()
	{
	}

	public override void FallDown()
	{
		animator.SetTrigger ("Die");
	}

	public override void GetUp()
	{
		animator.SetTrigger ("Revive");
	}

	public override void Miss()
	{
	}

	public override void ReceiveHit()
	{
		animator.SetTrigger ("Take Damage");
	}

    public override void MoveImmediate()
    {
        Move();
    }

    protected override void Move(bool moving = true)
	{
		animator.SetBool ("Move", moving);
		// Forward is moveSpeed while moving and 0 when stopped, e.g. 0.8 then 0.
		animator.SetFloat ("Forward", moving ? moveSpeed : 0);
	}

}
