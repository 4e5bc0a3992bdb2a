/*
 * Only thinks for a tutorial enemy with a queued attack: in range it attacks and clears the queue,
 * otherwise it approaches; anything else goes Idle.
 */
using UnityEngine;

public class PuppetThink : ThinkBehaviour
{
	public override void Think ()
	{
		if (self is MemoryTutorialEnemy)
		{
			MemoryTutorialEnemy m = self as MemoryTutorialEnemy;
			if (m.queuedAttack != NBackProtocol.StimulusIntent.Null)
			{
				if (self.isInAttackRange)
				{
					self.Attack();
					Debug.LogWarning( "PuppetThink triggered queuedAttack " + m.queuedAttack + " and cleared it!\n");
					m.queuedAttack = NBackProtocol.StimulusIntent.Null;
					return;
				} 
				else {
					self.Move();
					Debug.LogWarning( "PuppetThink triggered approach!\n");
					return;
				}
			}
		}
		// Idle stops per-frame dispatch until setting a new queued attack wakes the enemy.
		self.state = Enemy.States.Idle;
	}
}
