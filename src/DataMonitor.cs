using UnityEngine;

/// <summary>
/// Data-flow counters shown on the data monitor page. Written from the main thread and from the
/// LiDAR worker threads.
/// </summary>
public class DataMonitor : MonoBehaviour
{
    public static DataMonitor Instance;

    public bool IsDataMonitorPage;
    public long Static_FrameProcessedCount;
    public long Dynamic_FrameProcessedCount;
    public long Overall_PointsCount;
    public long Frequency_DynamicData;
    public long Overall_FrameReceived;
    public long Overall_FrameProcessed;
    public long Dynamic_FrameProcessedFlow;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }
}
