/*
 * Moves its object toward a target each frame on chosen axes only, and holds the other axes at
 * their current or starting values. Another CameraBehaviour can wrap it and then call
 * UpdatePosition in its place.
 */
using UnityEngine;

public class SimpleFollow : CameraBehaviour
{
    public Transform target;

    public bool followX;
    public bool followY;
    public bool followZ;

    public bool followWithOffset;

    public bool preventOtherMovement;

    /// <summary>
    /// Captured in Awake and used both as the follow offset and as the fixed value for unfollowed
    /// axes.
    /// </summary>
    private Vector3 initialPosition;

    public float quickness = 1f;

    void Awake()
    {
        initialPosition = this.transform.position;
    }

    public override void UpdatePosition()
    {
        if (target == null)
        {
            return;
        }

        Vector3 position = target.transform.position;
        position += followWithOffset ? initialPosition : Vector3.zero;

        // Lerp clamps its factor to 0..1, so with quickness 1 at 0.02 s per frame the object
        // covers 2% of the remaining gap each frame.
        Vector3 newPosition = Vector3.Lerp(this.transform.position, position, quickness * Time.deltaTime);

        Vector3 notFollowPosition = preventOtherMovement ? initialPosition : this.transform.position;

        float newX = followX ? newPosition.x : notFollowPosition.x;
        float newY = followY ? newPosition.y : notFollowPosition.y;
        float newZ = followZ ? newPosition.z : notFollowPosition.z;

        this.transform.position = new Vector3(newX, newY, newZ);
    }

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        if (decorated)
        {
            return;
        }

        this.UpdatePosition();
    }
}
