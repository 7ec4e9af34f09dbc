using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bounding boxes of detected objects drawn over the point cloud.
/// </summary>
public class BoundingBoxesManager : MonoBehaviour
{
    public static BoundingBoxesManager Instance;

    public List<GameObject> Boxes = new List<GameObject>();

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Hides them all but keeps them for reuse.
    /// </summary>
    public void HideAllData()
    {
        for (int i = 0; i < Boxes.Count; i++)
        {
            Boxes[i].SetActive(false);
        }
    }

    /// <summary>
    /// Destroys them all.
    /// </summary>
    public void ClearAllData()
    {
        for (int i = 0; i < Boxes.Count; i++)
        {
            Destroy(Boxes[i]);
        }
        Boxes.Clear();
    }
}
