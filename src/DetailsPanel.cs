/*
 * Puts the current frame's point count, time stamp and frame index into three text fields, each
 * Update method writing its value's default ToString.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Shows the current frame's point count, time stamp and frame index.
/// </summary>
public class DetailsPanel : MonoBehaviour
{
    public static DetailsPanel Instance;

    public TMP_Text PointCountText;
    public TMP_Text TimestampText;
    public TMP_Text FrameIndexText;

    private void Awake()
    {
        // Only the first panel to wake becomes Instance; later ones leave it as is.
        if (Instance == null) Instance = this;
    }

    public void UpdatePointCount(int count)
    {
        PointCountText.text = count.ToString();
    }

    public void UpdateTimestamp(double timestamp)
    {
        TimestampText.text = timestamp.ToString();
    }

    public void UpdateFrameIndex(ulong frameIndex)
    {
        FrameIndexText.text = frameIndex.ToString();
    }
}
