using UnityEngine;

/// <summary>
/// An enemy where every hit cancels its attack and forces a rethink, and whose death ends the game.
/// </summary>
public class BossEnemy : Enemy
{
	protected new void Start ()
	{
		thinkBehaviour = gameObject.AddComponent<SimpleThink>();
		moveBehaviour = gameObject.AddComponent<SimpleApproach>();
		attackBehaviour = gameObject.AddComponent<BossAttack>();
		
		base.Start();
	}

	public override void ReceiveHit( int damage = 1, bool stayDown = false)
	{
		attackState = AttackStates.Null;
		Think();

		// The damage argument is ignored: each hit counts as one and passes stayDown as true.
		base.ReceiveHit(1, true);
	}
	
	protected override void Die()
	{
		Game.Instance.State = Game.States.Over;

		base.Die();
	}
}
