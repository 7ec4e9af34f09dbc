using System;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// The live recording button: starts recording the LiDAR stream to a file and stops it again.
/// </summary>
public class LidarController : MonoBehaviour
{
    public static LidarController Instance;

    /// <summary>
    /// Shows the recorded seconds.
    /// </summary>
    public TextMeshProUGUI FileRecordState;
    /// <summary>
    /// Recording stops by itself after this many seconds.
    /// </summary>
    public float RecordMaxTimes = 60f;

    void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Starts a recording into StreamingAssets/Record/<time>.<record type>, or stops the running one.
    /// </summary>
    public void StartRecordingData()
    {
        UDPClient udp = UDPClient.Instance;
        if (udp.recordstate == 0)
        {
            string folder = Path.Combine(Application.streamingAssetsPath, "Record");
            Directory.CreateDirectory(folder);
            udp.fileName = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + "." + udp.recordDataType);
            udp.recordDataMaxTimes = RecordMaxTimes;
            udp.StartSDKRecord();
        }
        else
        {
            udp.EndSDKRecord();
        }
    }
}
