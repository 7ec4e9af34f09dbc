using UnityEngine;

/// <summary>
/// Holds the car models shown in place of dynamic points when visual enhancement is on.
/// </summary>
public class InitializeCarsMesh : MonoBehaviour
{
    public static InitializeCarsMesh Instance;

    /// <summary>
    /// Root of all car models (scene-assigned); PointCloud shows or hides it.
    /// </summary>
    public GameObject carGrandParent;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }
}
