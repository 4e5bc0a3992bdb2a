/*
 * Turns keyboard buttons and the first screen touch into a side-and-height attack for the player
 * each frame. While the player is busy, one pressed input is held and performed on the first free
 * frame. allowInput then filters which attacks get through.
 */
using UnityEngine;

public class BrawlInput : PlayerInput
{
	private InputValue queuedInput;

	public BrawlInput( Player self) : base( self)
	{
	}

	public override void GetInput()
	{
		if (allowInput == InputDirection.None)
			return;

		// perform a queued input once the player is free again
		if (queuedInput != null)
		{
			if (self.isBusy)
				return;

			Do( queuedInput);
			queuedInput = null;
			return;
		}

		InputValue input = null;

		// Later checks overwrite earlier ones, so when several buttons go down in one frame the
		// last match wins, and a new touch overrides them all.
		if (Input.GetButtonDown( "LeftHi"))
			input = new InputValue( Player.AttackDirection.Left, Actor.AttackType.High);
		if (Input.GetButtonDown( "LeftLo"))
			input = new InputValue( Player.AttackDirection.Left, Actor.AttackType.Low);
		if (Input.GetButtonDown( "RightHi"))
			input = new InputValue( Player.AttackDirection.Right, Actor.AttackType.High);
		if (Input.GetButtonDown( "RightLo"))
			input = new InputValue( Player.AttackDirection.Right, Actor.AttackType.Low);

		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch( 0);
			if (touch.phase == TouchPhase.Began)
			{
				// A touch below half the screen height is Low and one left of half the width is
				// Left; e.g. on 1920x1080 a touch at (300, 800) gives Left High.
				Actor.AttackType attackType = touch.position.y < Screen.height / 2 ? Actor.AttackType.Low : Actor.AttackType.High;
				if (touch.position.x < Screen.width / 2)
					input = new InputValue( Player.AttackDirection.Left, attackType);
				else
					input = new InputValue( Player.AttackDirection.Right, attackType);
			}
		}

		if (self.isBusy)
		{
			// This is only reached when nothing is queued, so the first press during a busy spell
			// is kept and later ones are dropped; nothing is queued in the Missing state.
			if (input != null && self.state != Player.States.Missing)
				queuedInput = input;
		}
		else
		{
			Do( input);
		}
	}

	private void Do( InputValue input)
	{
		if (input == null)
			return;

		// Up and Down filter by height rather than side; any other value lets every attack
		// through.
		switch (allowInput)
		{
		case InputDirection.None:
			return;
		case InputDirection.Left:
			if (input.attackDirection != Player.AttackDirection.Left)
				return;
			break;
		case InputDirection.Right:
			if (input.attackDirection != Player.AttackDirection.Right)
				return;
			break;
		case InputDirection.Up:
			if (input.attackType != Actor.AttackType.High)
				return;
			break;
		case InputDirection.Down:
			if (input.attackType != Actor.AttackType.Low)
				return;
			break;
		default:
			break;
		}

		self.Attack( input.attackDirection, input.attackType);
	}

	public class InputValue
	{
		public Player.AttackDirection attackDirection;
		public Actor.AttackType attackType;

		public InputValue( Player.AttackDirection dir, Actor.AttackType attack)
		{
			attackDirection = dir;
			attackType = attack;
		}
	}
}
