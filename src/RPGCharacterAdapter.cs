/*
 * Animation adapter for a character rig with named presets that set attack speeds, move speed and
 * which attack animations play. Start applies the inspector preset. Attack sends index 0 to
 * AttackLo and 1 to AttackHi. These set AttackAnimSpeed to preAttackSpeed and fire a
 * preset-specific animation, either at once or through the delayedAttack coroutine. Hit and Shoot
 * switch to postAttackSpeed, and Shoot also fires the beam and anchor chosen by the last mage
 * attack. Block stops a pending delayed attack and shows the shield.
 */
using System.Collections;
using UnityEngine;

public class RPGCharacterAdapter : AnimationAdapter
{
    /// <summary>
    /// Names must match the Configure cases exactly, since the enum is passed on as its name
    /// string.
    /// </summary>
    public enum Presets
    {
        Null,
        BrawlPlayer,
        MagePlayer,
        AssessmentPlayer,
        AssessmentEnemy,
        SimpleEnemy,
        BlockingEnemy
    }

    public Presets preset;
    public float preAttackSpeed = 3;
    public float postAttackSpeed = 1;

    public GameObject shield;

    public Beam blueBeam;
    public Beam redBeam;
    private Beam beam;
    public bool preventBeam;

    public GameObject beamAnchorL;
    public GameObject beamAnchorR;
    private GameObject anchor;
    public GameObject beamTarget;

    public GameObject electrocute;
    private Coroutine electrocuteRoutine;
    public float electrocuteTime = 0.3f;


    public override void Start()
    {
        base.Start();
        // Null skips configuration and keeps the inspector values.
        if (preset != Presets.Null)
            Configure(preset);
    }

    public void Configure(Presets preset)
    {
        // Appending string.Empty turns the enum into its name, so Presets.SimpleEnemy becomes
        // "SimpleEnemy"; Presets.Null becomes "Null" and reaches the default case with a warning.
        Configure(preset + string.Empty);
    }

    public override void Configure(string setting = "")
    {
        switch (setting)
        {
            case "BrawlPlayer":
                preset = Presets.BrawlPlayer;
                preAttackSpeed = 3;
                postAttackSpeed = 1;
                break;
            case "AssessmentPlayer":
                preset = Presets.AssessmentPlayer;
                preAttackSpeed = 3;
                postAttackSpeed = 1;
                break;
            case "MagePlayer":
                preset = Presets.MagePlayer;
                preAttackSpeed = 3;
                postAttackSpeed = 1;
                // Makes the player's hurt colour equal its normal colour, so switching the player
                // to its hurt colour shows no change.
                Game.Instance.player.hurtColour = Game.Instance.player.normalColour;
                break;
            case "AssessmentEnemy":
                preset = Presets.AssessmentEnemy;
                preAttackSpeed = 0.2f;
                postAttackSpeed = 0.2f;
                // The preset move speeds (0.7 to 0.9) stay inside the -1 to 1 range that Move
                // feeds to Velocity Z.
                moveSpeed = 0.9f;
                break;
            case "SimpleEnemy":
                preset = Presets.SimpleEnemy;
                preAttackSpeed = 1;
                postAttackSpeed = 1;
                moveSpeed = 0.7f;
                break;
            case "BlockingEnemy":
                preset = Presets.BlockingEnemy;
                preAttackSpeed = 1;
                postAttackSpeed = 1;
                moveSpeed = 0.8f;
                if (!shield)
                    Debug.LogWarning("Shield object missing reference on " + name + "!\n");
                break;
            // Unrecognised settings reset both attack speeds to 1 and leave moveSpeed unchanged.
            default:
                preset = Presets.Null;
                preAttackSpeed = 1;
                postAttackSpeed = 1;
                Debug.LogWarning("Preset \"" + setting + "\" is not recognized!\n");
                break;
        }
    }

    public override void ReceiveHit()
    {
        animator.SetTrigger("GetHit2Trigger");
    }

    public void Electrocute()
    {
        if (electrocute == null) return;
        // A running routine is stopped first so repeated calls restart the full timer instead of
        // letting an older routine switch the effect off early.
        if (electrocuteRoutine != null)
            StopCoroutine(electrocuteRoutine);
        electrocuteRoutine = StartCoroutine(ElectrocuteRoutine(electrocuteTime));
    }

    public IEnumerator ElectrocuteRoutine(float delayTime)
    {
        if (electrocute == null) yield break;
        electrocute.SetActive(true);
        yield return new WaitForSeconds(delayTime);
        electrocute.SetActive(false);
    }

    public override void FallDown()
    {
        animator.SetTrigger("Death1Trigger");
    }

    public override void GetUp()
    {
        animator.SetTrigger("Revive1Trigger");
    }

    public override void Miss()
    {
        animator.SetTrigger("GetHit5Trigger");
    }

    public override void Attack(int attack = 0)
    {
        // Indices other than 0 and 1 warn and fall back to the high attack.
        switch (attack)
        {
            case 0:
                AttackLo();
                break;
            case 1:
                AttackHi();
                break;
            default:
                Debug.LogWarning("No specified character animation for attack " + attack);
                AttackHi();
                break;
        }
    }

    private void AttackHi()
    {
        ReZeroPositionAndRotation();
        
        // Set first so presets without their own speed play at preAttackSpeed; some branches below
        // override it.
        animator.SetFloat("AttackAnimSpeed", preAttackSpeed);

        if (preset == Presets.AssessmentEnemy)
        {
            // Kept in delayedAttack so Block and CancelDelayedAttack can stop it before it fires
            // 0.5 s later.
            delayedAttack = StartCoroutine(TriggerAnimation(0.5f, "Attack5Trigger"));
        }
        else if (preset == Presets.SimpleEnemy)
        {
            animator.Play("Unarmed-Attack-R3");
        }
        else if (preset == Presets.MagePlayer)
        {
            // The integer Range excludes 7, so r is 1 to 6: casts 1 to 3 use the left anchor and 4
            // to 6 the right.
            int r = Random.Range (1, 7);
            string trigger = "CastAttack" + r + "Trigger";
            animator.SetTrigger (trigger);

            // Beam and anchor are only stored here; ShootBeam uses them later.
            beam = blueBeam;
            anchor = r < 4 ? beamAnchorL : beamAnchorR;
        }
        else
        {
            animator.SetTrigger("Attack3Trigger");
        }
    }

    private void AttackLo()
    {
        ReZeroPositionAndRotation();
        animator.SetFloat("AttackAnimSpeed", preAttackSpeed);

        if (preset == Presets.AssessmentEnemy)
        {
            // Slow down the kick anim
            animator.SetFloat("AttackAnimSpeed", 0.3f);
            // After time, failling backwards looks awkward
            delayedAttack = StartCoroutine(TriggerAnimation(0.5f, "AttackKick1Trigger"));
        }
        else if (preset == Presets.MagePlayer)
        {
            // r is 1 or 2, and 2 is remapped to 3, so only CastDualAttack1Trigger or
            // CastDualAttack3Trigger fires.
            int r = Random.Range (1, 3);
            if (r == 2) r = 3;
            string trigger = "CastDualAttack" + r + "Trigger";
            // Overrides the preAttackSpeed set above for this cast.
            animator.SetFloat("AttackAnimSpeed", 2);
            animator.SetTrigger (trigger);

            beam = redBeam;
            anchor = beamAnchorR;
        }

        // The rest
        else
        {
            animator.SetTrigger("AttackKick2Trigger");
        }
    }

    /// <summary>
    /// Cheap solution to prevent characters in Protocol Series 0 from drifting when attacking and holding right arrow for a certain amount of time.
    /// </summary>
    private void ReZeroPositionAndRotation()
    {
        // Rotation is reset only together with a nonzero position.
        if (transform.localPosition != Vector3.zero)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }


    public void Hit()
    {
        // Speed up the post animation because it's too slow to watch
        animator.SetFloat("AttackAnimSpeed", postAttackSpeed);
    }

    public void Shoot()
    {
        animator.SetFloat("AttackAnimSpeed", postAttackSpeed);
        ShootBeam();
    }

    private void ShootBeam()
    {
        if (preventBeam) return;

        if (beam == null)
        {
            Debug.LogError("beam reference is null, cannot ShootBeam()");
            return;
        }

        if (anchor == null)
        {
            Debug.LogError("anchor reference is null, cannot ShootBeam()");
            return;
        }

        // An enemy target is required even when beamTarget is set.
        if (Game.Instance.player.targetEnemy == null)
        {
            Debug.LogError("targetEnemy reference is null, cannot ShootBeam()");
            return;
        }

        if (beamTarget != null)
        {
            beam.Activate(anchor, beamTarget);
        }
        else
        {
            // The two-argument constructor leaves z at 0, so only the anchor's world height is
            // added: an enemy at y 0 and an anchor at y 1.5 give a beam end at y 1.5.
            Vector3 yOffset = new Vector3(0, anchor.transform.position.y);

            Vector3 beamEnd = Game.Instance.player.targetEnemy.transform.position + yOffset;

            beam.Activate(anchor, beamEnd);
        }
        // Invoke calls Beam.Destroy by name after 0.4 s, removing the parts this Activate created.
        beam.Invoke("Destroy", 0.4f);
    }

    public override void Block()
    {
        if (delayedAttack != null) StopCoroutine(delayedAttack);

        animator.SetBool("Blocking", true);
        shield.SetActive(true);
        animator.SetTrigger("BlockTrigger");
    }

    public override void EndBlock()
    {
        animator.SetBool("Blocking", false);
        shield.SetActive(false);
    }

    protected override void Move(bool moving = true)
    {
        // Velocity Z receives moveSpeed whether or not the character is moving; the Moving bool
        // alone marks stopping.
        animator.SetBool("Moving", moving);
        // Accepts: (-1 to 1), where positive value is forward
        animator.SetFloat("Velocity Z", moveSpeed);
    }

    public override void MoveImmediate()
    {
        // Plays the walk/run blend state directly without setting isMoving, so the base LateUpdate
        // still drives the Moving bool from isMoving.
        animator.Play("Unarmed-WalkRun-Blend");
    }
}
