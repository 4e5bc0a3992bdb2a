/* 
 * All the ways a player can control their character
 */

using UnityEngine;

/// <summary>
/// Base for mode-specific controls; each subclass reads devices in GetInput and acts on the player
/// it holds.
/// </summary>
public abstract class PlayerInput
{
    /// <summary>
    /// None closes input and All opens it in the assessment modes.
    /// </summary>
    public enum InputDirection { Null, All, None, Left, Right, Up, Down };

    protected Player self;

    // Not the best place to store this but convenient
    public InputDirection allowInput;

    // Provide an input method
    public abstract void GetInput();

    // Controlling a reference to a player
    public PlayerInput(Player self)
    {
        this.self = self;
    }
}
