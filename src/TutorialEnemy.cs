/*
 * Provides a puppet-driven tutorial enemy whose attack and approach can be fired from the
 * inspector by ticking one-shot flags.
 */
using UnityEngine;

public class TutorialEnemy : Enemy {
    public bool testAttack = false;
    public bool testApproach = false;
    
    /// <summary>
    /// No attack behaviour is added here; SimpleTutorialEnemy adds one after this runs.
    /// </summary>
    protected void Start() {
        thinkBehaviour = gameObject.AddComponent<PuppetThink>();
        moveBehaviour = gameObject.AddComponent<SimpleApproach>();
        base.Start();
    }

    private void Update() {
        if (testAttack) {
            Debug.Log("testAttack\n");
            testAttack = false;
            Attack();
        }

        if (testApproach) {
            Debug.Log("testApproach\n");
            testApproach = false;
            Move();
        }

        base.Update();
    }

} // class TutorialEnemy
