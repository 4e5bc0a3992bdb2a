/*
 * Holds a character's shared combat state: hit points, attack timing and type, colour tints for
 * its material, and sound lists that attack and adapter code read and change. Start caches the
 * first child renderer's material, takes its colour as the normal tint, and finds a child
 * AnimationAdapter if none is assigned. Start must run before ReceiveHit. ReceiveHit subtracts
 * damage, tints the material and notifies onHealthChanged listeners. It then plays a hit sound and
 * either schedules a colour restore and hit animation or calls Die.
 */
using UnityEngine;

public class Actor : MonoBehaviour {

    public int hitpoints = 1;

    /// <summary>
    /// Fires off when a unit's health changes by any amount (taken from action attributes)
    /// </summary>
    public event System.Action<int, int> onHealthChanged;

    public AttackStates attackState;
    public AttackType attackType;

    // How long the attack can be seen for (in seconds)
    public float attackTimer;
    /// <summary>
    /// Attack behaviours load attackTimer with attackTimePre + attackTimePost and switch from Pre
    /// to Post once it falls to attackTimePost; e.g. 0.6 and 0.4 give 1.0 s, switching after 0.6 s.
    /// </summary>
    public float attackTimePre;
    public float attackTimePost;
    public float attackRange = 1;

    public Material material;
    public Color normalColour;
    public Color hurtColour;
    public Color attackColour;
    public Color highAttackColour;
    public Color lowAttackColour;

    public AnimationAdapter animationAdapter;

    public AudioSource[] deliverHitSounds;
    public AudioSource[] receiveHitSounds;
    public AudioSource[] deathSounds;

    public enum AttackStates{
        Null,
        Pre,
        Post
    }
    public enum AttackType{
        Null = -1,
        Low,
        High,
        Blocking
    }
    protected void Start () {
        // Reading Renderer.material gives this renderer its own material instance, so tints affect
        // only this actor; the colour read here is what RestoreColour puts back.
        material = GetComponentInChildren<Renderer>().material;
        normalColour = material.color;
        
        // Some logic to autofind an appropriate AnimationAdapter if it has been omitted.
        if (animationAdapter == null) animationAdapter = GetComponentInChildren<AnimationAdapter>();
    }

    public void RotateTowards(Vector3 movementDirection){
        movementDirection.y = 0;    // don't rotate up or down.
        // After y is cleared, a straight-up vector such as (0, 5, 0) becomes zero and has no
        // facing, so the rotation is left unchanged.
        if (movementDirection == Vector3.zero) {
            Debug.LogWarning("Did not rotate as movement direction was zero!\n");
            return;
        }
        transform.rotation = Quaternion.LookRotation(movementDirection);
    }

    public virtual void RestoreColour(){
        material.color = normalColour;
    }
    public virtual bool GetAttackedBy(Actor actor){
        return true;
    }

    public virtual void ReceiveHit(int damage = 1, bool restoreColour = true){
        hitpoints -= damage;
        material.color = hurtColour;

        if (onHealthChanged != null) onHealthChanged(hitpoints, damage);

        PlayReceiveHitSound();
        
        // Hitpoints are not floored, so each further hit at zero or below calls Die again; with
        // the default of 1, one hit of 1 leaves 0 and kills.
        if (hitpoints > 0) {
            Invoke("RestoreColour", 0.2f);
            if (animationAdapter != null) animationAdapter.ReceiveHit();
        }
        else Die();
    }

    private void PlayReceiveHitSound()
    {
        Sound.PlayRandomized(receiveHitSounds);
    }

    protected virtual void Die()
    {
        Sound.PlayRandomized(deathSounds);
    }
}
