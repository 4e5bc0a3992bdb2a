using UnityEngine;
using System.Collections;

/// <summary>
/// This and derivates grab a character's animator component and make it do stuff at run-time.
/// Attach this somewhere in the heirarchy to a character inspecting a GameObject that has an Animator component.
/// These scripts assume Unity native states and triggers, but can be adapted to fit CF using wrappers.
/// User scripts (like Actor) should implement logic to find a character's corresponding animation adapter.
/// 
/// more information at https://docs.unity3d.com/Manual/class-AnimatorController.html
/// </summary>
public abstract class AnimationAdapter : MonoBehaviour {
    public Animator animator;
    protected Coroutine delayedAttack;
    public float moveSpeed;
    public bool isMoving{get;set;}

    /// <summary>
    /// Attack index 0 and 1 are treated as low and high by adapters that distinguish them; others
    /// pick their own animation.
    /// </summary>
    public abstract void Attack(int attack = 0);
    public abstract void ReceiveHit();
    public abstract void FallDown();
    public abstract void GetUp();
    public abstract void Miss();
    public abstract void Block ();
    public abstract void EndBlock();
    protected abstract void Move(bool moving = true);

    public virtual void Start(){
        // Automagically locate animator component and set this var.
        // Otherwise, use manual assignment in the inspector.
        if (animator == null) animator = GetComponentInChildren<Animator>();
        if (animator == null) Debug.LogWarning("Animator was not found in " +gameObject + "'s AnimationAdapter!");
    }

    /// <summary>
    /// Waits delayTime seconds then sets the trigger; callers store the coroutine in delayedAttack
    /// so it can be cancelled before it fires.
    /// </summary>
    public IEnumerator TriggerAnimation(float delayTime, string trigger)
    {
        yield return new WaitForSeconds(delayTime);
        animator.SetTrigger(trigger);
    }

    public IEnumerator PlayAnimation(float delayTime, string animation)
    {
        yield return new WaitForSeconds(delayTime);
        animator.Play(animation);
    }

    private void UpdateMoveAnimation()
    {
        if (animator == null) return;

        if (isMoving)
            Move();
        else
            Move(false);
    }

    public void CancelDelayedAttack()
    {
        if (delayedAttack != null) StopCoroutine(delayedAttack);
    }

    public virtual void MoveImmediate(){
        isMoving = true;
    }

    /// <summary>
    /// isMoving is cleared every frame after the animator is updated, so a caller must set it each
    /// frame to keep the move animation running.
    /// </summary>
    private void LateUpdate()
    {
        UpdateMoveAnimation();
        isMoving = false;
    }
    public virtual void Configure(string setting = "")
    {
    }
    /// <summary>
    /// Fallback for adapters without timed attacks: plays attack index 0 at once and ignores the
    /// requested index and timing.
    /// </summary>
    public virtual void Attack(int attack, float preImpactTime){
        Attack();
        Debug.LogWarning(gameObject.name + "'s AnimationAdapter is calling Attack(float preImpactTime), but does not have an implementation!\n");
    }
    
    // I created empty method bodies so that the user won't have to implement anything at all if they
    // don't want to. Somewhat a toggle for what each type of animation controller can do.
    public virtual void LandAttack()
    {
    }

    public virtual void BreakBlock()
    {
    }

    public virtual void ClearAnimations()
    {
    }
}
