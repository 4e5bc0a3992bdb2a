/*
 * Base for movement components; Start binds each one to the Enemy on the same object, which Move
 * implementations act on.
 */
using UnityEngine;

public abstract class MoveBehaviour : MonoBehaviour, IMoveBehaviour
{
	protected Enemy self;

	// Use this for initialization
	protected void Start ()
	{
		self = GetComponent<Enemy>();
		if (self == null)
			Debug.LogError( gameObject + " is missing an Enemy script! Cannot function without adding one.");
	}

	public abstract void Move();
}
