using System;
using System.Collections.Generic;
using System.IO;
using Google.Protobuf;

namespace Draverix
{
    /// <summary>
    /// Reads an Apollo cyber record file: a run of sections, each a 16-byte head (int32 type, 4 bytes
    /// padding, int64 size) and a protobuf message of that size. The header (type 0) comes first,
    /// padded to 2048 bytes; then channels (4), chunk headers (1) and chunk bodies (2); the index (3)
    /// lies at the header's index_position. Chunks are read uncompressed.
    /// </summary>
    public class ApolloRecord
    {
        const int SectionLength = 16;
        const int HeaderLength = 2048;
        const int SectionChunkBody = 2;

        /// <summary>
        /// Message type of the point-cloud channels.
        /// </summary>
        public const string PointCloudType = "apollo.drivers.PointCloud";

        /// <summary>
        /// Reads a section head; false at the end of the file.
        /// </summary>
        static bool ReadSection(Stream fs, out int type, out long size)
        {
            byte[] head = new byte[SectionLength];
            bool read = fs.Read(head, 0, SectionLength) == SectionLength;
            type = BitConverter.ToInt32(head, 0);
            size = BitConverter.ToInt64(head, 8);
            return read;
        }

        static byte[] ReadBytes(Stream fs, long size)
        {
            byte[] bytes = new byte[size];
            fs.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>
        /// The fields of a protobuf message by number; a field the caller does not read is skipped.
        /// </summary>
        static IEnumerable<(int field, CodedInputStream input)> Fields(byte[] message)
        {
            var input = new CodedInputStream(message);
            for (uint tag; (tag = input.ReadTag()) != 0;)
            {
                long at = input.Position;
                yield return (WireFormat.GetTagFieldNumber(tag), input);
                if (input.Position == at) input.SkipLastField();
            }
        }

        /// <summary>
        /// Reads the header section: index_position (6) and begin_time (9, ns). False when the
        /// file does not start with a record header.
        /// </summary>
        public static bool ReadHeader(Stream fs, out ulong indexPosition, out ulong beginTime)
        {
            indexPosition = beginTime = 0;
            if (!ReadSection(fs, out int type, out long size) || type != 0 || size <= 0 || size > HeaderLength || fs.Length < SectionLength + HeaderLength)
                return false;
            try
            {
                foreach (var (field, input) in Fields(ReadBytes(fs, size)))
                {
                    if (field == 6) indexPosition = input.ReadUInt64();
                    else if (field == 9) beginTime = input.ReadUInt64();
                }
            }
            catch (InvalidProtocolBufferException)
            {
                return false;
            }
            return indexPosition < (ulong)fs.Length;
        }

        /// <summary>
        /// The channels listed in the record's index (repeated SingleIndex, whose channel_cache (101)
        /// holds message_number (1), name (2), message_type (3)).
        /// </summary>
        public static List<(string name, string type, int count)> ReadChannels(string path, out ulong beginTime)
        {
            var channels = new List<(string name, string type, int count)>();
            using (FileStream fs = File.OpenRead(path))
            {
                ReadHeader(fs, out ulong indexPosition, out beginTime);
                if (indexPosition == 0) return channels;
                fs.Position = (long)indexPosition;
                ReadSection(fs, out int type, out long size);
                foreach (var (_, index) in Fields(ReadBytes(fs, size)))
                {
                    foreach (var (field, single) in Fields(index.ReadBytes().ToByteArray()))
                    {
                        if (field != 101) continue;
                        (string name, string type, int count) channel = ("", "", 0);
                        foreach (var (f, cache) in Fields(single.ReadBytes().ToByteArray()))
                        {
                            if (f == 1) channel.count = (int)cache.ReadUInt64();
                            else if (f == 2) channel.name = cache.ReadString();
                            else if (f == 3) channel.type = cache.ReadString();
                        }
                        channels.Add(channel);
                    }
                }
            }
            return channels;
        }

        /// <summary>
        /// The messages of one channel in file order: time (ns) and content, from the chunk bodies
        /// (repeated SingleMessage {channel_name (1), time (2), content (3)}).
        /// </summary>
        public static IEnumerable<(ulong time, byte[] content)> ReadMessages(string path, string channel)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                fs.Position = SectionLength + HeaderLength;
                while (ReadSection(fs, out int type, out long size))
                {
                    if (type != SectionChunkBody)
                    {
                        fs.Position += size;
                        continue;
                    }
                    foreach (var (_, body) in Fields(ReadBytes(fs, size)))
                    {
                        string name = null;
                        ulong time = 0;
                        ByteString content = ByteString.Empty;
                        foreach (var (f, message) in Fields(body.ReadBytes().ToByteArray()))
                        {
                            if (f == 1) name = message.ReadString();
                            else if (f == 2) time = message.ReadUInt64();
                            else if (f == 3) content = message.ReadBytes();
                        }
                        if (name == channel) yield return (time, content.ToByteArray());
                    }
                }
            }
        }

        /// <summary>
        /// The points of an apollo.drivers.PointCloud message: point (4) = PointXYZIT {x (1), y (2),
        /// z (3), intensity (4)}. Coordinates default to NaN; such points are left out.
        /// </summary>
        public static inno_point_pcd[] ReadPoints(byte[] content)
        {
            var points = new List<inno_point_pcd>();
            foreach (var (field, cloud) in Fields(content))
            {
                if (field != 4) continue;
                var p = new inno_point_pcd { x = float.NaN, y = float.NaN, z = float.NaN };
                foreach (var (f, value) in Fields(cloud.ReadBytes().ToByteArray()))
                {
                    if (f == 1) p.x = value.ReadFloat();
                    else if (f == 2) p.y = value.ReadFloat();
                    else if (f == 3) p.z = value.ReadFloat();
                    else if (f == 4) p.refl = p.intensity = (ushort)value.ReadUInt32();
                }
                p.radius = MathF.Sqrt(p.x * p.x + p.y * p.y + p.z * p.z);
                if (!float.IsNaN(p.radius)) points.Add(p);
            }
            return points.ToArray();
        }
    }
}
