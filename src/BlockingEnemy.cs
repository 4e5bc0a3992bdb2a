/*
 * Attaches simple think and approach behaviours and a BlockOnly attack, then runs the shared Enemy
 * start-up.
 */
using UnityEngine;

public class BlockingEnemy : Enemy {

	protected new void Start ()
	{
		thinkBehaviour = gameObject.AddComponent<SimpleThink>();
		moveBehaviour = gameObject.AddComponent<SimpleApproach>();
		attackBehaviour = gameObject.AddComponent<BlockOnly>();
		
		base.Start();
	}
}
