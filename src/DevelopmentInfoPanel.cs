using UnityEngine;

/// <summary>
/// The about panel's description; "UnknownSDK" is replaced by the SDK version once it is known.
/// </summary>
public class DevelopmentInfoPanel : MonoBehaviour
{
    public string descriptionText = "SDK: UnknownSDK";
}
