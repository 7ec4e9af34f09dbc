using UnityEngine;

/// <summary>
/// Super slow motion: captures one frame and sweeps through it point by point
/// (PointCloud.UpdateMesh(int) draws the sweep into uv2).
/// </summary>
public class SuperSlowMotion : MonoBehaviour
{
    public static SuperSlowMotion Instance;

    /// <summary>
    /// While on, MeshesManager stops ageing frames out so the captured one stays visible.
    /// </summary>
    public bool IsSuperSlowMotionMode;
    /// <summary>
    /// Set to capture the next drawn frame; PointCloud clears it after StoreCurrentFrame.
    /// </summary>
    public bool NeedCapture;
    /// <summary>
    /// Length of the fading tail in phantom mode: 200 + 18 × this many points.
    /// </summary>
    public int SlowMotionUpdateLength = 10;
    public bool PhantomMode;
    public PointsMeshInstance StoredFrame;
    public int StoredPointCount;
    public int StoredFrameIndex;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// The slow-motion toggle: on, the next drawn frame is captured and frames stop ageing out; off,
    /// the captured frame's sweep is undone and frames age again.
    /// </summary>
    public void SwitchSuperSlowMotion(bool on)
    {
        IsSuperSlowMotionMode = NeedCapture = on;
        if (!on && StoredFrame != null)
        {
            PointCloud.Instance.ResetUV2(StoredFrame);
        }
    }

    /// <summary>
    /// Keeps the frame PointCloud has just drawn.
    /// </summary>
    public void StoreCurrentFrame(int ppc, int frameIndex)
    {
        StoredFrame = PointCloud.Instance.CurrentFramePMI;
        StoredPointCount = ppc;
        StoredFrameIndex = frameIndex;
        Debug.Log("SuperSlowMotion: stored frame " + frameIndex + " with " + ppc + " points");
    }
}
