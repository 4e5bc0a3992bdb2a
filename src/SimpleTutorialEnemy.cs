/*
 * Adds an attack behaviour after the tutorial setup and sets the enemy moving.
 */
using UnityEngine;

public class SimpleTutorialEnemy : TutorialEnemy {

    private void Start() {
        base.Start();

        attackBehaviour = gameObject.AddComponent<SimpleAttack>();
        state = States.Moving;

        Debug.Log("SimpleTutorialEnemy yay!\n");
    }

} // class SimpleTutorialEnemy
