using UnityEngine;

public class Billboard : MonoBehaviour
{
    /// <summary>
    /// this will make that of no matter the position of this object
    /// they will face the same direction
    /// </summary>
    public bool uniformDirection = true;

    /// <summary>
    /// Runs after Update, so it uses the camera's final pose for this frame.
    /// </summary>
    void LateUpdate()
    {
        if (uniformDirection)
        {
            gameObject.transform.forward = Camera.main.transform.forward;
        }
        else
        {
            transform.LookAt(Camera.main.transform);
        }
    }
}
