using UnityEngine;

/// <summary>
/// State of the live data connection: the connected / disconnected indicators and whether the live
/// stream plays normally.
/// </summary>
public class ws_script : MonoBehaviour
{
    public static ws_script Instance;

    public GameObject ConnectedInfo;
    public GameObject DisconnectedInfo;

    void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// False while the live view is paused, so paused frames do not age out.
    /// </summary>
    public bool IsNormalPlaying()
    {
        return !UDPClient.Instance.ifPause;
    }
}
