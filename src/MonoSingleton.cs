using UnityEngine;

/// <summary>
/// Base of a component with one shared Instance; the first instance becomes it.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance;

    protected virtual void Awake()
    {
        if (Instance == null) Instance = (T)this;
    }
}
