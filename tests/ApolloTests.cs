using System;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Xunit;

/// <summary>
/// Apollo record sets, on record files written here: header section padded to 2048 bytes,
/// channel sections, one chunk (header and body) and the index, each section a 16-byte head.
/// </summary>
public class ApolloTests
{
    const string Lidar = "/apollo/sensor/lidar/PointCloud2";
    const string Boxes = "/apollo/perception/obstacles";

    static byte[] Message(Action<CodedOutputStream> write)
    {
        var stream = new MemoryStream();
        var output = new CodedOutputStream(stream);
        write(output);
        output.Flush();
        return stream.ToArray();
    }

    static void Field(CodedOutputStream o, int field, byte[] bytes)
    {
        o.WriteTag(field, WireFormat.WireType.LengthDelimited);
        o.WriteBytes(ByteString.CopyFrom(bytes));
    }

    static void Field(CodedOutputStream o, int field, string text) => Field(o, field, System.Text.Encoding.UTF8.GetBytes(text));

    static void Field(CodedOutputStream o, int field, ulong value)
    {
        o.WriteTag(field, WireFormat.WireType.Varint);
        o.WriteUInt64(value);
    }

    static void Field(CodedOutputStream o, int field, float value)
    {
        o.WriteTag(field, WireFormat.WireType.Fixed32);
        o.WriteFloat(value);
    }

    static byte[] Section(int type, byte[] body)
    {
        return BitConverter.GetBytes((long)type).Concat(BitConverter.GetBytes((long)body.Length)).Concat(body).ToArray();
    }

    /// <summary>
    /// A record whose lidar channel holds one frame per count (frame f: points (f, i, 1), intensity
    /// 10 + i, and one point without coordinates), with a box message after the first frame.
    /// </summary>
    static void WriteRecord(string path, ulong start, params int[] frames)
    {
        var messages = frames.Select((n, f) => Message(o =>
        {
            Field(o, 1, Lidar);
            Field(o, 2, start + (ulong)f * 100000000);
            Field(o, 3, Message(c =>
            {
                for (int i = 0; i < n; i++)
                {
                    Field(c, 4, Message(p => { Field(p, 1, (float)f); Field(p, 2, (float)i); Field(p, 3, 1f); Field(p, 4, (ulong)(10 + i)); }));
                }
                Field(c, 4, Message(p => Field(p, 4, 5UL)));
            }));
        })).ToList();
        messages.Insert(1, Message(o => { Field(o, 1, Boxes); Field(o, 2, start); Field(o, 3, new byte[0]); }));
        var channels = new[] { (Lidar, "apollo.drivers.PointCloud", frames.Length), (Boxes, "apollo.perception.PerceptionObstacles", 1) };
        byte[] body = channels.SelectMany(c => Section(4, Message(o => { Field(o, 1, c.Item1); Field(o, 2, c.Item2); })))
            .Concat(Section(1, Message(o => Field(o, 3, (ulong)messages.Count))))
            .Concat(Section(2, Message(o => messages.ForEach(m => Field(o, 1, m))))).ToArray();
        byte[] index = Section(3, Message(o =>
        {
            foreach (var c in channels)
            {
                Field(o, 1, Message(s => { Field(s, 1, 4UL); Field(s, 101, Message(h => { Field(h, 1, (ulong)c.Item3); Field(h, 2, c.Item1); Field(h, 3, c.Item2); })); }));
            }
        }));
        byte[] header = Message(o => { Field(o, 1, 1UL); Field(o, 6, (ulong)(16 + 2048 + body.Length)); Field(o, 9, start); Field(o, 13, 1UL); });
        File.WriteAllBytes(path, Section(0, header).Concat(new byte[2048 - header.Length]).Concat(body).Concat(index).ToArray());
    }

    /// <summary>
    /// Runs input lines on a fresh scene over the folder and returns the lines printed meanwhile.
    /// </summary>
    static string[] Run(string dir, params string[] lines)
    {
        Scene.Build(dir);
        var console = Console.Out;
        var screen = new StringWriter();
        Console.SetOut(screen);
        foreach (string line in lines)
        {
            Host.Do(line);
        }
        Console.SetOut(console);
        return screen.ToString().Split('\n');
    }

    [Fact]
    public void RecordSetPlaysEveryFrameInOrder()
    {
        string dir = Directory.CreateTempSubdirectory("apollo").FullName;
        WriteRecord(Path.Combine(dir, "a.record.00000"), 1700000000000000000, 3, 5, 2);
        WriteRecord(Path.Combine(dir, "a.record.00001"), 1700000000300000000, 4, 1);
        string[] lines = Run(dir, "LocalDataController.SelectLocalFile", "choose " + dir + "/a.record.00000;" + dir + "/a.record.00001",
            "LocalDataPlayer.Player_PlayPause", "wait 2.5", "LocalDataPlayer.Player_Pause",
            "LocalDataController.SelectLocalFile", "choose " + dir + "/a.record.00000;" + dir + "/a.record.00001",
            "LocalDataPlayer.Player_NextFrame", "wait 0.1", "LocalDataPlayer.Player_NextFrame", "wait 0.1");
        // Each frame: its point count, then its progress, under the file name shown last.
        string Last(string prefix, int upTo) => lines.Take(upTo).Last(l => l.StartsWith(prefix)).Substring(prefix.Length).Trim();
        var shown = lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("Tip_PlayProgress: "))
            .Select(x => Last("Tip_FileName_Player: ", x.i) + " " + x.l.Substring(18).Trim() + " " + Last("PointCountText: ", x.i)).Take(5);
        Assert.Equal(new[] { "a.record.00000 [ 1 / 3 ] 3", "a.record.00000 [ 2 / 3 ] 5", "a.record.00000 [ 3 / 3 ] 2", "a.record.00001 [ 1 / 2 ] 4", "a.record.00001 [ 2 / 2 ] 1" }, shown);
        Assert.Contains("Tip_FileDetails: frames: 3, size: " + new FileInfo(Path.Combine(dir, "a.record.00000")).Length + " bytes, time: 1700000000", lines);
        Assert.Contains("Tip_ApolloChannels: *" + Lidar + " (3 frames); " + Boxes, lines);
        // Stepped to the second frame of the first file again: its second point (1, 1, 1), y drawn mirrored.
        Assert.Equal("[ 2 / 3 ]", LocalDataController.Instance.Tip_PlayProgress.text);
        Assert.Equal(new UnityEngine.Vector3(1, -1, 1), PointCloud.Instance.CurrentFramePMI.points[1]);

        // Stopped during the second file, playback starts again at the first frame of the first file.
        var ui = LocalDataController.Instance;
        Host.Do("LocalDataPlayer.Player_PlayPause");
        for (int i = 0; i < 300 && ui.Tip_FileName_Player.text != "a.record.00001"; i++) Host.Frame();
        Host.Do("LocalDataPlayer.Player_StopPlay");
        Host.Do("LocalDataPlayer.Player_PlayPause");
        Host.Do("LocalDataPlayer.Player_Pause");
        Assert.Equal(("a.record.00000", "[ 1 / 3 ]", "3"), (ui.Tip_FileName_Player.text, ui.Tip_PlayProgress.text, DetailsPanel.Instance.PointCountText.text));
    }

    [Fact]
    public void FileThatIsNoRecordIsNotTakenForOne()
    {
        string dir = Directory.CreateTempSubdirectory("apollo").FullName;
        // A header section whose message is not protobuf.
        File.WriteAllBytes(Path.Combine(dir, "garbled.record"), Section(0, Enumerable.Repeat((byte)0xFF, 100).ToArray()).Concat(new byte[2048]).ToArray());
        string[] lines = Run(dir, "LocalDataController.SelectLocalFile", "choose " + dir + "/garbled.record");
        Assert.Contains("NotificationMessage: Unsupported file!", lines);
        Assert.Equal(0, LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFrameCount);
    }
}
