using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The live LiDAR through the SDK stand-in, which replays a file made here.
/// </summary>
public class LiveTests
{
    // .NET's SetEnvironmentVariable does not reach the native getenv.
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    // Points per packet of frames 1, 2, 3 (two packets a frame); the stand-in loops with rising ids.
    static readonly int[] PerPacket = { 2, 3, 4 };

    static int Expected(int frameId) => 2 * PerPacket[(frameId - 1) % 3];

    /// <summary>
    /// A fresh scene whose stand-in LiDAR replays the file (by default three frames of sphere packets, type 5).
    /// </summary>
    static string Build(MemoryStream file = null)
    {
        string dir = Path.Combine(Path.GetTempPath(), "v-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        if (file == null)
        {
            file = new MemoryStream();
            for (int f = 1; f <= 3; f++)
            {
                for (int p = 0; p < 2; p++)
                {
                    var points = Enumerable.Range(0, PerPacket[f - 1]).Select(i => PacketFiles.SpherePoint((uint)(500 + 100 * i), (short)(40 * i), (short)(10 * p), 30));
                    file.Write(PacketFiles.Packet(5, (ulong)f, f * 1e5, 35, points.ToArray()));
                }
            }
        }
        string replay = Path.Combine(dir, "replay.inno_pc");
        File.WriteAllBytes(replay, file.ToArray());
        setenv("INNO_LIDAR_REPLAY_FILE", replay, 1);
        Scene.Build(dir);
        Host.Frame();
        return dir;
    }

    /// <summary>
    /// Port 0: the stand-in takes any free UDP port, so parallel test runs do not collide.
    /// </summary>
    static void Connect(string ip, int port)
    {
        Host.Do("type GlobalRef.LiDARIPInputField " + ip);
        Host.Do("type GlobalRef.LiDARPortInputField " + port);
        Host.Do("UDPClient.EnConnectInnoLidarOpenLive");
    }

    /// <summary>
    /// Runs frames for that long; the ids of the frames drawn meanwhile with their point counts.
    /// </summary>
    static Dictionary<int, int> Frames(double seconds)
    {
        var details = DetailsPanel.Instance;
        details.FrameIndexText.text = "";
        var seen = new Dictionary<int, int>();
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end;)
        {
            Host.Frame();
            if (int.TryParse(details.FrameIndexText.text, out int id))
            {
                seen[id] = int.Parse(details.PointCountText.text);
            }
        }
        return seen;
    }

    static string Notice => Global.Instance.NotificationMessage.text;

    // The library keeps the log callback for the whole process, past this test's scene: keep its owner alive.
    static UDPClient logOwner;

    [Fact]
    public void ConnectDrawsFramesPauseStopsThemDisconnectEndsThem()
    {
        Build();
        Connect("127.0.0.1", 0);
        var frames = Frames(1.0);
        Assert.True(frames.Count >= 3, "frames: " + frames.Count);
        Assert.All(frames, f => Assert.Equal(Expected(f.Key), f.Value));
        Assert.True(ws_script.Instance.ConnectedInfo.activeSelf);
        Assert.True(GlobalRef.Instance.LiDARIPInputField.readOnly && GlobalRef.Instance.LiDARPortInputField.readOnly);
        Assert.Equal("1.0.0-replay", SysConfig.Instance.SDK);
        // Type 5 packets (6 after conversion) are the third LiDAR model.
        Assert.Same(DirectionMarker.Instance.LiDAR_Robin_E, DirectionMarker.Instance.LiDAR_Main);
        // The default type (pcd) writes nothing; stopping still ends the recording.
        Host.Do("LidarController.StartRecordingData");
        Host.Do("LidarController.StartRecordingData");
        Assert.Equal(0, UDPClient.Instance.recordstate);

        Host.Do("UDPClient.Pause PauseLabel");
        var label = Scene.Get("PauseLabel").GetComponent<TextMeshProUGUI>();
        Assert.Equal("继续播放", label.text);
        Host.Wait(0.3);
        long drawn = DataMonitor.Instance.Frequency_DynamicData;
        Host.Wait(0.5);
        Assert.Equal(drawn, DataMonitor.Instance.Frequency_DynamicData);
        Host.Do("UDPClient.Pause PauseLabel");
        Assert.Equal("暂停播放", label.text);
        Host.Wait(0.8);
        Assert.True(DataMonitor.Instance.Frequency_DynamicData > drawn);

        Host.Do("UDPClient.DisConnectLidarOpenLive");
        drawn = DataMonitor.Instance.Frequency_DynamicData;
        Assert.True(ws_script.Instance.DisconnectedInfo.activeSelf && !ws_script.Instance.ConnectedInfo.activeSelf);
        Assert.False(GlobalRef.Instance.LiDARIPInputField.readOnly);
        Assert.Empty(PointCloud.Instance.CurrentFramePMI._mesh.vertices);
        Host.Wait(0.4);
        Assert.Equal(drawn, DataMonitor.Instance.Frequency_DynamicData);
    }

    [Theory]
    [InlineData("inno_pc")]
    [InlineData("inno_pc_xyz")]
    public void RecordingStopsAtTheTimeLimitAndPlaysBack(string type)
    {
        string dir = Build();
        Connect("127.0.0.1", 0);
        Host.Do("set UDPClient.recordDataType " + type);
        Host.Do("set LidarController.RecordMaxTimes 0.7");
        Host.Do("LidarController.StartRecordingData");
        // Ended by the time limit, not by hand (a stalled frame may delay the end a little).
        for (var end = DateTime.Now.AddSeconds(3); UDPClient.Instance.recordstate != 0 && DateTime.Now < end;)
        {
            Host.Frame();
        }
        Assert.Equal(0, UDPClient.Instance.recordstate);
        Assert.True(float.Parse(LidarController.Instance.FileRecordState.text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture) >= 0.65f);
        Host.Do("UDPClient.DisConnectLidarOpenLive");

        string file = Directory.GetFiles(Path.Combine(dir, "Record"), "*." + type).Single();
        Host.Do("LocalDataController.SelectLocalFile");
        Host.Do("choose " + file);
        Host.Do("lordalio.LocalDataPlayer.Player_Play");
        var frames = Frames(1.0);
        // The recording may have begun inside a frame.
        frames.Remove(frames.Keys.Min());
        Assert.True(frames.Count >= 3, "frames: " + frames.Count);
        Assert.All(frames, f => Assert.Equal(Expected(f.Key), f.Value));
    }

    [Fact]
    public void RecordWithoutConnectionAndUnreachableAddressGiveNotices()
    {
        Build();
        Host.Do("LidarController.StartRecordingData");
        Assert.Equal("Please connect to the network through UDP first", Notice);
        Assert.Equal(0, UDPClient.Instance.recordstate);
        // A TEST-NET address: the Ping stand-in never answers it and nothing is sent.
        Connect("192.0.2.1", 0);
        Host.Wait(0.8);
        Assert.Equal("192.0.2.1 Cannot connect!", Notice);
        Assert.True(ws_script.Instance.DisconnectedInfo.activeSelf);
    }

    [Fact]
    public void FailedModelQueryFreesThePortForTheNextConnect()
    {
        string dir = Build();
        setenv("INNO_LIDAR_REPLAY_FILE", Path.Combine(dir, "missing.inno_pc"), 1);
        var probe = new UdpClient(0);
        int port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
        probe.Dispose();
        Connect("127.0.0.1", port);
        Assert.Equal("Please Check the port", Notice);
        Assert.False(UDPClient.Instance.canRecvMsg);
        setenv("INNO_LIDAR_REPLAY_FILE", Path.Combine(dir, "replay.inno_pc"), 1);
        Host.Do("UDPClient.EnConnectInnoLidarOpenLive");
        Assert.NotEmpty(Frames(1.0));
        Host.Do("UDPClient.DisConnectLidarOpenLive");
    }

    [Fact]
    public void LogCaptureWritesTheLogAndTellsOfAnOccupiedPort()
    {
        string dir = Build();
        string cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(dir);
        // The port is taken by another receiver.
        var taken = new UdpClient(0);
        int port = ((System.Net.IPEndPoint)taken.Client.LocalEndPoint).Port;
        logOwner = UDPClient.Instance;
        Host.Do("set UDPClient.RecordLogMsg true");
        Connect("127.0.0.1", port);
        Assert.Equal("Please check the entered UDP port", Notice);
        Host.Do("UDPClient.DisConnectLidarOpenLive");
        taken.Dispose();
        Directory.SetCurrentDirectory(cwd);
        string log = File.ReadAllText(Directory.GetFiles(dir, "*log.txt").Single());
        Assert.Contains("INNO_LOG_LEVEL_ERROR:innolidarsdk:start:bind_udp_port_ failed, port is " + port, log);
    }

    [Fact]
    public void WrongPasswordGivesNoticeAndTheRightOneIsNotStored()
    {
        string dir = Build();
        // A sudo whose password is "right"; it runs the password check's echo and nothing else.
        File.WriteAllText(Path.Combine(dir, "sudo"), "#!/bin/sh\nread pw\n[ \"$pw\" = right ] || exit 1\nshift 3\n[ \"$1\" = echo ] && exec \"$@\"\nexit 0\n");
        File.SetUnixFileMode(Path.Combine(dir, "sudo"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            Host.Do("type GlobalRef.PWInputField not-the-password");
            Host.Do("UDPClient.ConfirmEnterPassword PasswordModal");
            Assert.Equal("Password Is Not Right, Please Try Again!", Notice);
            Assert.Equal("", GlobalRef.Instance.PWInputField.text);
            Host.Do("type GlobalRef.PWInputField right");
            Host.Do("UDPClient.ConfirmEnterPassword PasswordModal");
            Assert.Equal("SDK replication is in progress, please restart Metaview later", Notice);
            Assert.False(PlayerPrefs.HasKey("rootpwd"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void LiveAndLocalPlaybackOfOneFileGiveTheSameChannelsReflectancesAndTimes()
    {
        var file = new MemoryStream();
        for (int f = 1; f <= 3; f++)
        {
            // Single-return sphere packets, two a frame 10 us apart; channel 2 in the flags of every point, reflectance over 255.
            for (int p = 0; p < 2; p++)
            {
                file.Write(PacketFiles.Packet(1, (ulong)f, 1.7e15 + 10 * p, 35, Enumerable.Range(0, 3).Select(i =>
                {
                    byte[] point = PacketFiles.SpherePoint(500, 0, 0, (ushort)(260 + i));
                    point[12] = 2;
                    return point;
                }).ToArray()));
            }
        }
        var shown = new List<(int, int, string)>();
        void Shown()
        {
            var pmi = PointCloud.Instance.CurrentFramePMI;
            shown.Add((pmi.extra[0], pmi.reflectances[2], DetailsPanel.Instance.TimestampText.text));
        }
        string dir = Build(file);
        Connect("127.0.0.1", 0);
        Host.Wait(1);
        Host.Do("UDPClient.DisConnectLidarOpenLive");
        Shown();
        Scene.Build(dir);
        Host.Frame();
        Host.Do("LocalDataController.SelectLocalFile");
        Host.Do("choose " + Path.Combine(dir, "replay.inno_pc"));
        Host.Do("LocalDataPlayer.Player_PlayPause");
        Host.Wait(0.5);
        Shown();
        // The frame's time is its first packet's, in seconds.
        Assert.Equal(new[] { (2, 262, "1700000000"), (2, 262, "1700000000") }, shown);
    }
}
