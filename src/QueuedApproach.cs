/*
 * Lines enemies up: each one moves toward the nearest enemy of its own class on its side of the
 * player that is no farther from the player, or toward the player if there is none, and stops to
 * think within targetDistance of whichever it follows.
 */
using UnityEngine;

public class QueuedApproach : MoveBehaviour
{
	public System.Type myType;
	public GameObject moveTarget;

	// Use this for initialization
	private new void Start ()
	{
		base.Start();
		myType = self.GetType();
	}
	
	// Move towards the target, random distance away
	public override void Move()
	{
		self.state = Enemy.States.Moving;
		
		if (self.distanceToTarget < self.targetDistance)
		{
			self.Think();
			return;
		}

		moveTarget = self.target;
		float minDistance = self.distanceToTarget;
		UIManager.ScreenSide side = self.MySide;
		
		foreach (Enemy e in EnemyRegistry.GetEnemies())
		{
			if (e == self)
				continue;
			if (e.MySide != side)
				continue;
			// Only enemies no farther from the player and nearer than the current best qualify;
			// e.g. with the player 5 away, a same-type enemy 2 away becomes the move target.
			if (e.distanceToTarget > self.distanceToTarget)
				continue;

			float eDist = Vector3.Distance( transform.position, e.transform.position);
			if (minDistance < eDist)
				continue;
			if (e.GetType() != myType)
				continue;

			moveTarget = e.gameObject;
			minDistance = eDist;
		}

		if (minDistance < self.targetDistance)
		{
			self.Think();
			return;
		}
			
		Vector3 toTarget = (moveTarget.transform.position - self.transform.position).normalized;
		
		self.RotateTowards( toTarget);
		
		// move towards target
		self.transform.Translate( toTarget * self.movementSpeed * Time.deltaTime, Space.World);
		
		if (self.animationAdapter != null)
			self.animationAdapter.isMoving = true;
	}
}
