/*
 * Keeps the UI language in one shared instance; Global.Notifications shows the Chinese text only
 * when CurrentLanguage is Chinese, and the English text otherwise.
 */
using UnityEngine;

/// <summary>
/// The UI language.
/// </summary>
public class MultiLanguage : MonoBehaviour
{
    public static MultiLanguage Instance;

    public enum PresetLanguage
    {
        Chinese,
        English
    }

    public PresetLanguage CurrentLanguage = PresetLanguage.English;

    private void Awake()
    {
        // The first instance to wake becomes Instance; later ones leave it unchanged.
        if (Instance == null) Instance = this;
    }
}
