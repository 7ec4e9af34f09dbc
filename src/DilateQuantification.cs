using UnityEngine;

/// <summary>
/// Storing of the played data; PauseStore follows the player's pause state.
/// </summary>
public class DilateQuantification : MonoBehaviour
{
    public static DilateQuantification Instance;

    public bool PauseStore;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }
}
