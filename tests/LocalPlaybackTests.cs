using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using lordalio;
using Xunit;

/// <summary>
/// Select a local pcap / .inno_pc / .inno_pc_xyz file, see its details, play it,
/// step, stop and seek with the slider, and start with a file named on the command line.
/// </summary>
public class LocalPlaybackTests
{
    const double T0 = 1.7e15;

    static string Write(string dir, string name, byte[] bytes)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// Frames first, first+1, ... apart by gapUs; frame k has k + 2 sphere points (type 5) in two packets.
    /// </summary>
    static List<byte[]> SpherePackets(int frames, ulong first, double gapUs, byte type = 5, int itemSize = 50, ushort refl = 9)
    {
        var packets = new List<byte[]>();
        for (int k = 1; k <= frames; k++)
        {
            var points = Enumerable.Range(0, k + 2).Select(i => PacketFiles.SpherePoint((uint)(500 + 100 * i), 0, 0, refl)).ToArray();
            packets.Add(PacketFiles.Packet(type, first + (ulong)k - 1, T0 + k * gapUs, itemSize, points.Take(2).ToArray()));
            packets.Add(PacketFiles.Packet(type, first + (ulong)k - 1, T0 + k * gapUs, itemSize, points.Skip(2).ToArray()));
        }
        return packets;
    }

    static void Select(string path)
    {
        Host.Do("LocalDataController.SelectLocalFile");
        Host.Do("choose " + path);
    }

    static string Progress => LocalDataController.Instance.Tip_PlayProgress.text;
    static string Points => DetailsPanel.Instance.PointCountText.text;
    static string FrameId => DetailsPanel.Instance.FrameIndexText.text;
    static string Notice => Global.Instance.NotificationMessage.text;

    [Fact]
    public void SelectedFileShowsItsDetails()
    {
        string dir = DrawingTests.Data();
        Scene.Build(dir);
        string pcap = Write(dir, "a.pcap", PacketFiles.Pcap(SpherePackets(3, 100, 1e5)));
        Select(pcap);
        var details = LocalDataController.Instance.selectedPointCloudFileDetails;
        Assert.Equal("frames: 3, size: " + new FileInfo(pcap).Length + " bytes, time: 1700000000", LocalDataController.Instance.Tip_FileDetails.text);
        Assert.Equal((3, pcap, dir), (details.PointCloudFrameCount, details.PointCloudFileFullPath, details.PointCloudFilePath.text));
        Assert.Equal(PlayingFilesType.singleFile, LocalDataController.Instance.currentPlayingFilesType);
        Assert.Equal(3, LocalDataPlayer.Instance.Slider_DataPlayer.mainSlider.maxValue);

        // A cancel and an unsupported file leave the selection as it was.
        Host.Do("LocalDataController.SelectLocalFile");
        Host.Do("choose ");
        Select(Write(dir, "notes.txt", new byte[] { 1, 2, 3 }));
        Assert.Equal("Unsupported file!", Notice);
        Assert.Same(details, LocalDataController.Instance.selectedPointCloudFileDetails);
    }

    [Fact]
    public void WithoutAFileThePlayerAsksForOne()
    {
        Scene.Build(DrawingTests.Data());
        // No file on the command line: nothing is selected.
        Assert.Equal(0, LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFrameCount);
        Host.Do("LocalDataPlayer.Player_PlayPause");
        Assert.Equal("Please select a local point cloud data file", Notice);
        Global.Instance.NotificationMessage.text = "";
        Host.Do("LocalDataPlayer.Function_StartDragSlider");
        Assert.Equal("Please select a local point cloud data file", Notice);
    }

    [Fact]
    public void PcapPlaysEveryFrameAtItsPaceAndLoops()
    {
        string dir = DrawingTests.Data();
        Scene.Build(dir);
        Select(Write(dir, "a.pcap", PacketFiles.Pcap(SpherePackets(3, 100, 2e5))));
        Host.Do("LocalDataPlayer.Player_PlayPause");
        var shown = new List<(string, string, string)>();
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < 1.5)
        {
            var now = (Progress, FrameId, Points);
            if (shown.Count == 0 || shown[^1].Item1 != now.Progress) shown.Add(now);
            Host.Frame();
        }
        Host.Do("LocalDataPlayer.Player_PlayPause");
        // Each frame with its own points, 0.2 s apart as stamped, and after the last the file again from frame 1.
        var order = new[] { ("[ 1 / 3 ]", "100", "3"), ("[ 2 / 3 ]", "101", "4"), ("[ 3 / 3 ]", "102", "5") };
        for (int i = 1; i < shown.Count; i++)
        {
            int k = Array.IndexOf(order, shown[i - 1]);
            Assert.Equal(order[(k + 1) % 3], shown[i]);
        }
        // 0.2 s a frame and 0.1 s at the end make about 9 frames in 1.5 s (a fixed 0.1 s pace would make 15).
        Assert.InRange(shown.Count, 4, 11);
        // Frame ids that start above 1 are no gap.
        Assert.True(string.IsNullOrEmpty(Notice));
    }

    [Fact]
    public void TaggedCookedAndFragmentedCapturesPlay()
    {
        string dir = DrawingTests.Data();
        Scene.Build(dir);
        // 30 points of 50 bytes: a 1570-byte type-11 message in two IP fragments, the second padded on Ethernet.
        var big = Enumerable.Range(1, 4).Select(k => PacketFiles.Packet(11, (ulong)k, T0 + k * 1e5, 50,
            Enumerable.Range(0, 30).Select(i => PacketFiles.SpherePoint(1000, (short)i, 0, 1)).ToArray()));
        // The same in datagrams 8 bytes longer than the message: cut back to whole records, size and count rewritten.
        var longer = big.Select(p => p.Concat(new byte[8]).ToArray());
        var files = new[]
        {
            (PacketFiles.Pcap(SpherePackets(3, 1, 1e5), vlan: true), "frames: 3", "4"),
            (PacketFiles.Pcap(SpherePackets(3, 1, 1e5), linkType: 113), "frames: 3", "4"),
            (PacketFiles.Pcap(big, mtu: 1580), "frames: 4", "30"),
            (PacketFiles.Pcap(SpherePackets(3, 1, 1e5, 1, 35)), "frames: 3", "4"),
            (PacketFiles.Pcap(longer, mtu: 1580), "frames: 4", "30"),
            (PacketFiles.Pcap(longer, vlan: true, mtu: 1580), "frames: 4", "30"),
            (PacketFiles.Pcap(longer, linkType: 113, mtu: 1580), "frames: 4", "30"),
            (PacketFiles.Pcap(longer, linkType: 113, vlan: true, mtu: 1580), "frames: 4", "30"),
        };
        // Datagrams that the IP header marks as TCP are none the player reads: playing them shows no frame.
        foreach (int link in new[] { 1, 113 })
        {
            Select(Write(dir, "tcp.pcap", PacketFiles.Pcap(SpherePackets(3, 1, 1e5), linkType: link, protocol: 6)));
            Host.Do("LocalDataPlayer.Player_PlayPause");
            Host.Wait(0.2);
            Host.Do("LocalDataPlayer.Player_PlayPause");
            Assert.True(string.IsNullOrEmpty(Points));
        }
        for (int f = 0; f < files.Length; f++)
        {
            Select(Write(dir, f + ".pcap", files[f].Item1));
            Assert.StartsWith(files[f].Item2 + ",", LocalDataController.Instance.Tip_FileDetails.text);
            // What shows below is this file's frame, not the last file's.
            DetailsPanel.Instance.FrameIndexText.text = DetailsPanel.Instance.PointCountText.text = "";
            Host.Do("LocalDataPlayer.Player_NextFrame");
            Host.Do("LocalDataPlayer.Player_NextFrame");
            Assert.Equal(("2", files[f].Item3), (FrameId, Points));
        }
    }

    [Fact]
    public void XyzAndSpherePacketFilesPlay()
    {
        string dir = DrawingTests.Data();
        Scene.Build(dir);
        // Three frames of two packets with two XYZ points each.
        var xyz = Enumerable.Range(1, 3).SelectMany(k => Enumerable.Repeat(PacketFiles.Packet(6, (ulong)k, T0 + k * 1e5, 30,
            PacketFiles.XyzPoint(k, 2, 3), PacketFiles.XyzPoint(4, 5, 6)), 2));
        byte[] Big(ulong id, int n) => PacketFiles.Packet(6, id, T0 + id * 1e5, 30, Enumerable.Repeat(PacketFiles.XyzPoint(1, 1, 1), n).ToArray());
        var files = new[]
        {
            Write(dir, "a.inno_pc_xyz", xyz.SelectMany(p => p).ToArray()),
            Write(dir, "one.inno_pc", SpherePackets(3, 1, 1e5, 1, 35).SelectMany(p => p).ToArray()),
            Write(dir, "five.inno_pc", SpherePackets(3, 1, 1e5).SelectMany(p => p).ToArray()),
            // Frame 1 in packets of 12250 and 23980 bytes, frame 3 in one of 280: seeking frame 2 meets its
            // first header in the last bytes of the 24000-byte window searched.
            Write(dir, "big.inno_pc_xyz", new[] { Big(1, 406), Big(1, 797) }.Concat(xyz.Skip(2).Take(2)).Append(Big(3, 7)).SelectMany(p => p).ToArray()),
        };
        foreach (string file in files)
        {
            Select(file);
            Host.Do("LocalDataPlayer.Player_NextFrame");
            Host.Do("LocalDataPlayer.Player_NextFrame");
            Assert.Equal(("[ 2 / 3 ]", "2", "4"), (Progress, FrameId, Points));
            // The first point of frame 2: (2, 2, 3) in XYZ; 5 m straight ahead (z) as a sphere point.
            var p = PointCloud.Instance.points;
            Assert.Equal(file.EndsWith("xyz") ? new[] { 2f, 2f, 3f } : new[] { 0f, 0f, 5f }, new[] { p[0], p[1], p[2] });
        }

        // A file that starts with a type-5 packet goes through the converter; its type-1 frames keep reflectances above 255.
        Select(Write(dir, "mixed.inno_pc", SpherePackets(1, 1, 1e5).Concat(SpherePackets(3, 1, 1e5, 1, 35, 300).Skip(2)).SelectMany(p => p).ToArray()));
        Host.Do("LocalDataPlayer.Player_NextFrame");
        Host.Do("LocalDataPlayer.Player_NextFrame");
        Assert.Equal(("[ 2 / 3 ]", "2", "4", 300), (Progress, FrameId, Points, PointCloud.Instance.CurrentFramePMI.reflectances[0]));

        // In ROI mode the points with roi != 0 (the middle one) make their own mesh, with their own reflectance and intensity.
        var roiPoints = Enumerable.Range(0, 3).Select(i => PacketFiles.XyzPoint(i, 0, 1)).ToArray();
        for (int i = 0; i < 3; i++) (roiPoints[i][19], roiPoints[i][22], roiPoints[i][24]) = ((byte)(i == 1 ? 4 : 0), (byte)(10 + i), (byte)(20 + i));
        Select(Write(dir, "roi.inno_pc_xyz", new[] { 1UL, 2UL }.SelectMany(k => PacketFiles.Packet(6, k, T0 + k * 1e5, 30, roiPoints)).ToArray()));
        LocalDataPlayer.Instance.falcon_roi_mode = true;
        Host.Do("LocalDataPlayer.Player_NextFrame");
        LocalDataPlayer.Instance.falcon_roi_mode = false;
        var roi = PointCloud.Instance.CurrentFramePMI;
        Assert.Equal((1, 11, 21), (roi.pointsNum, roi.reflectances[0], roi.intensities[0]));

        // The first frame of 70-byte packets, whatever its id: 1200 points of frame 5.
        string big = Write(dir, "big.inno_pc_xyz", new[] { 5UL, 5UL, 5UL, 6UL }.SelectMany(k => PacketFiles.Packet(6, k, T0, 30, Enumerable.Repeat(PacketFiles.XyzPoint(1, 2, 3), 400).ToArray())).ToArray());
        var first = LocalDataPlayer.Instance.Getcframe(big).First();
        Assert.Equal((5u, 1200u), (first.idx, first.item_number));
    }

    [Fact]
    public void SteppingStopAndSliderMoveToTheRightFrame()
    {
        string dir = DrawingTests.Data();
        Scene.Build(dir);
        // Six frames 1 s apart, over 2400 bytes, so seeking searches the file.
        IEnumerable<byte[]> Frames(IEnumerable<int> ids) => ids.SelectMany(k => Enumerable.Range(0, 2).Select(_ => PacketFiles.Packet(6, (ulong)k, T0 + k * 1e6, 30,
            Enumerable.Range(0, 5).Select(i => PacketFiles.XyzPoint(k, i, 1)).ToArray())));
        var packets = Frames(Enumerable.Range(1, 6));
        Select(Write(dir, "s.inno_pc_xyz", packets.SelectMany(p => p).ToArray()));
        var frames = new List<string>();
        void Do(string line)
        {
            Host.Do(line);
            frames.Add(Progress + FrameId);
        }
        Do("LocalDataPlayer.Player_NextFrame");
        Do("LocalDataPlayer.Player_NextFrame");
        Do("LocalDataPlayer.Player_PreviousFrame");
        Do("LocalDataPlayer.Player_PreviousFrame");
        Host.Do("slide LocalDataPlayer.Slider_DataPlayer 4");
        Do("LocalDataPlayer.Function_ClickSlider");
        Do("LocalDataPlayer.Player_Pause");
        Do("LocalDataPlayer.Player_NextFrame");
        Host.Do("LocalDataPlayer.Function_StartDragSlider");
        Host.Do("slide LocalDataPlayer.Slider_DataPlayer 2");
        Do("LocalDataPlayer.Function_InDragSlider");
        Do("LocalDataPlayer.Function_EndDragSlider");
        Host.Do("LocalDataPlayer.Player_Pause");
        Do("LocalDataPlayer.Player_StopPlay");
        Do("LocalDataPlayer.Player_NextFrame");
        Assert.Equal(new[] { "[ 1 / 6 ]1", "[ 2 / 6 ]2", "[ 1 / 6 ]1", "[ 1 / 6 ]1", "[ 4 / 6 ]4", "[ 4 / 6 ]4", "[ 5 / 6 ]5",
            "[ 2 / 6 ]5", "[ 2 / 6 ]2", "[ 1 / 6 ]2", "[ 2 / 6 ]2" }, frames);
        Assert.Equal(2, LocalDataPlayer.Instance.Slider_DataPlayer.mainSlider.value);

        // At speed 2 every second frame is drawn, labelled with its own position.
        LocalDataController.Instance.PlaySpeed = 2;
        frames.Clear();
        Do("LocalDataPlayer.Player_StopPlay");
        Do("LocalDataPlayer.Player_Play");
        Host.Wait(1.2);
        Do("LocalDataPlayer.Player_Pause");
        Assert.Equal(new[] { "[ 1 / 6 ]2", "[ 2 / 6 ]2", "[ 4 / 6 ]4" }, frames);
        LocalDataController.Instance.PlaySpeed = 1;

        // Without frame 5, in files over and under 2400 bytes: the slider on 5 finds no frame, and on 6 shows frame 6.
        foreach (int last in new[] { 7, 6 })
        {
            Select(Write(dir, "gap.inno_pc_xyz", Frames(Enumerable.Range(1, last).Where(k => k != 5)).SelectMany(p => p).ToArray()));
            foreach (string value in new[] { "5", "6" })
            {
                Host.Do("slide LocalDataPlayer.Slider_DataPlayer " + value);
                Host.Do("LocalDataPlayer.Function_ClickSlider");
                Host.Do("LocalDataPlayer.Player_Pause");
            }
            Assert.Equal(("[ 6 / " + last + " ]", "6", "10"), (Progress, FrameId, Points));
        }

        // A pcap of sphere packets, one to a frame (ids 700-705), seeks to the frame chosen; its first frame is no gap.
        Select(Write(dir, "s.pcap", PacketFiles.Pcap(Enumerable.Range(0, 6).Select(k => PacketFiles.Packet(1, 700 + (ulong)k, T0 + k * 1e6, 35, PacketFiles.SpherePoint(500, 0, 0, 9))))));
        Host.Do("slide LocalDataPlayer.Slider_DataPlayer 4");
        Host.Do("LocalDataPlayer.Function_ClickSlider");
        Host.Do("LocalDataPlayer.Player_Pause");
        Assert.Equal(("[ 4 / 6 ]", "703", ""), (Progress, FrameId, Notice ?? ""));
    }

    [Fact]
    public void FileOnTheCommandLineIsSelectedAndPlayed()
    {
        string dir = DrawingTests.Data();
        string file = Write(dir, "c.inno_pc", SpherePackets(3, 1, 1e5).SelectMany(p => p).ToArray());
        var start = new ProcessStartInfo("dotnet", new[] { typeof(Host).Assembly.Location, file })
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["METAVIEW_DATA"] = dir;
        using var program = Process.Start(start);
        program.StandardInput.Write("wait 2\nquit\n");
        program.StandardInput.Close();
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        Assert.True(output.Contains("Tip_FileDetails: frames: 3") && output.Contains("Tip_PlayProgress: [ 3 / 3 ]")
            && output.Contains("PointCountText: 5"), output);
    }
}
