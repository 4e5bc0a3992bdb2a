using UnityEngine;

public class EditorOnly : MonoBehaviour {
    public int playerHitpoints = 100;

    // Use this for initialization
    void Start () {
        // Overrides player hitpoints at scene start; Game.Instance and its player must exist by
        // then.
        Game.Instance.player.hitpoints = playerHitpoints;
    }
}
