/*
 * Tutorial enemy whose attacks are scripted by setting queuedAttack; an idle enemy is woken to
 * think when one is set.
 */
using UnityEngine;

public class MemoryTutorialEnemy : TutorialEnemy
{
	public NBackProtocol nBack;
	NBackProtocol.StimulusIntent _queuedAttack = NBackProtocol.StimulusIntent.Null;
	public NBackProtocol.StimulusIntent queuedAttack
	{
		get { return _queuedAttack; }
		set { 
			_queuedAttack = value;
			if (state == States.Idle)
				Think();
		}
	}

	// Use this for initialization
	void Start ()
	{
		base.Start();
		attackBehaviour = gameObject.GetComponent<MemoryAttack>();
		if (attackBehaviour == null)
		{
			Debug.LogError( "MemoryAttack on " + gameObject + "needs to be assigned Stimulus Image\n");
			attackBehaviour = gameObject.AddComponent<MemoryAttack>();
		} 

		// Starts freeform n-back so stimuli can be drawn outside a protocol run, then sets Moving
		// after base start-up.
		nBack = Game.Instance.NBack;
		nBack.StartFreeform();
        state = States.Moving;
	}
}
