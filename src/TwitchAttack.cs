/*
 * Timed attack tied to the stop task: after attackTimePre it hits the player, reports a response
 * of −1 for its event pair and starts the next stimulus on its MultiAttackEnemy, then returns to
 * Think after attackTimePost.
 */
using UnityEngine;

public class TwitchAttack : AttackBehaviour
{
	private StopTaskProtocol stopTask;
	/// <summary>
	/// The event pair passed to the stop-task protocol when the attack lands.
	/// </summary>
	public StopTaskProtocol.StopTaskDataEventPair eventPair = new StopTaskProtocol.StopTaskDataEventPair();

	// Use this for initialization
	protected new void Start ()
	{
		base.Start();
		stopTask = Game.Instance.StopTask;
	}
	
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
                Game.Instance.StopTask.UserRespondedFreeform(-1, eventPair, true);
				(self as MultiAttackEnemy).BeginStimulusEvent();
				self.attackState = Actor.AttackStates.Post;
			}
			
			if (self.attackState == Actor.AttackStates.Post)
			{
				if (self.attackTimer > 0)
					return;

				self.attackState = Actor.AttackStates.Null;
				self.Think();
			}
		}
	}
	
	/// <summary>
	/// Plays the hit reaction and clears attackState, but leaves state as Attacking and keeps the
	/// attack colour.
	/// </summary>
	public void InterruptAttack()
	{
		if (self.state != Enemy.States.Attacking)
			return;
		
		self.animationAdapter.ReceiveHit();
		self.attackState = Actor.AttackStates.Null;
	}
}
