/*
 * Timed melee attack: the first call enters Attacking and tints the enemy, then per-frame calls
 * land one hit on the player after attackTimePre and return to Think after attackTimePost more.
 */
using UnityEngine;

public class SimpleAttack : AttackBehaviour
{
	public override void Attack ()
	{	
		if (self.state != Enemy.States.Attacking)
		{
			// enter attacking state
			self.state = Enemy.States.Attacking;

			// Pre-attack frame
			self.attackState = Actor.AttackStates.Pre;
			self.attackTimer = self.attackTimePre + self.attackTimePost;
			
			self.material.color = self.attackColour;

			self.animationAdapter.Attack( 0);
		}
		else
		{
			self.attackTimer -= Time.deltaTime;
			
			if (self.attackState == Actor.AttackStates.Pre)
			{
				if (self.attackTimer > self.attackTimePost)
					return;

				Player p = self.target.GetComponent<Player>();
				if (p != null)
				{	
					p.ReceiveHit(1);
				}
				
				self.attackState = Actor.AttackStates.Post;
			}
			
			if (self.attackState == Actor.AttackStates.Post)
			{
				if (self.attackTimer > 0)
					return;
				
				self.RestoreColour();
				self.attackState = Actor.AttackStates.Null;
				
				self.Think();
			}
		}
	}
	
	/// <summary>
	/// Cancels without a hit and restores the colour; does nothing when not attacking.
	/// </summary>
	public void InterruptAttack()
	{
		if (self.state != Enemy.States.Attacking)
			return;
		
		self.RestoreColour();
		self.attackState = Actor.AttackStates.Null;
		self.Think();
	}
}
