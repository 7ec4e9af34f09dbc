using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Draverix
{
    /// <summary>
    /// Byte readers for the packet and file formats (all little-endian at an offset), the ROS bag
    /// readers and small PCD helpers.
    /// </summary>
    public class Utils
    {
        public static Utils Instance = new Utils();

        /// <summary>
        /// Offsets of the sphere points in x (0) and z (1), in units of 2.5 mm, by [vertical zone,
        /// horizontal zone, channel, axis]. No published table exists, so every offset is zero.
        /// </summary>
        public static sbyte[,,,] nps_adjustment_ = new sbyte[16, 64, 4, 2];

        public int Inno_BitConvertToint32(byte[] bytes, int offset = 0)
        {
            return BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset));
        }

        public ushort Inno_BitConvertToUint16(byte[] bytes, int offset)
        {
            return BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(offset));
        }

        public uint Inno_BitConvertToUint32(byte[] bytes, int offset = 0)
        {
            return BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset));
        }

        public ulong Inno_BitConvertToUint64(byte[] bytes, int offset)
        {
            return BinaryPrimitives.ReadUInt64LittleEndian(bytes.AsSpan(offset));
        }

        public float Inno_BitConvertToFloat(byte[] bytes, int offset)
        {
            return BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(offset));
        }

        /// <summary>
        /// Inno_BitConvertToint32 under the name the pcap reader calls.
        /// </summary>
        public int Beltarix_BitConvertToint32(byte[] bytes, int offset) => Inno_BitConvertToint32(bytes, offset);

        /// <summary>
        /// Inno_BitConvertToUint16 under the name the XYZ point readers call.
        /// </summary>
        public ushort Beltarix_BitConvertToUint16(byte[] bytes, int offset) => Inno_BitConvertToUint16(bytes, offset);

        /// <summary>
        /// True when both arrays hold equal elements in the same order.
        /// </summary>
        public static bool QuedingArrayCompare<T>(T[] a, T[] b)
        {
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Finds the frame_id column of a PCD header. fields holds the FIELDS line's tokens with the
        /// keyword first; the index is counted over the data columns, -1 when there is none.
        /// </summary>
        public static pcdElementIndex JudgePcdType(string[] fields, int[] sizes, string[] types)
        {
            int index = Array.IndexOf(fields, "frame_id");
            return new pcdElementIndex { frame_idIndex = index < 0 ? -1 : index - 1 };
        }

        /// <summary>
        /// The number written in a text column, as an unsigned integer.
        /// </summary>
        public uint StringToUintNumber(string text)
        {
            return (uint)double.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One value of a binary PCD record: TYPE F, U or I, SIZE 1, 2, 4 or 8 bytes at offset.
        /// </summary>
        public static double PcdValue(byte[] bytes, int offset, string type, int size)
        {
            return (type.ToUpper(), size) switch
            {
                ("F", 4) => BitConverter.ToSingle(bytes, offset),
                ("F", 8) => BitConverter.ToDouble(bytes, offset),
                ("U", 1) => bytes[offset],
                ("U", 2) => BitConverter.ToUInt16(bytes, offset),
                ("U", 4) => BitConverter.ToUInt32(bytes, offset),
                ("U", 8) => BitConverter.ToUInt64(bytes, offset),
                ("I", 1) => (sbyte)bytes[offset],
                ("I", 2) => BitConverter.ToInt16(bytes, offset),
                ("I", 4) => BitConverter.ToInt32(bytes, offset),
                _ => BitConverter.ToInt64(bytes, offset),
            };
        }

        /// <summary>
        /// The point with one PCD or CSV field set: x, y, z, intensity, reflectance (or refl),
        /// frame_id, timestamp (seconds). Other fields leave it as it is.
        /// </summary>
        public static inno_point_pcd SetPcdField(inno_point_pcd point, string name, double value)
        {
            switch (name.ToLower())
            {
                case "x": point.x = (float)value; break;
                case "y": point.y = (float)value; break;
                case "z": point.z = (float)value; break;
                case "intensity": point.intensity = (ushort)value; break;
                case "reflectance": case "refl": point.refl = (ushort)value; break;
                case "frame_id": point.frame_id = (uint)value; break;
                case "timestamp": point.ts_us_start = value; break;
            }
            return point;
        }

        // ROS bag 2.0 readers. A record is: u32 header length, header fields (u32 length, "name=value"),
        // u32 data length, data. The reading state (the connections, the chunks seen, the last message)
        // is kept here between the calls of the bag reader.

        /// <summary>
        /// Connections by id; the chunks' data positions by the position where the chunk record ends
        /// (ReadChunk sets them again on every scan of a bag).
        /// </summary>
        private Dictionary<uint, Connection> bagConnections = new Dictionary<uint, Connection>();
        private Dictionary<long, long> chunkDataPos = new Dictionary<long, long>();
        private Connection[] lastConnections = new Connection[0];

        /// <summary>
        /// Data of the last message data record read (a serialized message).
        /// </summary>
        public byte[] Message_Data = new byte[0];

        /// <summary>
        /// Reads the header of the record at the stream position and its data length, leaving the stream
        /// at the data. Returns the fields by name; none when the record does not fit in the file.
        /// </summary>
        private Dictionary<string, byte[]> ReadRecord(FileStream fs, out byte[] header, out uint dataLen)
        {
            header = new byte[0];
            dataLen = 0;
            byte[] len = new byte[4];
            if (fs.Read(len, 0, 4) < 4 || Inno_BitConvertToUint32(len) > fs.Length - fs.Position - 4) return new Dictionary<string, byte[]>();
            header = new byte[Inno_BitConvertToUint32(len)];
            fs.ReadExactly(header);
            fs.ReadExactly(len);
            if (Inno_BitConvertToUint32(len) > fs.Length - fs.Position) return new Dictionary<string, byte[]>();
            dataLen = Inno_BitConvertToUint32(len);
            return ReadRecordFields(header);
        }

        /// <summary>
        /// The op code of a record (0xFF when it has none).
        /// </summary>
        private static byte Op(Dictionary<string, byte[]> fields)
        {
            return fields.TryGetValue("op", out byte[] op) ? op[0] : (byte)0xFF;
        }

        /// <summary>
        /// Reads the version line and the bag header record (index_pos), then the index section at
        /// index_pos: the connection records and the chunk-info records (messages per connection,
        /// earliest time). Leaves the stream at the first record after the bag header. 0 = a bag.
        /// </summary>
        public int Bagheader(FileStream fs, ref bag_header header)
        {
            byte[] version = new byte[13];
            fs.Position = 0;
            if (fs.Read(version, 0, 13) < 13 || Encoding.ASCII.GetString(version) != "#ROSBAG V2.0\n") return -1;
            var fields = ReadRecord(fs, out _, out uint dataLen);
            if (Op(fields) != 0x03) return -1;
            long first = fs.Position + dataLen;
            header.index_pos = BitConverter.ToUInt64(fields["index_pos"]);
            bagConnections.Clear();
            fs.Position = (long)header.index_pos;
            while (header.index_pos > 0)
            {
                fields = ReadRecord(fs, out _, out dataLen);
                byte[] data = new byte[dataLen];
                fs.ReadExactly(data);
                if (Op(fields) == 0x07)
                {
                    uint id = Inno_BitConvertToUint32(fields["conn"]);
                    string type = Encoding.ASCII.GetString(ReadRecordFields(data).GetValueOrDefault("type", new byte[0]));
                    bagConnections[id] = new Connection { conn = id, topic = Encoding.ASCII.GetString(fields["topic"]), type = type };
                }
                else if (Op(fields) == 0x06)
                {
                    uint start = Inno_BitConvertToUint32(fields["start_time"]);
                    if (header.start_time == 0 || start < header.start_time) header.start_time = start;
                    for (int i = 0; i + 8 <= data.Length; i += 8)
                    {
                        if (bagConnections.TryGetValue(Inno_BitConvertToUint32(data, i), out Connection c))
                        {
                            c.count += Inno_BitConvertToint32(data, i + 4);
                            bagConnections[c.conn] = c;
                        }
                    }
                }
                else break;
            }
            lastConnections = bagConnections.Values.ToArray();
            fs.Position = first;
            return 0;
        }

        /// <summary>
        /// Fields written as in a record header (u32 length, "name=value"), as a connection record's data is too.
        /// </summary>
        private static Dictionary<string, byte[]> ReadRecordFields(byte[] data)
        {
            var fields = new Dictionary<string, byte[]>();
            for (int p = 0; p + 4 <= data.Length;)
            {
                int n = BitConverter.ToInt32(data, p);
                int eq = n > 0 && p + 4 + n <= data.Length ? Array.IndexOf(data, (byte)'=', p + 4, n) : -1;
                if (eq < 0) break;
                fields[Encoding.ASCII.GetString(data, p + 4, eq - p - 4)] = data[(eq + 1)..(p + 4 + n)];
                p += 4 + n;
            }
            return fields;
        }

        /// <summary>
        /// True when the four bytes (a record's header length) are the header length of a chunk record:
        /// fields compression, op and size make 41 bytes with "none", 40 with "bz2" or "lz4".
        /// </summary>
        public bool CanBitConvert(byte b0, byte b1, byte b2, byte b3)
        {
            int headerLen = b0 | (b1 << 8) | (b2 << 16) | (b3 << 24);
            return headerLen == 41 || headerLen == 40;
        }

        /// <summary>
        /// Reads the chunk record at the stream position: messageLen = the record's bytes after its first
        /// four, the compression and the uncompressed size. Leaves the stream after the record. 0 = a chunk.
        /// </summary>
        public int ReadChunk(FileStream fs, ref message_header header)
        {
            long start = fs.Position;
            var fields = ReadRecord(fs, out _, out uint dataLen);
            if (Op(fields) != 0x05) return -1;
            header.messageLen = (uint)(fs.Position + dataLen - start - 4);
            header.compression = Encoding.ASCII.GetString(fields["compression"]);
            header.uncompressedSize = Inno_BitConvertToUint32(fields["size"]);
            chunkDataPos[fs.Position + dataLen] = fs.Position;
            fs.Position += dataLen;
            return 0;
        }

        /// <summary>
        /// Reads the index data records that follow a chunk (one per connection, from the stream position,
        /// which is where the chunk ends) into one chunk_info: their header bytes and header lengths, their
        /// number, and every message as its position in the file, in file order. Leaves the stream after them.
        /// </summary>
        public void ReadChunk_info(FileStream fs, ref chunk_info[] infos)
        {
            chunk_info info = new chunk_info { ChunkInfoStartPos = fs.Position };
            chunkDataPos.TryGetValue(fs.Position, out long dataPos);
            var entries = new List<chunk_info_data>();
            var headers = new List<indexDataHeader>();
            while (true)
            {
                long pos = fs.Position;
                var fields = ReadRecord(fs, out byte[] header, out uint dataLen);
                if (Op(fields) != 0x04)
                {
                    fs.Position = pos;
                    break;
                }
                byte[] data = new byte[dataLen];
                fs.ReadExactly(data);
                headers.Add(new indexDataHeader { dataArray = header });
                info.record_Structcount += (uint)header.Length;
                info.data_Structcount++;
                // Entries: time (u32 sec, u32 nsec), offset of the message in the chunk's data.
                for (int i = 0; i + 12 <= data.Length; i += 12)
                {
                    entries.Add(new chunk_info_data { ChunkOffset = (uint)(dataPos + Inno_BitConvertToUint32(data, i + 8)) });
                }
            }
            info.chunk_msg_cnt = entries.Count;
            info.chunkInfoDataArray = entries.OrderBy(e => e.ChunkOffset).ToArray();
            info.indexDataHeaderArray = headers.ToArray();
            infos = new[] { info };
        }

        /// <summary>
        /// Reads the message data record at the stream position into Message_Data and keeps its connection.
        /// Any other record leaves no data and no connection.
        /// </summary>
        public void ReadMessage_Data(FileStream fs)
        {
            var fields = ReadRecord(fs, out _, out uint dataLen);
            Message_Data = new byte[0];
            lastConnections = new Connection[0];
            if (Op(fields) != 0x02) return;
            Message_Data = new byte[dataLen];
            fs.ReadExactly(Message_Data);
            if (bagConnections.TryGetValue(Inno_BitConvertToUint32(fields["conn"]), out Connection c))
            {
                lastConnections = new[] { c };
            }
        }

        /// <summary>
        /// The connections the last read gave: the message's one after ReadMessage_Data, every connection
        /// of the bag after Bagheader.
        /// </summary>
        public Connection[] GetConnectiorArray()
        {
            return lastConnections;
        }

        /// <summary>
        /// Decodes the last message (sensor_msgs/PointCloud2) into the frame: frame_id = header seq,
        /// ts_us_start = header stamp in seconds, pcd_cpoints/item_number from fields x, y, z, intensity,
        /// ring and timestamp, and the same points in sphere form in points/point_size (radius cm, angles
        /// in 0.000383495197 rad: x = r sin v, y = r cos v sin h, z = r cos v cos h). arrayLength = points.
        /// A message of another type gives an empty frame and -1.
        /// </summary>
        public int Innovusion_decode(ref inno_cframe_pcd frame, ref int arrayLength)
        {
            byte[] m = Message_Data;
            frame.pcd_cpoints = new inno_point_pcd[0];
            frame.points ??= new inno_cpoint[0];
            frame.item_number = 0;
            frame.point_size = arrayLength = 0;
            if (lastConnections.Length == 0 || lastConnections[0].type != "sensor_msgs/PointCloud2") return -1;
            frame.frame_id = Inno_BitConvertToUint32(m, 0);
            frame.ts_us_start = Inno_BitConvertToUint32(m, 4) + Inno_BitConvertToUint32(m, 8) / 1e9;
            int p = 16 + Inno_BitConvertToint32(m, 12);
            int count = Inno_BitConvertToint32(m, p) * Inno_BitConvertToint32(m, p + 4);
            int fieldCount = Inno_BitConvertToint32(m, p + 8);
            p += 12;
            var fields = new Dictionary<string, (int offset, byte type)>();
            for (int i = 0; i < fieldCount; i++)
            {
                int n = Inno_BitConvertToint32(m, p);
                fields[Encoding.ASCII.GetString(m, p + 4, n)] = (Inno_BitConvertToint32(m, p + 4 + n), m[p + 8 + n]);
                p += 13 + n;
            }
            bool bigEndian = m[p] != 0;
            int step = Inno_BitConvertToint32(m, p + 1);
            int data = p + 13;
            count = Math.Min(count, Inno_BitConvertToint32(m, p + 9) / Math.Max(step, 1));
            double Field(string name, int point)
            {
                if (!fields.TryGetValue(name, out var f)) return 0;
                int at = data + point * step + f.offset;
                int size = f.type <= 2 ? 1 : f.type <= 4 ? 2 : f.type <= 7 ? 4 : 8;
                byte[] b = m[at..(at + size)];
                if (bigEndian) Array.Reverse(b);
                switch (f.type)
                {
                    case 1: return (sbyte)b[0];
                    case 2: return b[0];
                    case 3: return BitConverter.ToInt16(b);
                    case 4: return BitConverter.ToUInt16(b);
                    case 5: return BitConverter.ToInt32(b);
                    case 6: return BitConverter.ToUInt32(b);
                    case 7: return BitConverter.ToSingle(b);
                    default: return BitConverter.ToDouble(b);
                }
            }
            frame.pcd_cpoints = new inno_point_pcd[count];
            if (frame.points.Length < count) frame.points = new inno_cpoint[count];
            const double unit = 0.000383495197;
            for (int i = 0; i < count; i++)
            {
                ref inno_point_pcd pt = ref frame.pcd_cpoints[i];
                pt.x = (float)Field("x", i);
                pt.y = (float)Field("y", i);
                pt.z = (float)Field("z", i);
                pt.radius = MathF.Sqrt(pt.x * pt.x + pt.y * pt.y + pt.z * pt.z);
                pt.refl = pt.intensity = (ushort)Field("intensity", i);
                pt.scan_id = pt.ring_id = (ushort)Field("ring", i);
                pt.ts_us_start = fields.ContainsKey("timestamp") ? Field("timestamp", i) : frame.ts_us_start;
                pt.frame_id = frame.frame_id;
                ref inno_cpoint sp = ref frame.points[i];
                sp.radius = (uint)Math.Round(pt.radius * 100);
                sp.v_angle = (short)Math.Round(pt.radius > 0 ? Math.Asin(pt.x / pt.radius) / unit : 0);
                sp.h_angle = (short)Math.Round(Math.Atan2(pt.y, pt.z) / unit);
                sp.refl = sp.intensity = pt.intensity;
                sp.scan_id = pt.scan_id;
                sp.ts_us_start = pt.ts_us_start;
            }
            frame.item_number = (uint)count;
            frame.point_size = arrayLength = count;
            return 0;
        }
    }
}
