/*
 * Animation adapter for the tanker rig. Attacks start through the delayedAttack coroutine, with a
 * delay taken from the current protocol's stimulus duration. A block stops a pending attack and
 * shows the shield, and breaking the block also plays a fizzle effect. LandAttack shakes the
 * camera through a PerlinShake, looked up at Start if none is assigned.
 */
using UnityEngine;

public class TankerAdapter : AnimationAdapter
{

  private Material material;
  public Texture normal;
  public Texture highAttack;
  public Texture lowAttack;

  public GameObject shield;
  public ParticleSystem shieldFizzle;

  public PerlinShake cameraShake;
  
  public override void Start ()
  {
    base.Start ();
    material = GetComponentInChildren<Renderer> ().material;
    if (material == null) Debug.LogError ("Missing material on TankerAdapter.");
    if (shield == null) Debug.LogError ("Missing shield reference on TankerAdapter.");

    if (cameraShake == null)
      cameraShake = GameObject.FindWithTag ("MainCamera").GetComponent<PerlinShake> ();
    if (cameraShake == null)
      Debug.LogWarning ("Missing camera shake reference on TankerAdapter.");
  }

  public override void Attack (int attack = 0)
  {
    // 0 is the low attack; every other index is high.
    if (attack == 0)
    {
      AttackLo ();
    }
    else
    {
      AttackHi ();
    }
  }

  private void AttackHi ()
  {
    float delayTime = 0;
    
    if (Game.Instance.currentProtocol != null )
    {
      // With stimulusDuration 1.5 the trigger fires after 1.0 s; AttackLo subtracts 0.833 instead,
      // giving about 0.667 s. Without a current protocol the delay stays 0.
      delayTime = Game.Instance.currentProtocol.config.stimulusDuration - 0.5f;
    }
    delayedAttack = StartCoroutine (TriggerAnimation (delayTime, "Melee Attack 01"));
  }

  private void AttackLo ()
  {
    float delayTime = 0;
    if (Game.Instance.currentProtocol != null)
    {
      delayTime = Game.Instance.currentProtocol.config.stimulusDuration - 0.833f;
    }
    delayedAttack = StartCoroutine (TriggerAnimation (delayTime, "Ultimate Attack"));
  }

  /// <summary>
  /// Where Unity animation clips call whatever 'trigger' is specified here.
  /// Use wisely, animation clips can be used for any other actor at run-time if set manually.
  /// </summary>
  public override void LandAttack ()
  {
    // cameraShake can still be null if the tagged camera had no PerlinShake; then nothing shakes.
    if (cameraShake != null) cameraShake.StartShake ();
  }

  public override void Block ()
  {
    // Stops a pending attack so it cannot fire during the block.
    if (delayedAttack != null) StopCoroutine (delayedAttack);
    shield.SetActive (true);
    animator.SetBool ("Defend", true);
  }

  public override void EndBlock ()
  {
    shield.SetActive (false);
    animator.SetBool ("Defend", false);
  }

  public override void BreakBlock()
  {
    EndBlock ();
    shieldFizzle.Play ();
  }

  public override void FallDown ()
  {
    EndBlock();
    // EndBlock runs at once; Die fires 0.05 s later through a coroutine not stored in
    // delayedAttack, so Block and CancelDelayedAttack do not stop it.
    StartCoroutine(TriggerAnimation(0.05f, "Die"));
  }
  public override void GetUp ()
  {
    animator.SetTrigger ("Revive");
  }
  public override void Miss ()
  {
  }
  public override void ReceiveHit ()
  {
    animator.SetTrigger ("Take Damage");
  }

  protected override void Move (bool moving = true)
  {
    animator.SetBool ("Run", moving);
  }

  public override void MoveImmediate ()
  {
    animator.Play ("Run");
  }

  public override void ClearAnimations ()
  {
    RestoreTexture ();
    // Resets the triggers fired by attacks, hits and death so none stays queued in the animator.
    animator.ResetTrigger ("Melee Attack 01");
    animator.ResetTrigger ("Ultimate Attack");
    animator.ResetTrigger ("Take Damage");
    animator.ResetTrigger ("Die");
  }

  public void RestoreTexture ()
  {
  }
}
