/*
 * Base for decision components; Start binds each one to the Enemy on the same object, whose state
 * Think implementations drive.
 */
using UnityEngine;

public abstract class ThinkBehaviour : MonoBehaviour, IThinkBehaviour
{
	protected Enemy self;
	
	// Use this for initialization
	protected void Start ()
	{
		self = GetComponent<Enemy>();
		if (self == null)
			Debug.LogError( gameObject + " is missing an Enemy script! Cannot function without adding one.");
	}

	public abstract void Think();
}
