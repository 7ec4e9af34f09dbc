using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static BagTests;

/// <summary>
/// PCD and CSV playback, multi-file PCD selections and the export of the shown frame.
/// </summary>
public class PcdCsvTests
{
    /// <summary>
    /// Frames 10, 11, 12 of 2, 3, 4 points; point j of frame f is (f + j / 2, j, -j), intensity 10 j,
    /// reflectance 100 + j, at time f / 10 s.
    /// </summary>
    static IEnumerable<(float x, float y, float z, int intensity, int refl, int frame, double time)> Points()
    {
        // Frame f has f - 8 points, so frames 10, 11 and 12 hold 2, 3 and 4 points, 9 in all.
        // Example: frame 11, j = 2 gives (12, 2, -2), intensity 20, reflectance 102, time 1.1.
        return new[] { 10, 11, 12 }.SelectMany(f => Enumerable.Range(0, f - 8).Select(j => (f + j / 2f, (float)j, (float)-j, 10 * j, 100 + j, f, f / 10.0)));
    }

    static string PcdHeader(string fields, string size, string type, int n, string data)
    {
        // COUNT needs one "1" per field. WIDTH n with HEIGHT 1 makes an unorganized cloud of n
        // points.
        return "# .PCD v0.7 - Point Cloud Data file format\nVERSION 0.7\nFIELDS " + fields + "\nSIZE " + size + "\nTYPE " + type + "\nCOUNT " +
            string.Join(" ", fields.Split(' ').Select(f => "1")) + "\nWIDTH " + n + "\nHEIGHT 1\nVIEWPOINT 0 0 0 1 0 0 0\nPOINTS " + n + "\nDATA " + data + "\n";
    }

    /// <summary>
    /// Writes the points as an ascii PCD, a binary PCD or a CSV file (the CSV without time stamps).
    /// </summary>
    static void Write(string path, string kind)
    {
        var p = Points().ToList();
        if (kind == "binary")
        {
            var file = new MemoryStream();
            // The binary body follows the header directly. Each point is 4+4+4+2+2+4+8 = 28 bytes,
            // matching SIZE and TYPE field by field.
            file.Write(Encoding.ASCII.GetBytes(PcdHeader("x y z intensity reflectance frame_id timestamp", "4 4 4 2 2 4 8", "F F F U U U F", p.Count, "binary")));
            var w = new BinaryWriter(file);
            foreach (var q in p)
            {
                // The casts keep each write at the width the header declares. Without them an int
                // would take 4 bytes where 2 are expected.
                w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write((ushort)q.intensity); w.Write((ushort)q.refl); w.Write((uint)q.frame); w.Write(q.time);
            }
            File.WriteAllBytes(path, file.ToArray());
        }
        else if (kind == "ascii")
        {
            // Invariant formatting writes 10.5 and 1.1 with a decimal point in any locale.
            File.WriteAllText(path, PcdHeader("x y z intensity reflectance frame_id timestamp", "4 4 4 2 2 4 8", "F F F U U U F", p.Count, "ascii") +
                string.Concat(p.Select(q => FormattableString.Invariant($"{q.x} {q.y} {q.z} {q.intensity} {q.refl} {q.frame} {q.time}\n"))));
        }
        else
        {
            // The CSV has no time column, which is why the theory expects a time of 0 for it.
            File.WriteAllText(path, "x,y,z,intensity,reflectance,frame_id\n" + string.Concat(p.Select(q => FormattableString.Invariant($"{q.x},{q.y},{q.z},{q.intensity},{q.refl},{q.frame}\n"))));
        }
    }

    static string Data()
    {
        // Each test gets its own temporary directory, so files from other tests are never picked
        // up.
        string dir = Path.Combine(Path.GetTempPath(), "pcd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Scene.Build(dir);
        Host.Wait(0.1);
        return dir;
    }

    [Theory]
    [InlineData("a.pcd", "ascii", 1)]
    [InlineData("b.pcd", "binary", 1)]
    [InlineData("c.csv", "csv", 0)]
    public void StepsSeekEachFrameUpToTheLast(string name, string kind, int time)
    {
        string path = Path.Combine(Data(), name);
        Write(path, kind);
        string[] lines = Run(path, "LocalDataPlayer.Player_NextFrame", "LocalDataPlayer.Player_NextFrame", "LocalDataPlayer.Player_NextFrame",
            "LocalDataPlayer.Player_PreviousFrame");
        Assert.Contains("Tip_FileDetails: frames: 3, size: " + new FileInfo(path).Length + " bytes, time: " + time, lines);
        // Shown alternates the point count and the frame label. The third step lands on the last
        // frame (4 points), and the step back returns to frame 2 of 3.
        Assert.Equal(new[] { "2", "[ 1 / 3 ]", "3", "[ 2 / 3 ]", "4", "[ 3 / 3 ]", "3", "[ 2 / 3 ]" }, Shown(lines));
        // Frame 11's last point (12, 2, -2), drawn with y turned, and its reflectance.
        Assert.Equal(new UnityEngine.Vector3(12, -2, -2), PointCloud.Instance.CurrentFramePMI.points[2]);
        Assert.Equal(102, PointCloud.Instance.CurrentFramePMI.reflectances[2]);
    }

    [Fact]
    public void MultiFileSelectionStepsFileByFileAndLoopsFromTheFirst()
    {
        // A file stepped to its third frame first leaves its seek offset behind.
        string dir = Data();
        Write(Path.Combine(dir, "a.pcd"), "ascii");
        Run(Path.Combine(dir, "a.pcd"), "LocalDataPlayer.Player_NextFrame", "LocalDataPlayer.Player_NextFrame", "LocalDataPlayer.Player_NextFrame");
        for (int k = 0; k < 3; k++)
        {
            // File mk holds k + 1 points, all with x = k, forming a single frame.
            File.WriteAllText(Path.Combine(dir, "m" + k + ".pcd"), PcdHeader("x y z", "4 4 4", "F F F", k + 1, "ascii") +
                string.Concat(Enumerable.Range(0, k + 1).Select(j => k + " " + j + " 1\n")));
        }
        // The selection is the three paths joined by ';', and each file plays as one frame.
        string[] lines = Run(string.Join(";", Enumerable.Range(0, 3).Select(k => Path.Combine(dir, "m" + k + ".pcd"))),
            "LocalDataPlayer.Player_NextFrame", "LocalDataPlayer.Player_NextFrame", "LocalDataPlayer.Player_NextFrame",
            "LocalDataPlayer.Player_PreviousFrame", "LocalDataPlayer.Player_PlayPause", "wait 0.1", "LocalDataPlayer.Player_PlayPause");
        // Play continues from file 3 and wraps to file 1. Only the first 12 values are compared
        // because play may show more frames.
        Assert.Equal(new[] { "1", "[ 1 / 3 ]", "2", "[ 2 / 3 ]", "3", "[ 3 / 3 ]", "2", "[ 2 / 3 ]", "3", "[ 3 / 3 ]", "1", "[ 1 / 3 ]" }, Shown(lines).Take(12));
        Assert.Contains("Tip_FileName_Player: m2.pcd", lines);
    }

    [Fact]
    public void ExportedFrameOfAPcapPlaysBackWithTheSamePoints()
    {
        // Frame k (ids 100 to 105) has k + 2 sphere points in two packets.
        var packets = new List<byte[]>();
        for (int k = 1; k <= 6; k++)
        {
            var items = Enumerable.Range(0, k + 2).Select(i => PacketFiles.SpherePoint((uint)(500 + 100 * i), (short)(300 * i), (short)(100 * k), (ushort)(9 + i + 10 * k))).ToArray();
            // Both packets carry the same frame id, 99 + k, so frames run from id 100 to 105 and
            // each is split across two packets.
            packets.Add(PacketFiles.Packet(5, 99 + (ulong)k, 1.7e15 + k * 1e5, 50, items.Take(2).ToArray()));
            packets.Add(PacketFiles.Packet(5, 99 + (ulong)k, 1.7e15 + k * 1e5, 50, items.Skip(2).ToArray()));
        }
        string dir = Data();
        File.WriteAllBytes(Path.Combine(dir, "s.pcap"), PacketFiles.Pcap(packets));
        // Paused while playing: the frame on screen is exported.
        string[] lines = Run(Path.Combine(dir, "s.pcap"), "LocalDataPlayer.Player_PlayPause", "wait 0.25", "LocalDataPlayer.Player_Pause", "LocalDataPlayer.Player_OutputSinglePCD");
        // This snapshot is taken before StopPlay, because the comparison needs the frame that was
        // exported.
        string id = DetailsPanel.Instance.FrameIndexText.text;
        var pmi = PointCloud.Instance.CurrentFramePMI;
        // Only the first pointsNum entries of each buffer belong to the frame.
        var points = pmi.points.Take(pmi.pointsNum).ToArray();
        var reflectances = pmi.reflectances.Take(pmi.pointsNum).ToArray();
        var intensities = pmi.intensities.Take(pmi.pointsNum).ToArray();
        // "NotificationMessage: " is 21 characters long, so the rest of the line is the exported
        // path.
        string exported = lines.Last(l => l.StartsWith("NotificationMessage: ")).Substring(21);
        // The export is written next to the source as s_<frame index>.pcd.
        Assert.Equal(Path.Combine(dir, "s_" + lordalio.LocalDataPlayer.Instance.FrameIndex_ForRecord + ".pcd"), exported);

        // Back to frame 1, then the exported file: the same frame and points again.
        Host.Do("LocalDataPlayer.Player_StopPlay");
        lines = Run(exported, "LocalDataPlayer.Player_PlayPause", "wait 0.1");
        // The exported file must reproduce the same frame id label as the frame it came from.
        Assert.Equal(id, DetailsPanel.Instance.FrameIndexText.text);
        pmi = PointCloud.Instance.CurrentFramePMI;
        Assert.Equal(points, pmi.points.Take(pmi.pointsNum));
        Assert.Equal(reflectances, pmi.reflectances.Take(pmi.pointsNum));
        Assert.Equal(intensities, pmi.intensities.Take(pmi.pointsNum));
    }
}
