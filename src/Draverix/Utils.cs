using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Linq;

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
        /// Distance offsets of the sphere points by [vertical zone, horizontal zone, channel, 0].
        /// No published table exists, so every offset is zero.
        /// </summary>
        public static sbyte[,,,] nps_adjustment_ = new sbyte[16, 64, 4, 1];

        /// <summary>
        /// Big-endian int32 that the CSV message reader assembles by hand.
        /// </summary>
        public int bit1;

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
        /// Older name of Inno_BitConvertToint32.
        /// </summary>
        public int Beltarix_BitConvertToint32(byte[] bytes, int offset) => Inno_BitConvertToint32(bytes, offset);

        /// <summary>
        /// Older name of Inno_BitConvertToUint16.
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

        // ROS bag and message readers (issue G).

        public int Bagheader(FileStream fs, ref bag_header header) => throw new NotImplementedException("issue G");

        public bool CanBitConvert(byte b0, byte b1, byte b2, byte b3) => throw new NotImplementedException("issue G");

        public int ReadChunk(FileStream fs, ref message_header header) => throw new NotImplementedException("issue G");

        public void ReadChunk_info(FileStream fs, ref chunk_info[] infos) => throw new NotImplementedException("issue G");

        public void ReadMessage_Data(FileStream fs) => throw new NotImplementedException("issue G");

        public Connection[] GetConnectiorArray() => throw new NotImplementedException("issue G");

        public int Innovusion_decode(ref inno_cframe_pcd frame, ref int arrayLength) => throw new NotImplementedException("issue G");

        public void ReadStdMsgs_Header(FileStream fs, ref stdMsgs_Header header) => throw new NotImplementedException("issue G");

        public void ReadImg_Format_Array(FileStream fs) => throw new NotImplementedException("issue G");

        public void GetstdMsgsPointFields(FileStream fs, ref stdMsgsPointField[] fields) => throw new NotImplementedException("issue G");

        public void Inno_Read(FileStream fs, uint length) => throw new NotImplementedException("issue G");

        public inno_point_pcd[] Get_inno_point_pcd(bool has_flags, bool has_is_2nd_return, uint seq) => throw new NotImplementedException("issue G");
    }
}
