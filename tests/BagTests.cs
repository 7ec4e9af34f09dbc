/*
 * Builds ROS bag 2.0 files byte by byte and checks how the app plays them. WriteBag assembles
 * records from the small encoders above it and splices the bag header in last, once the index
 * position is known. Run drives the host the way a user would, selecting the file and then feeding
 * input lines while console output is captured. Shown reduces that output to the point counts and
 * progress texts in the order they were printed. Data gives each test its own temp folder and
 * builds a fresh scene over it before any line runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// ROS bag playback, on bags written here as rosbag writes format 2.0: version line, bag header
/// record padded to 4096 bytes, chunks (connection record where a connection first appears, message data
/// records) each followed by its index data records, then connection and chunk-info records at index_pos.
/// </summary>
public class BagTests
{
    /// <summary>
    /// Bag integers are little-endian, and BitConverter uses the host's byte order, so these bytes
    /// assume a little-endian machine. Values are cut to 32 bits.
    /// </summary>
    static byte[] U32(long v) => BitConverter.GetBytes((uint)v);

    static byte[] Sized(byte[] b) => U32(b.Length).Concat(b).ToArray();

    /// <summary>
    /// Each field becomes a length-prefixed "name=value". Sorting by name in ordinal order makes
    /// the byte layout, and so the header length, independent of the order of the arguments.
    /// </summary>
    static byte[] Fields(params (string name, byte[] value)[] fields) =>
        fields.OrderBy(f => f.name, StringComparer.Ordinal).SelectMany(f => Sized(Encoding.ASCII.GetBytes(f.name + "=").Concat(f.value).ToArray())).ToArray();

    static byte[] Record(byte[] header, byte[] data) => Sized(header).Concat(Sized(data)).ToArray();

    static byte[] Op(byte op) => new[] { op };

    /// <summary>
    /// Gives the seconds and nanoseconds of a time counted in tenths from 1700000000 s. For
    /// example, 23 gives 1700000002 s and 300000000 ns.
    /// </summary>
    static byte[] Time(int tenths) => U32(1700000000 + tenths / 10).Concat(U32(tenths % 10 * 100000000)).ToArray();

    /// <summary>
    /// A sensor_msgs/PointCloud2 of points (seq, i, -i) with intensity 10 + i (fields x y z intensity, float32).
    /// </summary>
    static byte[] Cloud(int seq, int tenths, int n)
    {
        // Each PointField is a length-prefixed name, an offset of i * 4, datatype 7 (float32 in
        // sensor_msgs) and a count of 1.
        var fields = new[] { "x", "y", "z", "intensity" }.SelectMany((f, i) => Sized(Encoding.ASCII.GetBytes(f)).Concat(U32(i * 4)).Concat(new byte[] { 7 }).Concat(U32(1)));
        var data = Enumerable.Range(0, n).SelectMany(i => new float[] { seq, i, -i, 10 + i }.SelectMany(BitConverter.GetBytes));
        // Writes, in order: header (seq, stamp, frame_id), height 1, width n, the fields,
        // is_bigendian 0, point_step 16, row_step 16 * n, the data and is_dense 1.
        return U32(seq).Concat(Time(tenths)).Concat(Sized(Encoding.ASCII.GetBytes("lidar"))).Concat(U32(1)).Concat(U32(n))
            .Concat(U32(4)).Concat(fields).Concat(new byte[] { 0 }).Concat(U32(16)).Concat(U32(16 * n))
            .Concat(Sized(data.ToArray())).Concat(new byte[] { 1 }).ToArray();
    }

    /// <summary>
    /// Writes a bag: per chunk, its messages as point counts (0 = a message on /tf), 0.1 s apart.
    /// </summary>
    internal static void WriteBag(string path, string topic, params int[][] chunks)
    {
        // Connection 0 carries the point clouds and connection 1 carries /tf. Its md5sum is 32
        // zero characters.
        var conns = new[] { (topic, "sensor_msgs/PointCloud2"), ("/tf", "tf2_msgs/TFMessage") };
        byte[] Conn(int c) => Record(Fields(("op", Op(7)), ("conn", U32(c)), ("topic", Encoding.ASCII.GetBytes(conns[c].Item1))),
            Fields(("topic", Encoding.ASCII.GetBytes(conns[c].Item1)), ("type", Encoding.ASCII.GetBytes(conns[c].Item2)), ("md5sum", Encoding.ASCII.GetBytes(new string('0', 32)))));
        var file = new List<byte>(Encoding.ASCII.GetBytes("#ROSBAG V2.0\n"));
        // Reserves 4104 bytes for the bag header record: two 4-byte lengths plus the 4096 bytes
        // the header and its padding take. This keeps every position recorded below valid after
        // the splice.
        file.AddRange(new byte[4104]);
        // Holds the connections whose record has already been written. A connection record goes
        // into a chunk only where that connection first appears.
        var written = new List<int>();
        var infos = new List<byte>();
        int seq = 0;
        foreach (int[] chunk in chunks)
        {
            var data = new List<byte>();
            var index = new SortedDictionary<int, List<byte>>();
            foreach (int n in chunk)
            {
                int c = n > 0 ? 0 : 1;
                if (!written.Contains(c)) { data.AddRange(Conn(c)); written.Add(c); }
                // seq numbers messages across all chunks and is used both as the header seq and as
                // the time in tenths. So messages lie 0.1 s apart, starting at 1700000000.1.
                seq++;
                if (!index.ContainsKey(c)) index[c] = new List<byte>();
                // Each index entry is 12 bytes: an 8-byte time and a 4-byte offset into the
                // chunk's data. The offset is taken before the message record is appended, so it
                // points at that record.
                index[c].AddRange(Time(seq).Concat(U32(data.Count)));
                // A /tf message body is 4 zero bytes, an empty transforms array.
                data.AddRange(Record(Fields(("op", Op(2)), ("conn", U32(c)), ("time", Time(seq))), n > 0 ? Cloud(seq, seq, n) : new byte[4]));
            }
            int pos = file.Count;
            file.AddRange(Record(Fields(("op", Op(5)), ("compression", Encoding.ASCII.GetBytes("none")), ("size", U32(data.Count))), data.ToArray()));
            // The SortedDictionary emits one index data record per connection, in ascending
            // connection order.
            foreach (var i in index)
            {
                file.AddRange(Record(Fields(("op", Op(4)), ("ver", U32(1)), ("conn", U32(i.Key)), ("count", U32(i.Value.Count / 12))), i.Value.ToArray()));
            }
            // start_time is the time of the chunk's first message. For chunks {3, 0, 4} and {5},
            // the second chunk has seq 4, so both start and end are Time(4). count is the number
            // of connections in the chunk.
            infos.AddRange(Record(Fields(("op", Op(6)), ("ver", U32(1)), ("chunk_pos", BitConverter.GetBytes((ulong)pos)), ("start_time", Time(seq - chunk.Length + 1)),
                ("end_time", Time(seq)), ("count", U32(index.Count))), index.SelectMany(i => U32(i.Key).Concat(U32(i.Value.Count / 12))).ToArray()));
        }
        // Because the header record is exactly 4104 bytes, this offset is already the final one.
        long indexPos = file.Count;
        written.OrderBy(c => c).ToList().ForEach(c => file.AddRange(Conn(c)));
        file.AddRange(infos);
        byte[] header = Fields(("op", Op(3)), ("index_pos", BitConverter.GetBytes((ulong)indexPos)), ("conn_count", U32(written.Count)), ("chunk_count", U32(chunks.Length)));
        // The spaces pad the header to 4096 bytes, so the record fills the reserved 4104 bytes
        // exactly.
        byte[] record = Record(header, Enumerable.Repeat((byte)' ', 4096 - header.Length).ToArray());
        // Keeps the 13-byte version line, puts the real header in place of the reservation and
        // appends everything after it.
        File.WriteAllBytes(path, file.Take(13).Concat(record).Concat(file.Skip(13 + 4104)).ToArray());
    }

    /// <summary>
    /// Selects the file as the user does and runs the lines; returns what the screen showed.
    /// </summary>
    internal static string[] Run(string path, params string[] lines)
    {
        var console = Console.Out;
        var screen = new StringWriter();
        Console.SetOut(screen);
        // Standard output is restored even if a line throws, so later tests still write to the
        // console.
        try
        {
            Host.Do("LocalDataController.SelectLocalFile");
            Host.Do("choose " + path);
            foreach (string line in lines) Host.Do(line);
        }
        finally
        {
            Console.SetOut(console);
        }
        return screen.ToString().Split('\n').Select(l => l.Trim()).ToArray();
    }

    /// <summary>
    /// The point counts and the progress shown, in order.
    /// </summary>
    internal static List<string> Shown(string[] lines)
    {
        // Keeps the text after the first ": " of each matching line.
        return lines.Where(l => l.StartsWith("Tip_PlayProgress: ") || l.StartsWith("PointCountText: ")).Select(l => l.Split(": ")[1]).ToList();
    }

    static string Data(string name, Action<string> write)
    {
        // A GUID name keeps tests from sharing a folder.
        string dir = Path.Combine(Path.GetTempPath(), "bag-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        write(Path.Combine(dir, name));
        Scene.Build(dir);
        Host.Wait(0.1);
        return Path.Combine(dir, name);
    }

    [Fact]
    public void BagOfTwoChunksPlaysEveryFrameInOrder()
    {
        // Chunk 1: frames of 3 and 4 points with a /tf message between; chunk 2: a frame of 5 points.
        string path = Data("drive.bag", p => WriteBag(p, "/pc_points", new[] { 3, 0, 4 }, new[] { 5 }));
        string[] lines = Run(path, "LocalDataPlayer.Player_PlayPause", "wait 0.6", "LocalDataPlayer.Player_Pause",
            "LocalDataPlayer.Player_StopPlay", "LocalDataPlayer.Player_NextFrame", "wait 0.1", "LocalDataPlayer.Player_NextFrame", "wait 0.1");
        Assert.Contains("Tip_FileDetails: frames: 3, size: " + new FileInfo(path).Length + " bytes, time: 1700000000", lines);
        Assert.True(MonoSingleton<LocalDataConverterUIController>.Instance.bagTopicSelector.activeSelf);
        // The /tf message is not counted as a frame, so three frames remain from four messages.
        Assert.Equal(new[] { "3", "[ 1 / 3 ]", "4", "[ 2 / 3 ]", "5", "[ 3 / 3 ]" }, Shown(lines).Take(6));
        // Stepped to frame 3 (second chunk): the points of message 4, (4, i, -i), drawn with y turned.
        Assert.Equal(new UnityEngine.Vector3(4, -2, -2), PointCloud.Instance.CurrentFramePMI.points[2]);
    }

    [Fact]
    public void StepsAndSliderStartAtTheChosenFrameOfASingleChunk()
    {
        string path = Data("one.bag", p => WriteBag(p, "/innovusion_pointcloud", new[] { 3, 4, 5, 6 }));
        string[] lines = Run(path, "LocalDataPlayer.Player_NextFrame", "wait 0.1", "LocalDataPlayer.Player_NextFrame", "wait 0.1",
            "LocalDataPlayer.Player_PreviousFrame", "wait 0.1", "LocalDataPlayer.Function_StartDragSlider", "slide LocalDataPlayer.Slider_DataPlayer 4",
            "LocalDataPlayer.Function_InDragSlider", "LocalDataPlayer.Function_EndDragSlider", "LocalDataPlayer.Player_Pause");
        Assert.Contains("Tip_FileDetails: frames: 4, size: " + new FileInfo(path).Length + " bytes, time: 1700000000", lines);
        // Stepping twice and back once shows counts 3, 4, 3. Sliding to 4 then shows progress [ 4
        // / 4 ] before the 6-point count.
        Assert.Equal(new[] { "3", "[ 1 / 4 ]", "4", "[ 2 / 4 ]", "3", "[ 1 / 4 ]", "[ 4 / 4 ]", "6" }, Shown(lines));
        // Message 4 has 6 points. Its sixth, (4, 5, -5), is drawn with y turned.
        Assert.Equal(new UnityEngine.Vector3(4, -5, -5), PointCloud.Instance.CurrentFramePMI.points[5]);
    }

    [Fact]
    public void FileThatIsNoBagIsRefused()
    {
        string path = Data("notes.bag", p => File.WriteAllText(p, "#ROSBAG V1.2\n" + new string('x', 5000)));
        string[] lines = Run(path);
        // The size is the 13-byte version line plus 5000 characters.
        Assert.Contains("Tip_FileDetails: frames: 0, size: 5013 bytes, time: 0", lines);
        Assert.Empty(lordalio.LocalDataPlayer.Instance.Getcframe_Bag(path, 0, false));
    }
}
