/*
 * Base for enemies driven by a per-frame state machine: Update pushes a thinking enemy off the
 * player, then dispatches on state to the think, move or attack component that subclasses assign
 * before calling Start. Those components set state themselves, so control passes between Moving,
 * Thinking and Attacking. Start finds the player by tag, registers the enemy in EnemyRegistry and
 * rolls a random stopping distance; Die and OnDestroy remove it again.
 */
using UnityEngine;
using System.Collections;

public abstract class Enemy : Actor
{
	public enum AttackResult
	{
		Hit,
		Miss,
		HurtSelf
	}

	public enum States
	{
		Idle,
		Thinking,
		Moving,
		Attacking,
		Dying,
		Interrupted
	}
	
	/// <summary>
	/// Raised through OnArrived, which SimpleApproach calls on reaching targetDistance.
	/// </summary>
	public event System.Action onArrived;
	public void OnArrived()
	{
		if (onArrived != null) 
			onArrived();
	}

	public Enemy.States _state = Enemy.States.Idle;
	public Enemy.States state {
		get{ return _state;}
		// Leaving Attacking calls the attack behaviour's Exit, so attack cleanup runs however the
		// attack ends; assigning the current state again skips Exit.
		set
		{
			if (_state != value)
			{
				switch (_state)
				{
				case Enemy.States.Attacking:
					attackBehaviour.Exit();
					break;
				default:
					break;
				}
			}
			_state = value;
		}
	}
	
	public ThinkBehaviour thinkBehaviour;
	public MoveBehaviour moveBehaviour;
	public AttackBehaviour attackBehaviour;
	
	public GameObject target;
	
	private Coroutine turningCoroutine;
	private Quaternion faceTargetRotation;
	private Quaternion startRotation;
	private float turningTimer;
	
	public float thinkTimer;
	public float thinkTimeMin;
	public float thinkTimeMax;
	
	public float movementSpeed;
	public float targetDistance;
	public float targetDistanceMin;
	public float targetDistanceMax;

	public int pointValue = 10;

	public Vector3 toTarget {
		get {
			if (target == null)
			{
				Debug.LogWarning( "toTarget 0,0,0 because target is null!");
				return Vector3.zero;
			}
			return target.transform.position - transform.position;
		}
	}
	
	public float distanceToTarget
	{
		get {
			if (target == null)
			{
				Debug.LogWarning( "distanceToTarget 0 because target is null!");
				return 0;
			}
			return Vector3.Distance(target.transform.position, transform.position);
		}
	}
	
	public bool isInTargetDistance
	{
		get {
			// Requires a target, unlike distanceToTarget; true only strictly below the rolled
			// targetDistance.
			float dist = Vector3.Distance(target.transform.position, transform.position);
			return dist < targetDistance;
		}
	}

	public bool isInAttackRange
	{
		get {
			return Vector3.Distance( transform.position, target.transform.position) < attackRange;
		}
	}

	public UIManager.ScreenSide MySide
	{
		get {
			// Left when this enemy has a smaller x than the target; an equal x counts as Right.
			return (transform.position-target.transform.position).x < 0 ? UIManager.ScreenSide.Left : UIManager.ScreenSide.Right;
		}
	}

	// Use this for initialization
	protected new void Start ()
	{
		base.Start();

		// The target is the first object found with the Player tag.
		target = GameObject.FindGameObjectWithTag( "Player");

		if (!EnemyRegistry.Contains(this))
			EnemyRegistry.Add(this);

		// Rolled once per enemy so enemies stop at varied distances, e.g. min 2 and max 3 could
		// give 2.4.
		targetDistance = UnityEngine.Random.Range( targetDistanceMin, targetDistanceMax);

		state = States.Moving;
	}
	
	public void FaceTarget()
	{
		Vector3 toTarget = ( target.transform.position - transform.position).normalized;

		// No turn is made when the target is already in front (positive dot product); a target
		// exactly to the side still triggers one.
		if (Vector3.Dot(toTarget, transform.forward) > 0)
			return;

		// A turn already running is stopped so two coroutines never drive the rotation at once.
		if (turningCoroutine != null)
			StopCoroutine(turningCoroutine);

		faceTargetRotation = Quaternion.LookRotation( toTarget);
		startRotation = transform.rotation;

		turningCoroutine = StartCoroutine( TurningToFaceTarget());
	}

	private IEnumerator TurningToFaceTarget()
	{
		// The turn lasts the current thinkTimer, with lerp factor 2·(thinkTimeMax −
		// remaining)/thinkTimeMax clamped by SmoothStep; e.g. thinkTimeMax 2 and thinkTimer 1.5
		// start the turn at factor 0.5 and reach 1 after 0.5 s.
		turningTimer = thinkTimer;
		while (turningTimer > 0)
		{
			transform.rotation = Quaternion.Lerp( startRotation, faceTargetRotation, Mathf.SmoothStep( 0f, 1f, (2 * (thinkTimeMax-turningTimer))/thinkTimeMax));
			yield return null;
			turningTimer -= Time.deltaTime;
		}
	}
	
	public void Think()		{	thinkBehaviour.Think();	}
	public void Move()		{	moveBehaviour.Move();	}
	public virtual void Attack()	{	attackBehaviour.Attack();	}
	
	protected override void Die()
	{
		base.Die();

		// Idle stops Do from driving behaviours during the one-second fall before the object is
		// destroyed.
		state = States.Idle;
		EnemyRegistry.Remove(this);

        Game.Instance.score += pointValue;

		animationAdapter.FallDown();
		Invoke( "DestroySelf", 1.0f);
	}

	private void PushAwayFromPlayer()
	{
		// Acts only while thinking and within 1.85 units; the distance difference is then
		// negative, so the step points away from the target, e.g. at 1.5 units it is
		// −0.35·10·deltaTime along toTarget.
		float desiredMinDistance = 1.85f;

		if (state != Enemy.States.Thinking)
			return;
		
		if (distanceToTarget > desiredMinDistance)
			return;
		
		RotateTowards( toTarget);
		
		// move away from target
		Vector3 dir = toTarget * (distanceToTarget - desiredMinDistance) * Time.deltaTime * 10;
		
		// don't move particularly diagonal
		float x = dir.x;
		float z = dir.z;
		// When the move is more along z than x, both axes take their average magnitude with their
		// own signs, e.g. x 0.1 and z 0.3 become 0.2 and 0.2, a 45-degree step.
		if (Mathf.Abs(z) > Mathf.Abs(x))
		{
			float avg = (Mathf.Abs(x) + Mathf.Abs(z))/2;
			x = dir.x > 0 ? avg : -avg;
			z = dir.z > 0 ? avg : -avg;
		}
		dir = new Vector3( x, dir.y, z);
		
		transform.Translate( dir, Space.World);

		// Keeps depth within −0.5..0.5, writing back the x and y read just after the move.
		float maxZ = 0.5f;
		Vector3 pos = transform.position;
		if (pos.z > maxZ)
		{
			transform.position = new Vector3(pos.x, pos.y, maxZ);
		}
		if (pos.z < -maxZ)
		{
			transform.position = new Vector3(pos.x, pos.y, -maxZ);
		}
	}

	/// <summary>
	/// The same push-back as PushAwayFromPlayer with the threshold passed in (default 1), still
	/// measured to target.
	/// </summary>
	private void PushAwayFrom( Actor actor, float distance = 1f)
	{
		if (state != Enemy.States.Thinking)
			return;
		
		if (distanceToTarget > distance)
			return;
		
		RotateTowards( toTarget);
		
		// move away from target
		Vector3 dir = toTarget * (distanceToTarget - distance) * Time.deltaTime * 10;
		
		// don't move particulaly diagonal
		float x = dir.x;
		float z = dir.z;
		if (Mathf.Abs(z) > Mathf.Abs(x))
		{
			float avg = (Mathf.Abs(x) + Mathf.Abs(z))/2;
			x = dir.x > 0 ? avg : -avg;
			z = dir.z > 0 ? avg : -avg;
		}
		dir = new Vector3( x, dir.y, z);
		
		transform.Translate( dir, Space.World);
		
		float maxZ = 0.5f;
		Vector3 pos = transform.position;
		if (pos.z > maxZ)
		{
			transform.position = new Vector3(pos.x, pos.y, maxZ);
		}
		if (pos.z < -maxZ)
		{
			transform.position = new Vector3(pos.x, pos.y, -maxZ);
		}
	}
	
	/// <summary>
	/// Interrupted is handled like Thinking; Idle and Dying do nothing.
	/// </summary>
	private void Do()
	{
		switch (state)
		{
		case Enemy.States.Thinking:
			Think();
			break;
		case Enemy.States.Moving:
			Move();
			break;
		case Enemy.States.Attacking:
			Attack();
			break;
		case Enemy.States.Interrupted:
			Think();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Runs every frame; the push-back happens before the state dispatch.
	/// </summary>
	public void Update()
	{
		PushAwayFromPlayer();

		Do();
	}

	protected virtual void DestroySelf()
	{
		Destroy (gameObject);
	}

	/// <summary>
	/// Covers destruction without Die, so destroyed enemies also leave the registry.
	/// </summary>
	private void OnDestroy()
	{
		EnemyRegistry.Remove(this);
	}
}
