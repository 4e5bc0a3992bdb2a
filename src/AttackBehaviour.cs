/*
 * Base for enemy attack strategies: Start caches the sibling Enemy as self, which subclasses read
 * and change in Attack; Exit is an optional empty hook.
 */
using UnityEngine;

public abstract class AttackBehaviour : MonoBehaviour, IAttackBehaviour {
    protected Enemy self;

    protected void Start () {
        self = GetComponent<Enemy>();
        if (self == null) Debug.LogError(gameObject + " is missing an Enemy script! Cannot function without adding one.");
    }

    public abstract void Attack();
    public virtual void Exit(){
    }
}
