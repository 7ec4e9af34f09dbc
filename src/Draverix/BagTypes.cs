using System.Collections.Generic;

// Records of a ROS bag file and of the messages in it.
namespace Draverix
{
    /// <summary>
    /// Bag header record: where the index section starts; with the earliest message time (whole
    /// seconds) that the index's chunk-info records give.
    /// </summary>
    public struct bag_header
    {
        public ulong index_pos;
        public uint start_time;
    }

    /// <summary>
    /// Header of a chunk record; messageLen = the record's bytes after its header-length field.
    /// </summary>
    public struct message_header
    {
        public uint messageLen;
        public string compression;
        public uint uncompressedSize;
    }

    /// <summary>
    /// The chunks found in a bag: the first one's header, every chunk's position, its chunk-info
    /// position and message counts.
    /// </summary>
    public class Chunk
    {
        public uint messageLen;
        public string compression;
        public uint uncompressedSize;
        public List<uint> posOfChun = new List<uint>();
        public List<uint> chunk_infoPos = new List<uint>();
        public List<int> chuckLen = new List<int>();
    }

    /// <summary>
    /// The index data records after one chunk: their summed header lengths (record_Structcount), their
    /// number (data_Structcount; each has two u32 lengths), their 12-byte entries (chunk_msg_cnt), where
    /// they start, the entries and the headers.
    /// </summary>
    public struct chunk_info
    {
        public int chunk_msg_cnt;
        public uint record_Structcount;
        public uint data_Structcount;
        public long ChunkInfoStartPos;
        public chunk_info_data[] chunkInfoDataArray;
        public indexDataHeader[] indexDataHeaderArray;
    }

    /// <summary>
    /// One index entry: the message data record's position in the file.
    /// </summary>
    public struct chunk_info_data
    {
        public uint ChunkOffset;
    }

    /// <summary>
    /// Index-data record header, kept as its bytes.
    /// </summary>
    public struct indexDataHeader
    {
        public byte[] dataArray;
    }

    /// <summary>
    /// Index-data entry.
    /// </summary>
    public struct indexDataData
    {
    }

    /// <summary>
    /// A connection record: its id, topic and message type, with its number of messages in the bag.
    /// </summary>
    public struct Connection
    {
        public uint conn;
        public string topic;
        public string type;
        public int count;
    }

    /// <summary>
    /// Connection record header.
    /// </summary>
    public struct Connect_header
    {
    }

    /// <summary>
    /// Connection record data.
    /// </summary>
    public struct Connect_data
    {
    }

    /// <summary>
    /// std_msgs/Header of a message.
    /// </summary>
    public struct stdMsgs_Header
    {
    }

    /// <summary>
    /// A std_msgs message.
    /// </summary>
    public struct StdMsgs
    {
    }

    /// <summary>
    /// One field description of a PointCloud2 message.
    /// </summary>
    public struct stdMsgsPointField
    {
    }

    /// <summary>
    /// One point of a PointCloud2 message.
    /// </summary>
    public struct stdMsgPoint
    {
    }
}
