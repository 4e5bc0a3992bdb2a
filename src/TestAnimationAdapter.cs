/*
 * Fires AnimationAdapter actions from inspector checkboxes during play. One-shot flags (beam,
 * fallDown, getUp, the two attacks, receiveHit, miss, reconfigure) are cleared as soon as Update
 * handles them, so each tick fires once. block is compared with isBlocking, so Block and EndBlock
 * run only when the box changes, while move is copied to isMoving every frame.
 */
using UnityEngine;

public class TestAnimationAdapter : MonoBehaviour
{
	public AnimationAdapter animationAdapter;
	public bool attackHi;
	public bool attackLo;
	public bool receiveHit;
	public bool miss;
	public bool fallDown;
	public bool getUp;
	public bool block;
	bool isBlocking;
	public bool move;
	public bool beam;
	public Beam beamToTest;
	public GameObject beamStartAnchor;
	public GameObject beamEndAnchor;
	public RPGCharacterAdapter.Presets preset;
	public bool reconfigure;
	
	public float param = 1.5f;

	void Start()
	{
		if (animationAdapter == null)
		{
			animationAdapter = GetComponentInChildren<AnimationAdapter>();
		}
	}

	void TestBeam()
	{
		// Toggles the beam: an active beam is destroyed, otherwise it is activated between the two
		// anchors.
		if (beamToTest.isActive)
		{
			beamToTest.Destroy();
		}
		else
		{
			beamToTest.Activate(beamStartAnchor, beamEndAnchor);
		}
	}

	void Update()
	{
		if (beam)
		{
			beam = false;
			TestBeam();
		}


		if (fallDown)
		{
			fallDown = false;
			animationAdapter.FallDown();
		}

		if (getUp)
		{
			getUp = false;
			animationAdapter.GetUp();
		}

		if (attackHi)
		{
			attackHi = false;
			// attackHi passes 1 and attackLo passes 0.
			animationAdapter.Attack(1);
		}

		if (attackLo)
		{
			attackLo = false;
			animationAdapter.Attack(0);
		}

		if (receiveHit)
		{
			receiveHit = false;
			animationAdapter.ReceiveHit();
		}

		if (miss)
		{
			miss = false;
			animationAdapter.Miss();
		}

		if (block != isBlocking)
		{
			isBlocking = block;
			
			if (isBlocking)
			{
				animationAdapter.Block();	
			}
			else
			{
				animationAdapter.EndBlock();
			}
		}

		if (move)
		{
			animationAdapter.isMoving = true;
		}
		else
		{
			animationAdapter.isMoving = false;
		}

		if (reconfigure)
		{
			reconfigure = false;
			animationAdapter.Configure(preset.ToString());
		}
	}
}
