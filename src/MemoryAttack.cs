/*
 * Attack behaviour that shows an n-back stimulus while the enemy winds up, then hits the player
 * and logs no response if it is not interrupted in time. The first Attack call enters Attacking,
 * starts the timer and draws the next stimulus; later calls count the timer down through Pre and
 * Post before handing back to Think. Tutorial enemies pass their queued intent when drawing the
 * stimulus, and other enemies pass Null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MemoryAttack : AttackBehaviour
{
	private NBackProtocol nback;
	private NBackProtocolConfig.SymbolTypes symbolType;
	public NBackDataEvent stimulusEvent;
	public Image stimulusImage;
	public bool infinitePreAttack;

	// Use this for initialization
	protected new void Start ()
	{
		base.Start();
		nback = Game.Instance.NBack;
		symbolType = (nback.config as NBackProtocolConfig).symbolType;
	}

	public override void Attack ()
	{
		if (self is MemoryTutorialEnemy)
		{
			MemoryTutorialEnemy m = self as MemoryTutorialEnemy;
			Attack( m.queuedAttack);
		} else {
			Attack( NBackProtocol.StimulusIntent.Null);
		}
	}

	private void Attack( NBackProtocol.StimulusIntent attackType)
	{
		if (self.state != Enemy.States.Attacking)
		{
			self.state = Enemy.States.Attacking;
			self.attackState = Actor.AttackStates.Pre;
			self.material.color = self.attackColour;

			// With infinitePreAttack the timer and animation are skipped and Pre never ends by
			// time, so only an interrupt leaves it.
			if (!infinitePreAttack)
			{
				self.attackTimer = self.attackTimePre + self.attackTimePost;
				self.animationAdapter.Attack( 0, nback.config.stimulusDuration);
			}

			stimulusEvent = nback.GetNextStimulusFreeform( attackType);
			ShowStimulus( stimulusEvent.stimulus);
		}
		else
		{
			self.attackTimer -= Time.deltaTime;

			if (self.attackState == Actor.AttackStates.Pre)
			{
				// Pre lasts attackTimePre: e.g. pre 1.0 and post 0.5 set the timer to 1.5, the hit
				// lands once it falls to 0.5, and Post runs 0.5 more.
				if ((self.attackTimer > self.attackTimePost) || infinitePreAttack)
					return;

				Player p = self.target.GetComponent<Player>();
				if (p != null)
				{
					p.ReceiveHit(1);
				}
				// Reaching the hit means the player gave no answer, so NoResponse is logged
				// against the stimulus that was shown.
				nback.UserRespondedFreeform(NBackProtocol.UserResponse.NoResponse, stimulusEvent);
				self.attackState = Actor.AttackStates.Post;
				stimulusImage.gameObject.SetActive( false);
			}

			// Not an else, so Post is checked in the same frame that Pre ends.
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

	private void ShowStimulus( int stimulus)
	{
		// The stimulus index picks a sprite from the UI list for the configured symbol type; an
		// unknown type logs an error, but the image is still shown.
		switch (symbolType)
		{
		case NBackProtocolConfig.SymbolTypes.Colours:
			stimulusImage.sprite = Game.Instance.uiManager.colours[ stimulus];
			break;
		case NBackProtocolConfig.SymbolTypes.Icons:
			stimulusImage.sprite = Game.Instance.uiManager.icons[ stimulus];
			break;
		case NBackProtocolConfig.SymbolTypes.ColouredIcons:
			stimulusImage.sprite = Game.Instance.uiManager.colouredIcons[stimulus];
			break;
		case NBackProtocolConfig.SymbolTypes.Numbers:
			stimulusImage.sprite = Game.Instance.uiManager.numbers[stimulus];
			break;
		case NBackProtocolConfig.SymbolTypes.Spacial:
			stimulusImage.sprite = Game.Instance.uiManager.spacial[stimulus];
			break;
		default:
			Debug.LogErrorFormat( "No stimulus sprite defined for {0}!\n", symbolType);
			break;
		}
		stimulusImage.gameObject.SetActive(true);
	}

	/// <summary>
	/// Cancels without hitting or logging a response; if Think moves the state off Attacking, the
	/// state setter runs Exit.
	/// </summary>
	public void InterruptAttack()
	{
		if (self.state != Enemy.States.Attacking)
			return;

		self.RestoreColour();
		stimulusImage.gameObject.SetActive( false);
		self.attackState = Actor.AttackStates.Null;
		self.Think();
	}

	public override void Exit ()
	{
		self.animationAdapter.ClearAnimations();
	}
}
