using UnityEngine;

public abstract class CameraBehaviour : MonoBehaviour
{
    /// <summary>
    /// It means that another CameraBehaviour is using this object to calculate its position changes.
    /// So this will prevent applying the changes twice (when multiple changes are been applied to the same object)
    /// </summary>
    public bool decorated = false;

    /// <summary>
    /// One frame of movement; a decorating behaviour calls it in place of LateUpdate.
    /// </summary>
    public abstract void UpdatePosition();
}
