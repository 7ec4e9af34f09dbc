// Packet state of the pcap and packet-stream readers.
namespace Draverix
{
    /// <summary>
    /// Version part of a packet header; magic_number is 0x176A for data packets.
    /// </summary>
    public struct InnoCommonVersion
    {
        public ushort magic_number;
    }

    /// <summary>
    /// Common part of a packet header.
    /// </summary>
    public struct InnoCommonHeader
    {
    }

    /// <summary>
    /// A data packet.
    /// </summary>
    public struct InnoDataPacket
    {
    }
}
