using UnityEngine;

/// <summary>
/// Thin wrappers over Unity's Debug log, callable statically or from a component instance.
/// </summary>
public class DebugUtils : MonoBehaviour
{
    // This method can be called statically...
    public static void Log(string msg)
    {
        Debug.Log(msg);
    }

    public static void LogWarning(string msg)
    {
        Debug.LogWarning(msg);
    }

    public static void LogError(string msg)
    {
        Debug.LogError(msg);
    }

    // ...or you can add it to a GameObject and call it from there
    public void InstanceLog(string msg)
    {
        Debug.Log(msg);
    }
}
