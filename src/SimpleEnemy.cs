/*
 * Builds a basic enemy by attaching think, approach and attack behaviours, then hands over to the
 * base Start.
 */
using UnityEngine;

public class SimpleEnemy : Enemy {

    protected void Start() {
        // Set up component behaviours
        thinkBehaviour = gameObject.AddComponent<SimpleThink>();
        moveBehaviour = gameObject.AddComponent<SimpleApproach>();
        attackBehaviour = gameObject.AddComponent<SimpleAttack>();
        base.Start();
    }

} // class SimpleEnemy
