using UnityEngine;

/// <summary>
/// Electronic fence editor settings read by ElectronicFenceDrawer.
/// </summary>
public class ElectronicFenceGenerator : MonoBehaviour
{
    public static ElectronicFenceGenerator Instance;

    /// <summary>
    /// When off, fences are drawn as wireframe only, without the filled base mesh.
    /// </summary>
    public bool UseMeshBasePlane = true;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }
}
