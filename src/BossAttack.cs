/*
 * Boss attack with a possible fake-out. The first call picks high or low, may arm a short block
 * timer and tints by attack type; later calls count both timers down by Time.deltaTime. The target
 * is hit when Pre ends unless the block timer ran out first. EndAttack leaves the Blocking attack
 * type and calls Think.
 */
using UnityEngine;

public class BossAttack : AttackBehaviour {

    // Does this attack have a secondary invisible attack
    public bool blockAttack;
    public float blockTimer;
    public float blockTime = 0.3f;

    public override void Attack()
    {
        // Play new attack animation?
        if (self.state != Enemy.States.Attacking)
        {
            self.state = Enemy.States.Attacking;
            self.attackState = Actor.AttackStates.Pre;
            // 50/50 chance top or bottom
            self.attackType = (Random.Range(0f, 1f) > 0.5f) ? Actor.AttackType.High : Actor.AttackType.Low;
            // 25% chance to fake out
            if (Random.Range(0f, 1f) < 0.25f)
            {
                blockAttack = true;
                blockTimer = blockTime;
            }
            else blockAttack = false;

            self.attackTimer = self.attackTimePre + self.attackTimePost;

            self.material.color = (self.attackType == Actor.AttackType.High) ? self.highAttackColour : self.lowAttackColour;
        }
        else
        {
            self.attackTimer -= Time.deltaTime;

            if (blockAttack)
            {
                blockTimer -= Time.deltaTime;
            }

            if (self.attackState == Actor.AttackStates.Pre)
            {
                // Checked before the hit: with attackTimePre 1 and blockTime 0.3 the attack ends
                // at 0.3 s with no hit; with attackTimePre 0.2 the hit comes first and the block
                // timer no longer matters.
                if (blockAttack && blockTimer < 0)
                {
                    Debug.Log("<color=lightblue>BLOCKED!\n</color>");
                    EndAttack();
                }
                else if (self.attackTimer <= self.attackTimePost)
                {
                    // Only a target with a Player component is hit; the attack moves on to Post
                    // either way.
                    Player player = self.target.GetComponent<Player>();
                    if (player != null) player.ReceiveHit();
                    self.attackState = Actor.AttackStates.Post;
                }
            }
            if (self.attackState == Actor.AttackStates.Post)
            {
                if (self.attackTimer <= 0)
                {
                    EndAttack();
                }
            }
        }
    }
    private void EndAttack()
    {
        self.RestoreColour();
        self.attackType = Actor.AttackType.Blocking;
        self.attackState = Actor.AttackStates.Null;
        self.Think();
    }
}
