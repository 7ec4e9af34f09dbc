using System.IO;
using UnityEngine;

/// <summary>
/// Packet capture support: checks that tcpdump is installed.
/// </summary>
public class RecordPcap : MonoBehaviour
{
    public static RecordPcap Instance;

    void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// True when tcpdump is installed on this machine.
    /// </summary>
    public bool CheckPcapEnv()
    {
        return File.Exists("/usr/sbin/tcpdump") || File.Exists("/usr/bin/tcpdump");
    }
}
