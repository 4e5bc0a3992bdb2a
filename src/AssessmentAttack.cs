/*
 * Puts the owning Enemy into the Attacking state on each Attack call; it sets no timer, colour or
 * attack type.
 */
using UnityEngine;

public class AssessmentAttack : AttackBehaviour {

    public override void Attack(){
        self.state = Enemy.States.Attacking;
        if (self.attackState == Actor.AttackStates.Pre) {
        }
        if (self.attackState == Actor.AttackStates.Post) {
        }
	}
}
