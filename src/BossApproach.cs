/*
 * Move strategy whose Move only logs an error and leaves the enemy where it is.
 */
using UnityEngine;

public class BossApproach : MoveBehaviour {
    public override void Move()
    {
        Debug.LogError("Not Implemented!");
    }
}
