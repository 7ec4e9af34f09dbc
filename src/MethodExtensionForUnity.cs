using UnityEngine;

/// <summary>
/// Small GameObject helpers.
/// </summary>
public static class MethodExtensionForUnity
{
    /// <summary>
    /// Returns the component of type T on go, adding one if there is none.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }
}
