using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The text labels of detected objects drawn over the point cloud.
/// </summary>
public class TextsManager : MonoBehaviour
{
    public static TextsManager Instance;

    public List<GameObject> Texts = new List<GameObject>();

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Hides them all but keeps them for reuse.
    /// </summary>
    public void HideAllData()
    {
        for (int i = 0; i < Texts.Count; i++)
        {
            Texts[i].SetActive(false);
        }
    }

    /// <summary>
    /// Destroys them all.
    /// </summary>
    public void ClearAllData()
    {
        for (int i = 0; i < Texts.Count; i++)
        {
            Destroy(Texts[i]);
        }
        Texts.Clear();
    }
}
