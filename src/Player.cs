/* Player.cs
 * For actors controlled by the user.
 */

using System;
using System.Linq;
using UnityEngine;
using static Actor;

/// <summary>
/// Runs the user-controlled fighter: Update creates the input handler for the game mode and polls
/// it, Attack picks a target through FindValidEnemyInDirection, and FixedUpdate advances either an
/// attack (a Pre phase lunging at the target, the hit, then a Post phase) or a miss (lunging at a
/// miss point until missTimer runs out). OnAttackFinished fires when either ends.
/// </summary>
public class Player : Actor
{
    public enum AttackDirection { Null, Left, Right }
    public enum States { Idle, Attacking, Missing, Down, Dead }

    public States state;
    /// <summary>
    /// Set for the Pre and Post phases of an attack and for a miss; cleared when they finish.
    /// </summary>
    public bool isBusy { get; private set; }

    public int hitpointsMax = 3;

    public PlayerInput input;

    /// <summary>
    /// Counts down from missTime during a miss; while above zero, new attacks are ignored.
    /// </summary>
    public float missTimer;
    public float missTime = 1f;

    public Color missColour;
    public Vector3 targetMiss;

    public Enemy targetEnemy;
    /// <summary>
    /// Reset by each FindValidEnemyInDirection call; set when the attack turns back on the player.
    /// </summary>
    bool hurtMyself = false;

    // Lunge control
    Vector3 lungeStart;
    /// <summary>
    /// Time since the current lunge began; compared with attackTimePre to place the player along
    /// the lunge.
    /// </summary>
    float lungeTimer;
    /// <summary>
    /// Once set, Lunge stops moving the player until the next attack clears it.
    /// </summary>
    bool finishedLunge;
    /// <summary>
    /// Distance kept from the target when a lunge ends, chosen by attack type.
    /// </summary>
    public float highAttackProximity = 1;
    public float lowAttackProximity = 1;

    public bool lineDebug;
    bool lineInit;
    bool drawLines;
    bool drawHit;
    LineRenderer lRange;
    LineRenderer lProximity;
    LineRenderer lTarget;
    LineRenderer lMiss;
    LineRenderer lHit;
    LineRenderer lCentre;
    public Material lineMaterial;

    // Visual offset for line z position
    Vector3 Z = new Vector3(0f, 0f, -0.5f);
    Vector3 z = new Vector3(0f, 0f, -0.1f);

    public AudioSource[] missSounds;

    public PerlinShake cameraShake;

    //
    // Events
    //

    public event Action onAttackFinished;

    /// <summary>
    /// Raised when the Post phase of an attack ends and when a miss runs out.
    /// </summary>
    public void OnAttackFinished()
    {
        if (onAttackFinished != null)
        {
            onAttackFinished();
        }
    }

    //
    // * Start()
    //

    protected new void Start()
    {
        base.Start();

        if (cameraShake == null)
        {
            Debug.LogWarning("Missing camera shake reference on TankerAdapter.");
        }
    }

    //
    // Utility functions
    //

    public override void RestoreColour()
    {
        // Keeps the miss colour while more than 0.05 s of a miss remain, or the normal colour if
        // the player hurt themselves; otherwise the base colour logic applies.
        if (missTimer > 0.05f)
        {
            material.color = missColour;

            if (hurtMyself)
            {
                material.color = normalColour;
            }
        }
        else
        {
            base.RestoreColour();
        }
    }

    public void RevivePlayer()
    {
        // Restores full hitpoints and returns to Idle, which also clears Dead.
        hitpoints = hitpointsMax;
        state = States.Idle;
    }

    //
    // Attacking
    //

    public void Attack(AttackDirection direction, AttackType type)
    {
        // Every direction other than Left, Null included, attacks to the right.
        var directionVector = direction ==
            AttackDirection.Left ? Vector3.left : Vector3.right;

        AttackInDirection(directionVector, type);
    }

    void AttackInDirection(Vector3 direction, AttackType attackType)
    {
        // No new attack while a miss is still counting down.
        if (missTimer > 0f)
        {
            return;
        }

        // This also sets hurtMyself and may make a reflecting or off-cycle enemy react.
        targetEnemy = FindValidEnemyInDirection(direction, attackType);

        // Reset lunge timer & drawing flags
        lungeStart = transform.position;
        lungeTimer = 0;
        finishedLunge = false; // Must reach that ability-specific distance
        drawLines = true;
        if (lineDebug && drawLines)
        {
            drawHit = false;
        }

        if (targetEnemy is MultiAttackEnemy)
        {
            (targetEnemy as MultiAttackEnemy).ReportAttack(attackType);
        }

        if (targetEnemy is MemoryEnemy)
        {
            var enemy = targetEnemy as MemoryEnemy;
            Enemy.AttackResult result = enemy.ReportAttack(attackType);

            // A Miss result drops the target, so the Miss branch below runs.
            if (result == Enemy.AttackResult.Miss)
            {
                targetEnemy = null;
            }

            if (result == Enemy.AttackResult.HurtSelf)
            {
                Debug.LogError("HurtSelf not implemented!");
                hurtMyself = true;
            }
        }

        // Either a MemoryEnemy answered HurtSelf or only a reflecting enemy was found; both leave
        // targetEnemy set.
        if (hurtMyself)
        {
            targetMiss = targetEnemy.transform.position;
            HurtMyself();
        }
        else if (targetEnemy == null)
        {
            // The miss point lies attackRange along the attack direction, e.g. 3 units left of the
            // player for a left attack with range 3.
            targetMiss = transform.position +
                direction.normalized * attackRange;
            Miss();
        }
        else
        {
            state = States.Attacking;
            attackState = AttackStates.Pre;
            this.attackType = attackType;
            // E.g. attackTimePre 0.3 and attackTimePost 0.2 give 0.5: Pre runs until the timer
            // drops to 0.2, the hit lands, then Post runs until it reaches 0.
            attackTimer = attackTimePre + attackTimePost;

            if (lineDebug && drawLines)
            {
                drawHit = true;
            }

            // Called once now so the first lunge step happens this frame; FixedUpdate continues it
            // through Do.
            ContinueAttack();

            if (animationAdapter != null)
            {
                switch (attackType)
                {
                    // High plays attack 1 and Low attack 0, the same codes the assessment inputs
                    // send for up and down.
                    case AttackType.High:
                        animationAdapter.Attack (1);
                        break;
                    case AttackType.Low:
                        animationAdapter.Attack (0);
                        break;
                    default:
                        Debug.LogWarning("Missing character animation for attackType " + attackType);
                        break;
                }
            }
        }
    }

    void ContinueAttack()
    {
        // Both phases can run in one call: after the hit the Post check follows at once and ends
        // the attack if the timer is already at or below zero.
        attackTimer -= Time.deltaTime;

        if (attackState == AttackStates.Pre)
        {
            // * ATTACK PRE *

            // Lock input
            isBusy = true;

            // Lunge position
            Vector3 destinationPosition = targetEnemy.transform.position;
            // Requires a non-null targetEnemy.
            Lunge (destinationPosition);

            if (attackTimer > attackTimePost)
            {
                // Keep waiting
                return;
            }

            // Time to hit the target
            DeliverHit();

            // Switched right after the single hit, which lands on the step where the timer first
            // falls to attackTimePost or below.
            attackState = AttackStates.Post;
        }

        if (attackState == AttackStates.Post)
        {
            // * ATTACK POST *

            if (attackTimer > 0f)
            {
                // Keep waiting
                return;
            }

            // Post complete
            isBusy = false;
            RestoreColour();
            attackState = AttackStates.Null;
            state = States.Idle;
            attackType = AttackType.Null;

            // Raised last, after the player is back to Idle and not busy.
            OnAttackFinished();
        }
    }

    #region for DEBUG

    /// <summary>
    /// Builds six child line renderers once, on the first debug lunge, all sharing one newly
    /// created material.
    /// </summary>
    void InitLineRendererDebug()
    {
        Debug.Log("InitLineRendererDebug\n");

        Material lineMaterial = new Material(Shader.Find("Sprites/Default"));


        GameObject lrRange = new GameObject("lrRange");
        lrRange.transform.SetParent(transform);
        lRange = lrRange.AddComponent<LineRenderer>();
        Init(lRange, lineMaterial, Color.white, 0.1f);

        GameObject lrproximity = new GameObject("lrProx");
        lrproximity.transform.SetParent(transform);
        lProximity = lrproximity.AddComponent<LineRenderer>();
        Init(lProximity, lineMaterial, Color.grey, 0.1f);

        GameObject lrTarget = new GameObject("lrTarget");
        lrTarget.transform.SetParent(transform);
        lTarget = lrTarget.AddComponent<LineRenderer>();
        Init(lTarget, lineMaterial, Color.magenta, 0.1f);

        GameObject lrMiss = new GameObject("lrMiss");
        lrMiss.transform.SetParent(transform);
        lMiss = lrMiss.AddComponent<LineRenderer>();
        Init(lMiss, lineMaterial, Color.green, 0.1f);

        GameObject lrHit = new GameObject("lrHit");
        lrHit.transform.SetParent(transform);
        lHit = lrHit.AddComponent<LineRenderer>();
        Init(lHit, lineMaterial, Color.red, 0.1f);

        GameObject lrCentre = new GameObject("lrCentre");
        lrCentre.transform.SetParent(transform);
        lCentre = lrCentre.AddComponent<LineRenderer>();
        Init(lCentre, lineMaterial, Color.black, 0.02f);

        lineInit = true;
    }

    void Init(LineRenderer lineRenderer, Material material, Color colour, float width)
    {
        // Each line fades from half brightness at its start to full colour at its end.
        Color transparentColour = new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, 1f);
        lineRenderer.SetColors(transparentColour, colour);
        lineRenderer.SetWidth(width, width);
        lineRenderer.material = material;
        lineRenderer.gameObject.layer = 8;
    }

    #endregion

    void Lunge(Vector3 destinationPosition)
    {
        // Counted even after the lunge has finished.
        lungeTimer += Time.deltaTime;

        if (finishedLunge)
        {
            return;
        }

        // Lunge Alteration
        float attackProximity = attackType == AttackType.High ? highAttackProximity : lowAttackProximity;

        // Measured from the fixed start rather than the current position, so the player moves
        // linearly from lungeStart toward the destination.
        var lungeVector = destinationPosition - lungeStart;

        // Direction
        var lungeDirection = lungeVector.normalized;
        RotateTowards(lungeDirection);

        // Draw extents
        if (lineDebug && drawLines)
        {
            if (!lineInit) InitLineRendererDebug();

            var p = lungeStart;

            lProximity.SetPosition(0, p + 2f * z);
            lProximity.SetPosition(1, p + lungeDirection * (attackRange - attackProximity) + 2f * z);

            lRange.SetPosition(0, p + 3f * z);
            lRange.SetPosition(1, p + lungeDirection * (attackRange) + 3f * z);

            if (targetEnemy == null)
            {
                lTarget.gameObject.SetActive(false);
            }
            else
            {
                lTarget.gameObject.SetActive(true);
                lTarget.SetPosition(0, p + Z);
                lTarget.SetPosition(1, targetEnemy.transform.position + Z);
            }

            if(drawHit)
            {
                lMiss.gameObject.SetActive(false);
                lHit.gameObject.SetActive(true);
                lHit.SetPosition(0, transform.position);
                lHit.SetPosition(1, destinationPosition - lungeDirection * attackProximity);
            } 
            else
            {
                lHit.gameObject.SetActive(false);
                lMiss.gameObject.SetActive(true);
                lMiss.SetPosition(0, transform.position + z);
                lMiss.SetPosition(1, destinationPosition - (lungeDirection * attackProximity) + z);
            }

            // Lines are laid out once per attack, on its first lunge step.
            drawLines = false;
        }

        // E.g. attackTimePre 0.3 and lungeTimer 0.15 give 0.5, halfway to the destination.
        float lungePercent = Mathf.Clamp(lungeTimer / attackTimePre, 0f, 1f);

        // Position
        Vector3 lungeVectorPercent = lungeVector * lungePercent;
        transform.position = lungeStart + lungeVectorPercent;

        // Proximity
        float healthyProximity = (destinationPosition - transform.position).magnitude;

        // The lunge stops once within attackProximity. If the whole lunge is longer than that, the
        // player is set exactly attackProximity short: a target 5 units away with proximity 1 ends
        // 4 units from the start. A shorter lunge stops where it is.
        if (healthyProximity < attackProximity)
        {
            if (lungeVector.magnitude > attackProximity)
            {
                transform.position = destinationPosition - lungeDirection * attackProximity;
            }

            // End the lunge
            finishedLunge = true;
            return;
        }


    }

    /// <summary>
    /// Finds the first (if any) enemy within line of sight that is 
    /// not behind another enemy.
    /// </summary>
    /// <param name="direction">Direction from which an enemy might receive a hit.</param>
    /// <returns>The first enemy in the specified direction (if any).</returns>
    Enemy FindValidEnemyInDirection(Vector3 direction, AttackType attackType)
    {
        Enemy nearestEnemy = null;
        float nearestEnemyDistance = float.MaxValue;
        hurtMyself = false;

        MultiAttackEnemy reflect = null;
        MultiAttackEnemy offCycle = null;

        foreach (Enemy enemy in EnemyRegistry.GetEnemies())
        {
            // * Within range
            var enemyDirection = enemy.transform.position - transform.position;
            // For the unit vectors Attack passes, the dot product is the distance along the attack
            // line; sideways offset is ignored.
            var dot = Vector3.Dot(direction, enemyDirection);

            // Only in a forward straight line
            if (dot < 0f)
            {
                continue;
            }

            // Attack range limit
            if (dot > attackRange)
            {
                // Enemies farther along the line than attackRange are out of reach.
                continue;
            }

            // Closest
            if (dot > nearestEnemyDistance)
            {
                // On equal distance the enemy later in the registry wins, since only a strictly
                // larger dot is skipped.
                continue;
            }

            // * Block

            if (enemy is BlockingEnemy)
            {
                // A blocking enemy cannot be hit while it attacks.
                if (enemy.state == Enemy.States.Attacking)
                {
                    continue;
                }
            }

            if (enemy is MultiAttackEnemy)
            {
                var mae = enemy as MultiAttackEnemy;

                // A defeated multi-attack enemy is kept as a fallback that reflects the attack;
                // the last one seen is used.
                if (mae.hitpoints <= 0)
                {
                    reflect = mae;
                    continue;
                }

                // An enemy whose current vulnerability differs is remembered as off-cycle and
                // skipped.
                if (attackType != mae.currentVulnerability)
                {
                    offCycle = mae;
                    continue;
                }
            }

            if (enemy is MemoryEnemy)
            {
                var me = (enemy as MemoryEnemy);

                // Only attack an enemy whose choice matches ours
                if (!me.CheckAttackableBy(this))
                {
                    continue;
                }
            }

            // Special Boss Enemy attack rules
            //  Only a counter to the boss's current attack lands
            if(enemy is BossEnemy)
            {
                // A boss is hit only mid-attack and only by the counter, Low against its High and
                // High against its Low; its Blocking attack cannot be countered.
                var type = enemy.attackType;

                if(enemy.state != Enemy.States.Attacking)
                {
                    continue;
                }

                if(type == AttackType.Blocking)
                {
                    continue;
                }

                if((type == AttackType.High) && (attackType != AttackType.Low))
                {
                    continue;
                }

                if((type == AttackType.Low) && (attackType != AttackType.High))
                {
                    continue;
                }

                Debug.Log("<color=white>Great counter!\n</color>");
            }

            // * New closest
            nearestEnemyDistance = dot;
            nearestEnemy = enemy;
        }

        // The reflect happens only when no valid enemy was found.
        if (nearestEnemy == null && reflect != null)
        {
            hurtMyself = true;
            reflect.ReflectAttack(this);
            return reflect;
        }

        // On a hit on a HighAttack or LowAttack's cycle
        UIManager uiManager = Game.Instance.uiManager;
        if (nearestEnemy != null && !(nearestEnemy is MemoryEnemy))
        {
            uiManager.HideHint();
        }

        // * On a cycle hit
        if (nearestEnemy != null && nearestEnemy is MultiAttackEnemy)
        {
            if (attackType == AttackType.High)
            {
                uiManager.upMisses = 0;
            }

            if (attackType == AttackType.Low)
            {
                uiManager.downMisses = 0;
            }
        }

        // * On an off cycle hit "miss", detect flash condition
        if (nearestEnemy == null && offCycle != null)
        {
            // With max at 0 the hint flashes on every off-cycle miss: a Low attack counts toward
            // upMisses and flashes the up hint, a High attack toward downMisses and the down hint.
            var max = 0;
            if (attackType == AttackType.Low)
            {
                uiManager.upMisses++;

                if (uiManager.upMisses > max)
                {
                    uiManager.FlashHint(uiManager.attackUpBlue);
                }
            }
            else
            if (attackType == AttackType.High)
            {
                uiManager.downMisses++;

                if (uiManager.downMisses > max)
                {
                    uiManager.FlashHint(uiManager.attackDownPurple);
                }
            }

            // The off-cycle enemy still gets the report even though the attack misses.
            offCycle.ReportAttack(attackType);
        }

        return nearestEnemy;
    }

    /// <summary>
    /// The first call, from AttackInDirection, starts the miss; later calls come from FixedUpdate
    /// while state is Missing.
    /// </summary>
    void Miss()
    {
        // * Start Miss

        if (state != States.Missing)
        {
            state = States.Missing;

            isBusy = true;

            missTimer = missTime;

            // Colour
            material.color = missColour;
            Invoke("RestoreColour", missTime);

            // Animation
            animationAdapter.Miss();

            // Sound
            Sound.PlayRandomized(missSounds);
        }

        // * Continue Miss

        // Timer
        missTimer -= Time.deltaTime;

        // touch the hit location
        Lunge(targetMiss);

        // * Miss finished

        if (missTimer <= 0)
        {
            // missTimer is now at or below zero, so the next attack is accepted.
            state = States.Idle;

            isBusy = false;

            OnAttackFinished();
        }
    }

    void HurtMyself()
    {
        // Only one lunge step is taken before returning to Idle, since Do does not continue an
        // Idle state.
        Lunge(targetMiss);

        state = States.Idle;
    }

    public void FallDown()
    {
        // Repeated calls while down don't replay the animation; GetUp is the way back from Down to
        // Idle.
        if (state == States.Down)
        {
            return;
        }

        animationAdapter.FallDown();
        state = States.Down;
    }

    public void GetUp()
    {
        if (state != States.Down)
        {
            return;
        }

        animationAdapter.GetUp();
        state = States.Idle;
    }

    public override void ReceiveHit(int damage = 1, bool restoreColour = true)
    {
        // Dead absorbs hits; hitpoints at or below zero after the base call mark the player Dead.
        if (state == States.Dead)
        {
            return;
        }

        base.ReceiveHit (damage, restoreColour);

        if (hitpoints <= 0)
        {
            state = States.Dead;
        }

        // The camera shakes for every accepted hit, including the zero-damage hits the assessment
        // inputs use as feedback.
        if (cameraShake != null) cameraShake.StartShake();
    }

    public void DeliverHit()
    {
        // Always deals 1 damage to the current target, which must be set.
        targetEnemy.ReceiveHit(1);

        Sound.PlayRandomized(deliverHitSounds);
    }

    /// <summary>
    /// Sequence: Ending at once, fall down, colour restored after 0.2 s, the adapter's get-up at
    /// 1.5 s, and Over at 2 s.
    /// </summary>
    protected override void Die()
    {
        base.Die();

        Game.Instance.State = Game.States.Ending;
        FallDown();

        Invoke("RestoreColour", 0.2f);
        animationAdapter.Invoke("GetUp", 1.5f);
        Invoke("GameOver", 2f);
    }

    void GameOver()
    {
        Game.Instance.State = Game.States.Over;
    }

    //

    void Do()
    {
        // Idle, Down and Dead need no per-step work.
        switch (state)
        {
            case States.Attacking:
                ContinueAttack();
                break;
            case States.Missing:
                Miss();
                break;
        }
    }

    void FixedUpdate()
    {
        Do();
    }

    void Update()
    {
        // Disable during setup
        if (Game.Instance == null)
        {
            return;
        }

        // Intermission, Ending and other states stop input polling entirely.
        if (Game.Instance.State != Game.States.Playing &&
            Game.Instance.State != Game.States.Tutorial)
        {
            return;
        }

        // Init InputType
        if (input == null)
        {
            // Created once, on the first playable frame; the mode decides both the handler and the
            // animation preset.
            switch (Game.Instance.Mode)
            {
                case Game.Modes.Brawl:
                    input = new BrawlInput(this);
                    animationAdapter.Configure(RPGCharacterAdapter.Presets.BrawlPlayer.ToString());
                    break;
                case Game.Modes.NBackAssessment:
                    input = new NBackAssessmentInput(this);
                    animationAdapter.Configure(RPGCharacterAdapter.Presets.MagePlayer.ToString());
                    break;
                case Game.Modes.StopTaskAssessment:
                    input = new StopTaskAssessmentInput (this);
                    animationAdapter.Configure (RPGCharacterAdapter.Presets.MagePlayer.ToString ());
                    break;
                default:
                    Debug.LogError("Game is " + Game.Instance.State + " but no input found for Mode " + Game.Instance.Mode + "!\n");
                    break;
            }

            // In Tutorial the handler starts closed; the assessment inputs reopen it at the next
            // fixation.
            if (Game.Instance.State == Game.States.Tutorial && input != null)
            {
                input.allowInput = PlayerInput.InputDirection.None;
            }
        }

        //
        // Get Input
        //

        // Runs even if Input is disabled (for animation-only events)
        if (input != null)
        {
            // Called every playable frame even when input is closed; each handler checks
            // allowInput itself.
            input.GetInput();
        }
    }
}
