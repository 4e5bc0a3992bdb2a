/*
 * Walks the enemy straight at the player at movementSpeed each frame until it is within
 * targetDistance, then raises onArrived and hands back to Think.
 */
using UnityEngine;

public class SimpleApproach : MoveBehaviour
{	
	// Move towards the target, random distance away
	public override void Move()
	{
		self.state = Enemy.States.Moving;
		
		if (self.isInTargetDistance)
		{
			Debug.Log( "SimpleApproach isInTargetDistance\n");
			self.OnArrived();
			self.Think();
			return;
		}
			
		Vector3 toTarget = ( self.target.transform.position - self.transform.position).normalized;
		
		self.RotateTowards( toTarget);
		
		// move towards target
		self.transform.Translate( toTarget * self.movementSpeed * Time.deltaTime, Space.World);
		
		// The animation adapter is optional here.
		if (self.animationAdapter != null)
			self.animationAdapter.isMoving = true;
	}
}
