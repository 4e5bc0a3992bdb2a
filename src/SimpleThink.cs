using UnityEngine;

/// <summary>
/// Waits a random think time facing the target, then attacks if in range and moves otherwise.
/// </summary>
public class SimpleThink : ThinkBehaviour
{
	bool turning = false;
	
	public override void Think()
	{
		// if the game is ending or over, do nothing
        if (Game.Instance.State == Game.States.Ending || Game.Instance.State == Game.States.Over)
        {
			self.state = Enemy.States.Idle;
			return;
		}
		
		// if not already thinking, begin thinking about it
		if (self.state != Enemy.States.Thinking)
		{
			self.state = Enemy.States.Thinking;
			// Random.Range with floats can return either end of the range, so min and max are both
			// possible wait times.
			self.thinkTimer = Random.Range( self.thinkTimeMin, self.thinkTimeMax);

			self.FaceTarget();
			// The first call only starts the wait; countdown begins on the next frame.
			return;
		}

		// if still thinking, decay thinkTimer
		self.thinkTimer -= Time.deltaTime;
		
		// if still thinking, go no further
		if (self.thinkTimer > 0)
			return;

		// if in attack range, attack
		if (self.isInAttackRange)
		{
			self.Attack();
			return;
		}
		
		// if not in attack range, move
		self.Move();
	}
}
