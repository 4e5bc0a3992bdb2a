/*
 * Attack strategy that raises a block instead of striking. The first call, made while the state is
 * not yet Attacking, starts the block with the attack tint. Each later call counts attackTimer
 * down and lowers the block after the Pre phase. When time runs out, it restores the tint and
 * hands control back through Think.
 */
using UnityEngine;

public class BlockOnly : AttackBehaviour {
    public override void Attack()
    {
        // Play new attack animation?
        if (self.state != Enemy.States.Attacking)
        {
            self.state = Enemy.States.Attacking;
            self.attackState = Actor.AttackStates.Pre;

            // Example: attackTimePre 0.8 and attackTimePost 0.4 give 1.2; EndBlock fires after 0.8
            // s and Think after 1.2 s.
            self.attackTimer = self.attackTimePre + self.attackTimePost;

            self.material.color = self.attackColour;

            self.animationAdapter.Block();
        }
        else
        {
            self.attackTimer -= Time.deltaTime;

            if (self.attackState == Actor.AttackStates.Pre)
            {
                if (self.attackTimer <= self.attackTimePost)
                {
                    self.attackState = Actor.AttackStates.Post;
                    self.animationAdapter.EndBlock();
                }


            }
            // A separate if rather than else, so the Post check also runs in the frame the Pre
            // phase ends.
            if (self.attackState == Actor.AttackStates.Post)
            {
                if (self.attackTimer <= 0)
                {

                    self.RestoreColour();
                    self.attackState = Actor.AttackStates.Null;
                    self.Think();
                }
            }
        }
    }
}
