/*
 * Teleports the enemy to a random side of the player, teleportRange along x, when it enters
 * Moving, then closes in at a speed chosen to arrive in a fixed time.
 */
using UnityEngine;

[System.Serializable]
public class SmokeBombApproach : MoveBehaviour
{
	public float speed;
	public float teleportRange = 8;

	public override void Move()
	{
		if (self.state != Enemy.States.Moving)
		{
			// The integer Random.Range(0, 2) yields 0 or 1, so each side is equally likely.
			float offsetX = Random.Range( 0, 2) > 0 ? teleportRange : -teleportRange;
			Vector3 offset = new Vector3( offsetX, 0, 0);
			Vector3 newPos = self.target.transform.position + offset;

			self.transform.position = newPos;
			self.animationAdapter.MoveImmediate();

			SetSpeed();
		}

		self.state = Enemy.States.Moving;
		if (self.distanceToTarget < self.targetDistance)
		{
			self.Think();
			return;
		}
		
		Vector3 toTarget = ( self.target.transform.position - self.transform.position).normalized;
		
		self.RotateTowards( toTarget);
		self.animationAdapter.isMoving = true;
		
		// move towards target
		self.transform.Translate( toTarget * speed * Time.deltaTime, Space.World);
	}

	private void SetSpeed()
	{
		float duration = .5f;

		if (Game.Instance.Mode == Game.Modes.StopTaskAssessment || Game.Instance.Mode == Game.Modes.NBackAssessment)
		{
			duration = Game.Instance.currentProtocol.config.fixateDuration;
		}

		// Speed covers the gap to targetDistance over the duration, e.g. 8 away, target 2 and
		// duration 0.5 give 12 units per second; assessment modes use the protocol's fixate
		// duration instead.
		speed = (self.distanceToTarget - self.targetDistance) / duration;
	}
}
