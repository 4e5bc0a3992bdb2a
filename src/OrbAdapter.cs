/*
 * Animation adapter for the orb: blocking leaves battle mode and swaps in the faded material, and
 * ending the block restores both. Attack and Miss do nothing.
 */
using UnityEngine;

public class OrbAdapter : AnimationAdapter
{
	private Renderer rend;

	public Material regularMaterial;
	public Material fadedMaterial;

	public override void Start(){
		// base.Start runs first so the animator is found before Battle Mode is set.
		base.Start ();
		animator.SetBool("Battle Mode", true);
		rend = GetComponentInChildren<Renderer> ();
	}

	public override void Attack (int attack = 0)
	{
	}

	public override void Block ()
	{
		animator.SetBool ("Battle Mode", false);
		// Assigning Renderer.material changes only this orb's renderer.
		rend.material = fadedMaterial;
	}

	public override void EndBlock ()
	{
		animator.SetBool ("Battle Mode", true);
		rend.material = regularMaterial;
	}

	public override void FallDown ()
	{
		animator.SetTrigger ("Die");
	}

	public override void GetUp ()
	{
		animator.SetTrigger ("Revive");
	}

	public override void Miss ()
	{
	}

	protected override void Move(bool moving = true)
	{
		animator.SetBool ("Move Forward", moving);
	}

    public override void MoveImmediate()
    {
        Move();
    }

	public override void ReceiveHit ()
	{
		animator.SetTrigger ("Take Damage");
	}
}
