/*
 * Reads recorded point-cloud data from disk and hands it out lazily through iterators: raw sensor
 * packets from pcap captures, decoded frames from bag files, and frames from PCD and CSV point
 * files. The GetIDP*StartIndex methods turn a 1-based frame number into the start value a reader
 * takes, either a byte offset or a first frame id, so playback can begin mid-file. PCD and CSV
 * rows go through TextPoints or BinaryPoints into PointsToFrames, which groups consecutive points
 * that share a frame_id. The pcap and bag readers keep their progress in class fields, which
 * ResetPcap_GetBytesAttribute and ResetBagMsgData restore before each pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Draverix;

namespace lordalio
{
    public partial class LocalDataPlayer : MonoBehaviour
    {
        /// <summary>
        /// Puts the fields the bag readers use back to their starting values before Getcframe_Bag
        /// walks a new file. Fixed-size buffers are zeroed with Array.Clear and kept, so
        /// conn_data_lenArray must hold at least 4 bytes, time_offset_Array and indexDataData_array
        /// at least 12, and inno_cpoints and img_formatArr must not be null. Per-file results are
        /// dropped by setting them to null or to a new empty value. has_flags starts true while
        /// has_is_2nd_return starts false.
        /// </summary>
        private void ResetBagMsgData()
        {
            //innovusion bag
            frame_id = 0;
            first3_char = null;
            pointCount = 0L;
            connectionArray = null;
            innovusion_conn_id = 0;
            frame_IDName = "";
            frame_IDName_pic = "";
            innocframepcd = new Draverix.inno_cframe_pcd();
            arrayLength = 0;
            Array.Clear(inno_cpoints, 0, inno_cpoints.Length);
            width = height = 0;
            frame_id_pic = 0;
            texture = null;

            bag_header = new Draverix.bag_header();
            field_name_valueArray = null;
            field_len = 0;
            message_header = new Draverix.message_header();
            connectdata = new Draverix.Connect_data();
            Array.Clear(conn_data_lenArray, 0, 4);
            Array.Clear(time_offset_Array, 0, 12);
            alreadyLen = 0;
            chun_info_Array = null;
            messageLen = 0;
            indexDataheaderArray = null;
            chunk_info_dataCount = 0;
            chunkInfoDataArray = null;
            tempchunkdata = new Draverix.chunk_info_data();
            chunk = new Draverix.Chunk();
            fs_pos = 0L;
            indexDataheader = new Draverix.indexDataHeader();
            timeOffset_len = 0;
            indexDataDataArray = null;
            time1 = 0;
            destimalTime = 0;

            //std_bag
            stdMsg_header_len = 0;
            stdmsg_header = new Draverix.stdMsgs_Header();
            stdmsg_frameidArray = null;
            img_format_len = 0;
            Array.Clear(img_formatArr, 0, img_formatArr.Length);
            pic_format = null;
            imgByteLen = 0;
            imgByteArr = null;
            Array.Clear(indexDataData_array, 0, 12);
            stdMsgsPointFields = null;
            name_array = null;
            field_xyz = null;
            indexNumber = 0;
            stdMsgPoint = new Draverix.stdMsgPoint();
            has_is_2nd_return = false;
            inno_point_pcd = new Draverix.inno_point_pcd();
            has_flags = true;
        }
        /// <summary>
        /// 从PCAP文件中提取出有效的socket数据包
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns>有效的socket提取数据</returns>

        public IEnumerable<byte[]> Pcap_GetBytesFromReadFiles(string FilePath)
        {
            // Field state from any earlier pass is cleared first. In particular canRead goes back
            // to true, which the first loop below needs in order to run at all.
            ResetPcap_GetBytesAttribute();
            int caplen;
            byte[] pcapHeader_24 = new byte[24];
            byte[] packetHeader_16Bytes = new byte[16];
            int snaplen;
            int linkType;
            ushort item_size;
            uint size;
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                // The 24-byte pcap global header holds snaplen at byte 16 and the link type at
                // byte 20.
                fs.Read(pcapHeader_24, 0, 24);
                snaplen = Draverix.Utils.Instance.Inno_BitConvertToint32(pcapHeader_24, 16);
                linkType = Draverix.Utils.Instance.Inno_BitConvertToint32(pcapHeader_24, 20);
                // First pass: scan packet records until one carries a valid header with part 1 or
                // 5/7/9/11, store its frame id in frameID_pcap and clear canRead. If the file ends
                // first, canRead stays true, the second loop never runs and nothing is yielded.
                while (canRead)
                {
                    // A short read is the end of the file.
                    if (fs.Read(packetHeader_16Bytes, 0, 16) < 16)
                    {
                        break;
                    }
                    // Each 16-byte record header stores the captured length at byte 8. Records
                    // longer than the data_pcap buffer are skipped by seeking past them. Records
                    // under 60 bytes are read and dropped, which keeps the stream aligned on the
                    // next record header.
                    caplen = Draverix.Utils.Instance.Inno_BitConvertToint32(packetHeader_16Bytes, 8);
                    if (caplen < 0)
                    {
                        break;
                    }
                    if (caplen > data_pcap.Length)
                    {
                        fs.Seek(caplen, SeekOrigin.Current);
                        continue;
                    }
                    if (caplen < 60)
                    {
                        fs.Read(data_pcap, 0, caplen);
                        continue;
                    }

                    fs.Read(data_pcap, 0, caplen);
                    // The EtherType at bytes 12–13 tells an untagged frame from one carrying an
                    // 802.1Q (0x8100) or 802.1ad (0x88A8) tag. A tag adds 4 bytes, which is why
                    // the tagged branch reads every field 4 bytes later.
                    isVLAN = (data_pcap[12] == 0x81 && data_pcap[13] == 0x00) || (data_pcap[12] == 0x88 && data_pcap[13] == 0xA8);
                    if (!isVLAN)
                    {
                        //检查IPV4 UDP套接文年最后,最后两个字节,一般就是看IP是不是对应
                        {
                            // With a 14-byte Ethernet header and a 20-byte IPv4 header, byte 23 is
                            // the IP protocol field and the UDP payload starts at byte 42.
                            // Relative to the payload, the magic is at 0, the size at 10, the
                            // frame id at 26, the part byte at 38 and the item size at 42.
                            // CanReturnByteArray_Pcap reads a bare payload with this same layout.
                            if (data_pcap[23] != 0x11)//这个是UDP协议 0x06是TCP协议//
                            {
                                continue;
                            }
                            innocommonversion.magic_number = (ushort)(data_pcap[42] | data_pcap[43] << 8);
                            // Only packets whose two-byte magic, stored low byte first, equals
                            // 0x176A go on.
                            if (innocommonversion.magic_number == 0x187B || innocommonversion.magic_number != 0x176A)
                            {
                                continue;
                            }

                            int innopart1 = data_pcap[80];
                            // Parts 6, 8 and 10 are passed over in this search, so the first frame
                            // id comes from a part 1 or part 5/7/9/11 packet.
                            switch (innopart1)
                            {
                                case 06:
                                case 08:
                                case 10:
                                    continue;

                                case 01:
                                    //这个part分支是10打头的4部分的情况//
                                    {
                                        // The 32-bit word at the part byte is shifted right 8,
                                        // which drops the part byte and keeps the next three bytes
                                        // as the item count; bytes 01 02 00 00 give 0x201 >> 8 =
                                        // 2. The packet counts only if its stored size equals 54
                                        // plus count times item size and the count is not zero.
                                        // For example, 2 items of 48 bytes need a size of 150.
                                        itemNunber = (((uint)(data_pcap[80] | (data_pcap[81] << 8) | (data_pcap[82] << 16) | (data_pcap[83] << 24)) >> 8));
                                        item_size = (ushort)(data_pcap[84] | (data_pcap[85] << 8));
                                        size = (uint)(data_pcap[52] | (data_pcap[53] << 8) | (data_pcap[54] << 16) | (data_pcap[55] << 24));
                                        if (size != 54 + itemNunber * item_size || itemNunber == 0)
                                        {
                                            continue;
                                        }
                                        frameID_pcap = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 68);
                                        canRead = false;
                                        continue;
                                    }
                                // These parts use the same check with 70 in place of 54, so 3
                                // items of 16 bytes need a stored size of 118.
                                case 05:
                                case 07:
                                case 09:
                                case 11:
                                    //这个part分支是0部分的情况//
                                    itemNunber = (((uint)(data_pcap[80] | (data_pcap[81] << 8) | (data_pcap[82] << 16) | (data_pcap[83]) << 24)) >> 8);
                                    item_size = (ushort)(data_pcap[84] | (data_pcap[85] << 8));
                                    size = (uint)(data_pcap[52] | (data_pcap[53] << 8) | (data_pcap[54] << 16) | (data_pcap[55] << 24));
                                    if (size != 70 + itemNunber * item_size || itemNunber == 0)
                                        continue;
                                    frameID_pcap = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 68);
                                    canRead = false;
                                    continue;
                            }
                        }//UDP协议//0x11
                    }
                    else
                    {
                        // Tagged frames move the IP protocol byte to 27 and the UDP payload to 46,
                        // so every field sits 4 bytes past its untagged position.
                        if (data_pcap[27] == 0x11)
                        {
                            innocommonversion.magic_number = (ushort)(data_pcap[46] | (data_pcap[47] << 8));
                            if (innocommonversion.magic_number != 0x187B && innocommonversion.magic_number == 0x176A)
                            {
                                int innopart1 = data_pcap[84];
                                switch (innopart1)
                                {
                                    case 06:
                                    case 08:
                                    case 10:
                                        continue;

                                    case 01:
                                        //这个part分支，因为10开头默认传两部分的情况
                                        //彩色
                                        itemNunber = (((uint)(data_pcap[84] | (data_pcap[85] << 8) | (data_pcap[86] << 16) | (data_pcap[87]) << 24)) >> 8);
                                        item_size = (ushort)(data_pcap[88] | (data_pcap[89] << 8));
                                        size = (uint)(data_pcap[56] | (data_pcap[57] << 8) | (data_pcap[58] << 16) | (data_pcap[59] << 24));
                                        if (size != 54 + itemNunber * item_size || itemNunber == 0)
                                            continue;
                                        frameID_pcap = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 46 + 26);
                                        canRead = false;
                                        continue;

                                    case 05:
                                    case 07:
                                    case 09:
                                    case 11:
                                        //这个part分支是彩色的一部分
                                        itemNunber = (((uint)(data_pcap[84] | (data_pcap[85] << 8) | (data_pcap[86] << 16) | (data_pcap[87]) << 24)) >> 8);
                                        item_size = (ushort)(data_pcap[88] | (data_pcap[89] << 8));
                                        size = (uint)(data_pcap[56] | (data_pcap[57] << 8) | (data_pcap[58] << 16) | (data_pcap[59] << 24));
                                        if (size != 70 + itemNunber * item_size || itemNunber == 0)
                                            continue;
                                        frameID_pcap = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 46 + 26);
                                        canRead = false;
                                        continue;
                                }//switch(innopart1) 1 or 0
                            }//magic_number 0x187B//UDP协议//
                        }//data_pcap[27] == 0x11
                        else if (data_pcap[27] == 0x6)
                        {//TCP ppt
                            // TCP branch: the payload is taken to start at byte 70. The magic is
                            // then at 70, the size at 80, the frame id at 96, the part byte at 108
                            // and the item size at 112, the same payload-relative layout as the
                            // UDP branches.
                            innocommonversion.magic_number = (ushort)(data_pcap[44 + 26] | (data_pcap[45 + 26] << 8));
                            if (innocommonversion.magic_number != 0x187B && innocommonversion.magic_number == 0x176A)
                            {
                                int innopart1 = data_pcap[82 + 26];
                                switch (innopart1)
                                {
                                    case 0x06:
                                    case 0x08:
                                    case 0x0A:
                                        continue;

                                    case 0x01:
                                        // 这个part分支是10打头的4部分的情况//
                                        itemNunber = (((uint)(data_pcap[82 + 26] | (data_pcap[83 + 26] << 8) | (data_pcap[84 + 26] << 16) | (data_pcap[85 + 26]) << 24)) >> 8); // 数据帧的格式结构
                                        item_size = (ushort)(data_pcap[86 + 26] | (data_pcap[87 + 26] << 8));
                                        size = (uint)(data_pcap[54 + 26] | (data_pcap[55 + 26] << 8) | (data_pcap[56 + 26] << 16) | (data_pcap[57 + 26] << 24));
                                        if (size != 54 + itemNunber * item_size || itemNunber == 0)
                                        {
                                            continue;
                                        }
                                        frameID_pcap = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 44 + 26 + 26);
                                        canRead = false;
                                        continue;

                                    case 0x05:
                                    case 0x07:
                                    case 0x09:
                                    case 0x0B:
                                        // 这个part分支是0部分的情况//
                                        itemNunber = (((uint)(data_pcap[82 + 26] | (data_pcap[83 + 26] << 8) | (data_pcap[84 + 26] << 16) | (data_pcap[85 + 26]) << 24)) >> 8);
                                        item_size = (ushort)(data_pcap[86 + 26] | (data_pcap[87 + 26] << 8));
                                        size = (uint)(data_pcap[54 + 26] | (data_pcap[55 + 26] << 8) | (data_pcap[56 + 26] << 16) | (data_pcap[57 + 26] << 24));
                                        if (size != 70 + itemNunber * item_size || itemNunber == 0)
                                            continue;
                                        frameID_pcap = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 44 + 26 + 26);
                                        canRead = false;
                                        continue;
                                }
                            }
                        }
                    }

                }

                // itemNunber still holds the last count parsed in the first pass, or 0 after the
                // reset. A count below 2 sets frameID_pcap back to 0 and logs, but the second pass
                // still runs if canRead was cleared.
                if (itemNunber < 2)
                {
                    frameID_pcap = 0;
                    Debug.Log("error");
                }

                // Its own list: the two shared buffers stay as the other pcap readers need them.
                var usefullDataArrList = new List<byte[]>();
                // Second pass, starting at the packet after the one found above: collect copies of
                // parts 10 and 5/7/9/11 and hand them out. For part 10, caplen is written as four
                // little-endian bytes at offsets 8 and 12 of the copy (12 and 16 when tagged).
                // That same array object is added to the list twice, so both entries see the
                // written bytes.
                while (canRead == false)
                {
                    bool valid;
                    byte[] array;
                    // A short read is the end of the file.
                    if (fs.Read(packetHeader_16Bytes, 0, 16) < 16)
                    {
                        break;
                    }
                    caplen = Draverix.Utils.Instance.Inno_BitConvertToint32(packetHeader_16Bytes, 8);
                    if (caplen < 0)
                    {
                        break;
                    }
                    if (caplen > data_pcap.Length)
                    {
                        fs.Seek(caplen, SeekOrigin.Current);
                        continue;
                    }
                    if (caplen < 60)
                    {
                        fs.Read(data_pcap, 0, caplen);
                        continue;
                    }

                    fs.Read(data_pcap, 0, caplen);
                    isVLAN = (data_pcap[12] == 0x81 && data_pcap[13] == 0x00) || (data_pcap[12] == 0x88 && data_pcap[13] == 0xA8);
                    if (!isVLAN)
                    {
                        //检查IPV4 UDP套接文年最后,最后两个字节,一般就是看IP是不是对应
                        if (data_pcap[23] != 0x11)
                        {
                            continue;
                        }
                        innocommonversion.magic_number = (ushort)(data_pcap[42] | data_pcap[43] << 8);
                        valid = innocommonversion.magic_number != 0x187B && innocommonversion.magic_number == 0x176A;
                        if (valid)
                        {
                            int innopart1 = data_pcap[80];
                            switch (innopart1)
                            {
                                case 10:
                                    {
                                        // The copy is sized to caplen, so each yielded array is
                                        // exactly one captured frame and does not change when
                                        // data_pcap is refilled by the next read.
                                        array = new byte[caplen];
                                        Array.Copy(data_pcap, array, caplen);
                                        usefullDataArrList.Add(array);
                                        ConvertHex((uint)caplen).CopyTo(array, 8);
                                        ConvertHex((uint)caplen).CopyTo(array, 12);
                                        usefullDataArrList.Add(array);
                                        break;
                                    }
                                case 11:
                                case 05:
                                case 07:
                                case 09:
                                    array = new byte[caplen];
                                    Array.Copy(data_pcap, array, caplen);
                                    usefullDataArrList.Add(array);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        if (data_pcap[27] == 0x11)
                        {
                            innocommonversion.magic_number = (ushort)(data_pcap[46] | (data_pcap[47] << 8));
                            valid = innocommonversion.magic_number != 0x187B && innocommonversion.magic_number == 0x176A;
                            if (valid)
                            {
                                int innopart1 = data_pcap[84];
                                switch (innopart1)
                                {
                                    case 10:
                                        {
                                            array = new byte[caplen];
                                            Array.Copy(data_pcap, array, caplen);
                                            usefullDataArrList.Add(array);
                                            ConvertHex((uint)caplen).CopyTo(array, 8 + 4);
                                            ConvertHex((uint)caplen).CopyTo(array, 12 + 4);
                                            usefullDataArrList.Add(array);
                                            break;
                                        }
                                    case 11:
                                    case 05:
                                    case 07:
                                    case 09:
                                        array = new byte[caplen];
                                        Array.Copy(data_pcap, array, caplen);
                                        usefullDataArrList.Add(array);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    // If nothing has been collected yet, the next record is read. The list is
                    // never cleared, so once it has one entry, that entry is yielded on every pass
                    // that reaches this point. When a second entry exists, both are yielded and
                    // the method ends.
                    if (usefullDataArrList.Count == 0)
                    {
                        continue;
                    }
                    yield return usefullDataArrList[0];
                    if (usefullDataArrList.Count > 1)
                    {
                        yield return usefullDataArrList[1];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the fields the pcap readers share. It zeroes the first 1200 bytes of the two
        /// usefullDataArrList field buffers and all of data_pcap, sets the line ids to -1, sets
        /// alreadyReadLength to 24 (the size of the pcap global header), and sets canRead, isaHead
        /// and isFirstInnoDataPacket to true. The field list must hold at least two buffers of 1200
        /// bytes or more, or the first two statements throw.
        /// </summary>
        void ResetPcap_GetBytesAttribute()
        {
            ///数据重置//
            Array.Clear(usefullDataArrList[0], 0, 1200);
            Array.Clear(usefullDataArrList[1], 0, 1200);

            ///正常变量重置//
            lineID_1 = lineID_2 = lineID = -1;
            line = 0;
            canRead = true;
            allLength = 0;
            innodatapacket = new Draverix.InnoDataPacket();
            innocommonversion = new Draverix.InnoCommonVersion();
            innocommonheader = new Draverix.InnoCommonHeader();
            realCount = 0;
            anotherRealCount = 0;
            isaHead = true;
            innoDataPacketCount = 0;
            allByteCount = 0;
            alreadyReadLength = 24;
            protocol = string.Empty;
            isFirstInnoDataPacket = true;
            caplen = 0;
            Array.Clear(pcapHeader_24, 0, 24);
            Array.Clear(packetHeader_16Bytes, 0, 16);
            len_16 = 0;
            LANMsg_len = 0;
            BeltarixItemType = 0;
            snaplen = 0;
            linkType = 0;
            itemNunber = 0;
            item_size = 0;
            size = 0;
            line = 0;
            Array.Clear(data_pcap, 0, data_pcap.Length);
            frameID_pcap = preFrameID_pcap = 0;
        }

        /// <summary>
        /// The four bytes of v, lowest first, as a packet stores its sizes and counts.
        /// </summary>
        byte[] ConvertHex(uint v)
        {
            byte[] bytes = new byte[4];
            // BinaryPrimitives writes little-endian whatever the machine's byte order, so 300
            // becomes 2C 01 00 00.
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(bytes, v);
            return bytes;
        }

        /// <summary>
        /// Checks a bare packet payload against the realCount bytes received and returns a copy of
        /// what can be played. The payload has its size at byte 10, the part and count word at 38
        /// and the item size at 42. The size, item_size and itemNunber fields are overwritten as a
        /// side effect. A zero count, or a part other than 1 or 5/7/9/11, gives an empty array.
        /// </summary>
        private byte[] CanReturnByteArray_Pcap(byte[] data, int realCount, int innoItemType)
        {
            switch (innoItemType)
            {
                case 1:
                    //这个part分支是10打头的4部分的情况//
                    size = (uint)(data[10] | (data[11] << 8) | (data[12] << 16) | (data[13] << 24));
                    item_size = (ushort)(data[42] | (data[43] << 8));
                    itemNunber = (((uint)(data[38] | (data[39] << 8) | (data[40] << 16) | (data[41] << 24))) >> 8);
                    byte[] b = new byte[realCount];
                    // A complete part 1 packet is copied as it is. Otherwise it is cut back to its
                    // last whole item, and its size and count fields are rewritten in data itself
                    // before the copy. An item size of 0 with a nonzero count reaches the modulo
                    // below and throws DivideByZeroException.
                    if (realCount == item_size * itemNunber + 54)
                    {
                        Array.Copy(data, b, realCount);
                        return b;
                    }
                    else if (itemNunber == 0)
                    {
                        return new byte[0];
                    }
                    // Trimming example: with realCount 200 and item size 48, (200 − 54) % 48 = 2,
                    // so 198 bytes are kept, holding (198 − 54) / 48 = 3 items.
                    uint targetLength = (uint)(realCount - ((realCount - 54) % item_size));
                    uint targetInnoItemNubmer = (targetLength - 54) / item_size;
                    ConvertHex(targetLength).CopyTo(data, 10);
                    // The count is shifted left 8 to line up with bytes 39–41, and only those
                    // three bytes are copied, so the part byte at 38 is untouched. For 3 items, 3
                    // << 8 gives 00 03 00 00: byte 39 becomes 3 and bytes 40–41 become 0.
                    byte[] countBytes = ConvertHex(targetInnoItemNubmer << 8);
                    data[38 + 1] = countBytes[1];
                    data[38 + 2] = countBytes[2];
                    data[38 + 3] = countBytes[3];
                    b = new byte[targetLength];
                    Array.Copy(data, b, targetLength);
                    return b;

                case 0x05:
                case 0x07:
                case 0x09:
                case 0x0B:
                    //这个part分支是彩色的一部分
                    size = (uint)(data[10] | (data[11] << 8) | (data[12] << 16) | (data[13] << 24));
                    item_size = (ushort)(data[42] | (data[43] << 8));
                    uint itemCount = (((uint)(data[38] | (data[39] << 8) | (data[40] << 16) | (data[41] << 24))) >> 8);
                    b = new byte[realCount];
                    // Parts 5/7/9/11 are returned only when complete. A short packet with a
                    // nonzero count gives a zero-filled array of realCount bytes and its contents
                    // are not copied.
                    if (realCount == item_size * itemCount + 70)
                    {
                        Array.Copy(data, b, realCount);
                        return b;
                    }
                    else if (itemCount == 0)
                    {
                        return new byte[0];
                    }
                    return b;
            }
            return new byte[0];
        }

        /// <summary>
        /// 通过innovusion的bag离线提取点云数据，保存为cframe格式
        /// </summary>
        /// <param name="openfile"></param>
        /// <param name="offset"></param>
        /// <returns name="innocframepcd"></returns>
        public IEnumerable<Draverix.inno_cframe_pcd> Getcframe_Bag(string openfile, long offset, bool flag)
        {
            // Walks a bag file in two stages. First, Bagheader reads the file header, then the
            // loop steps from chunk to chunk, recording in chunk each chunk's position, its
            // chunk-info position and the per-connection message counts. Second, chunk data is
            // read back at the offsets in the chunk info. For each connection whose topic passes
            // the point-cloud filter, one frame is decoded with Innovusion_decode and yielded.
            // offset counts matching frames to pass over first.
            long nChunkPos = 0L;
            int count = 0, frames = 0;
            int hold_count = 1;
            bool bIsFind = false;
            ResetBagMsgData();
            // A missing file, or a bag header for which Bagheader gives a result other than 0,
            // ends the sequence with no frames and no exception.
            if (File.Exists(openfile))
            {
                using (var fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
                {
                    if (Draverix.Utils.Instance.Bagheader(fs, ref bag_header) == 0)
                    {
                        alreadyLen = (uint)fs.Position;
                        // The loop stops 8 bytes short of the end. CanBitConvert on the first 4
                        // bytes decides whether a chunk record starts here. The stream is then
                        // moved back to alreadyLen so that ReadChunk reads the record from its
                        // start.
                        while (alreadyLen < fs.Length - 8)
                        {
                            fs.Read(conn_data_lenArray, 0, 4);
                            //读到Chuck的时候返回成功
                            if (Draverix.Utils.Instance.CanBitConvert(conn_data_lenArray[0], conn_data_lenArray[1], conn_data_lenArray[2], conn_data_lenArray[3]))
                            {
                                ///读取Chunk///
                                fs.Position = alreadyLen;
                                if (Draverix.Utils.Instance.ReadChunk(fs, ref message_header) == 0)
                                {
                                    // Compression and sizes are taken from the first chunk only;
                                    // later chunks just add their positions.
                                    if (chunk.messageLen == 0)
                                    {
                                        chunk.messageLen = message_header.messageLen;
                                        chunk.compression = message_header.compression;
                                        chunk.uncompressedSize = message_header.uncompressedSize;
                                    }
                                    chunk.posOfChun.Add(alreadyLen);

                                    //读取Chuck后的chunk_info如果成功返回报文和time stamp index长度
                                    fs.Position = (long)(alreadyLen + message_header.messageLen + 4);
                                    Draverix.Utils.Instance.ReadChunk_info(fs, ref chun_info_Array);
                                    //计算需要读取的Connect和Message_data数据长度
                                    //循环计算chunk的位置和chunk_info的位置及长度保存

                                    chunk.chunk_infoPos.Add(alreadyLen + message_header.messageLen + 4);
                                    // chuckLen keeps the per-connection message counts from the
                                    // first chunk. For a later chunk, a larger first count
                                    // replaces entry 0 and the old value goes into hold_count;
                                    // otherwise hold_count grows by one.
                                    if (chunk.chuckLen.Count == 0)
                                    {
                                        for (int i = 0; i < chun_info_Array.Length; i++)
                                        {
                                            chunk.chuckLen.Add(chun_info_Array[i].chunk_msg_cnt);
                                        }
                                    }
                                    else
                                    {
                                        if (chunk.chuckLen[0] < chun_info_Array[0].chunk_msg_cnt)
                                        {
                                            hold_count = chunk.chuckLen[0];
                                            chunk.chuckLen[0] = chun_info_Array[0].chunk_msg_cnt;
                                        }
                                        else
                                        {
                                            hold_count++;
                                        }
                                    }

                                    // The next record starts after 4 length bytes, the chunk body,
                                    // and the chunk info: its record block, 12 bytes per message
                                    // and 8 bytes per data entry. For example, messageLen 1000, a
                                    // record block of 30, 2 messages and 1 data entry move
                                    // alreadyLen on by 4 + 1000 + 30 + 24 + 8 = 1066.
                                    alreadyLen = (uint)(alreadyLen + 4 + (ulong)message_header.messageLen + (ulong)chun_info_Array[0].record_Structcount + (ulong)chun_info_Array[0].chunk_msg_cnt * 12 + (ulong)chun_info_Array[0].data_Structcount * 8);
                                }
                                else break;
                            }
                            //没有读到Chunk
                            else
                            {
                                // A record that is not a chunk ends the scan. alreadyLen is moved
                                // by bag_header.index_pos minus 4304 and the stream is placed
                                // there.
                                alreadyLen = (uint)(alreadyLen + bag_header.index_pos - 4304);
                                fs.Position = (long)alreadyLen;
                                break;
                            }
                        }

                        // With one chunk, its messages are played by count. Each chunk data offset
                        // comes from the first chunk-info entry, and the index is entered at
                        // hold_count − 1 entries of 12 bytes past alreadyLen.
                        if (chunk.posOfChun.Count == 1)
                        {
                            fs.Position = (long)(alreadyLen + (ulong)(hold_count - 1) * 12);
                            fs.Read(conn_data_lenArray, 0, 4);
                            messageLen = Draverix.Utils.Instance.Inno_BitConvertToint32(conn_data_lenArray);
                            // Each pass reads 8 time bytes and 4 length bytes from the index, then
                            // jumps to the next chunk offset. count runs up to the first
                            // connection's message count, chuckLen[0].
                            while (count < chunk.chuckLen[0])
                            {
                                fs.Read(time_offset_Array, 0, 8);
                                fs.Read(conn_data_lenArray, 0, 4);
                                nChunkPos = chun_info_Array[0].chunkInfoDataArray[count].ChunkOffset;
                                fs.Position = nChunkPos;
                                Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS("nChunkPos " + nChunkPos + " offset " + offset);
                                Draverix.LogS.Instance.printLog(Draverix.LogS.Sample.Other);
                                //读取chunk
                                Draverix.Utils.Instance.ReadMessage_Data(fs);
                                Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS(Message_Data_array.Length.ToString());
                                Draverix.LogS.Instance.printLog(Draverix.LogS.Sample.Other);
                                connectionArray = Draverix.Utils.Instance.GetConnectiorArray();
                                int i1 = 0;
                                foreach (Draverix.Connection conn in connectionArray)
                                {
                                    Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS("连接的topic " + i1++ + "\n" + conn.topic);
                                    Draverix.LogS.Instance.printLog(Draverix.LogS.Sample.Other);
                                }
                                foreach (Draverix.Connection conn in connectionArray)
                                {
                                    innovusion_conn_id++;
                                    // Substring(0, 3) throws for a topic shorter than three
                                    // characters. A topic matches when it is one of the two full
                                    // names or starts with /in, /Pc or /pc. In the matching
                                    // branch, ++frames < offset breaks out of the connection loop.
                                    // So with offset 3, the first two matching reads are dropped
                                    // and the third is decoded.
                                    first3_char = conn.topic.Substring(0, 3);
                                    //这个topic why condition 决定了默认只有一个 innovusion topic 多了取最后一个 
                                    if (conn.topic == "/lslidar_point_cloud" || conn.topic == "/innovusion_pointcloud" || first3_char == "/in" || first3_char == "/Pc" || first3_char == "/pc")
                                    {
                                        // frames before the start frame (offset) are passed over
                                        if (++frames < offset) break;
                                        //点数据
                                        var packetWaitForDecode = Draverix.Utils.Instance.Innovusion_decode(ref innocframepcd, ref arrayLength);
                                        // The decoded frame's point count, id and point array are
                                        // mirrored into fields. Its name is built from the frame
                                        // id: frame 42 gives innovusion_pointcloudXYZIT_42.
                                        pointCount = innocframepcd.point_size;
                                        frame_id = innocframepcd.frame_id;
                                        inno_cpoints = innocframepcd.points;
                                        frame_IDName = "innovusion_pointcloudXYZIT" + "_" + innocframepcd.frame_id + "";
                                        innocframepcd.name = frame_IDName;
                                        Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS(innocframepcd.frame_id.ToString());
                                        Draverix.LogS.Instance.printLog(Draverix.LogS.Sample.Other);
                                        yield return innocframepcd;
                                        // Once the caller resumes, decoding goes into a new frame
                                        // with room for 250000 points. alreadyLen restarts at 4
                                        // plus the message length read from the index.
                                        innocframepcd = new Draverix.inno_cframe_pcd();
                                        innocframepcd.points = new Draverix.inno_cpoint[250000];
                                        alreadyLen = 0;
                                        alreadyLen += (uint)(4 + messageLen);
                                        Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS(alreadyLen.ToString());
                                        Draverix.LogS.Instance.printLog(Draverix.LogS.Sample.Other);
                                    }
                                    //这个topic why condition 决定了默认只有一个 innovusion topic 多了取最后一个 
                                }//foreach (Draverix.Connection conn in connectionArray)

                                // Before count moves on, the stream returns to the index block:
                                // the chunk-info start plus alreadyLen plus the record block size.
                                fs.Position = chun_info_Array[0].ChunkInfoStartPos + alreadyLen + (long)chun_info_Array[0].record_Structcount;
                                count++;
                            }
                        }
                        else
                        {
                            #region 处理一个bag的情况
                            // With several chunks, the first chunk is played through its own chunk
                            // info here, and chunks 2 onward are played in the loop after it. The
                            // chunk info follows the chunk body and its 4-byte length.
                            fs.Position = (long)(chunk.posOfChun[0] + (ulong)chunk.messageLen + 4);
                            //读取chunkinfo的部分
                            Draverix.Utils.Instance.ReadChunk_info(fs, ref chun_info_Array);
                            // chunkInfoDataArray keeps the entries from an earlier call unless
                            // QuedingArrayCompare finds them different from the ones just read.
                            if (this.chunkInfoDataArray == null || !Draverix.Utils.QuedingArrayCompare(this.chun_info_Array[0].chunkInfoDataArray, this.chunkInfoDataArray))
                                this.chunkInfoDataArray = this.chun_info_Array[0].chunkInfoDataArray;
                            byte[] null_index = new byte[message_data_index.Count];
                            // message_data_index gets one start position per message, each
                            // record_Structcount after the one before it.
                            for (int i = 0; i < chun_info_Array[0].chunk_msg_cnt; i++)
                            {
                                message_data_index[i] = alreadyLen;
                                alreadyLen += chun_info_Array[0].record_Structcount;
                            }
                            alreadyLen += (uint)(chun_info_Array[0].record_Structcount * chun_info_Array[0].chunk_msg_cnt);
                            // indexDataheaderArray is replaced when it is absent or differs. When
                            // it matches, chunk_info_dataCount grows by the entry count. If the
                            // entries themselves changed, the last old entry is kept in
                            // tempchunkdata before the new array is taken.
                            if (this.indexDataheaderArray == null || !Draverix.Utils.QuedingArrayCompare(this.indexDataheaderArray[0].dataArray, chun_info_Array[0].indexDataHeaderArray[0].dataArray))
                                this.indexDataheaderArray = chun_info_Array[0].indexDataHeaderArray;
                            else if (chunkInfoDataArray != null)
                            {
                                if (Draverix.Utils.QuedingArrayCompare(chunkInfoDataArray, chun_info_Array[0].chunkInfoDataArray))
                                {
                                    chunk_info_dataCount += chun_info_Array[0].chunkInfoDataArray.Length;
                                }
                                else
                                {
                                    chunk_info_dataCount += chun_info_Array[0].chunkInfoDataArray.Length;
                                    tempchunkdata = chunkInfoDataArray[chunkInfoDataArray.Length - 1];
                                    chunkInfoDataArray = chun_info_Array[0].chunkInfoDataArray;
                                }
                            }
                            else Debug.LogError("未定义处理逻辑");
                            // alreadyLen moves past the 8-byte data entries, and nChunkPos is set
                            // to the current position plus 8 bytes per message.
                            alreadyLen += chun_info_Array[0].data_Structcount * 8;
                            nChunkPos = fs.Position + chun_info_Array[0].chunk_msg_cnt * 8;
                            fs.Position = (long)alreadyLen;
                            // For each chunk-info entry, the chunk at its offset is read and every
                            // matching connection can yield a frame. Here only inno_cpoints and
                            // the frame name are mirrored into fields.
                            foreach (Draverix.chunk_info_data item in chunkInfoDataArray)
                            {
                                if (!bIsFind)
                                {
                                    fs.Jp_Read(conn_data_lenArray, 0, 4);
                                    fs.Position = item.ChunkOffset;
                                    //读取chunk
                                    Draverix.Utils.Instance.ReadMessage_Data(fs);
                                    connectionArray = Draverix.Utils.Instance.GetConnectiorArray();
                                    foreach (Draverix.Connection conn in connectionArray)
                                    {
                                        innovusion_conn_id++;
                                        first3_char = conn.topic.Substring(0, 3);
                                        //这个topic why condition 决定了默认只有一个 innovusion topic 多了取最后一个 
                                        if (conn.topic == "/lslidar_point_cloud" || conn.topic == "/innovusion_pointcloud" || first3_char == "/in" || first3_char == "/Pc" || first3_char == "/pc")
                                        {
                                            if (++frames < offset) break;
                                            //点数据
                                            var packetWaitForDecode = Draverix.Utils.Instance.Innovusion_decode(ref innocframepcd, ref arrayLength);
                                            inno_cpoints = innocframepcd.points;
                                            frame_IDName = "innovusion_pointcloudXYZIT" + "_" + innocframepcd.frame_id + "";
                                            innocframepcd.name = frame_IDName;
                                            yield return innocframepcd;
                                            innocframepcd = new Draverix.inno_cframe_pcd();
                                            innocframepcd.points = new Draverix.inno_cpoint[250000];
                                        }//这个topic why condition 决定了默认只有一个 innovusion topic 多了取最后一个 
                                    }//foreach (Draverix.Connection conn in connectionArray)
                                }
                                else
                                {
                                    Array.Clear(Message_Data_array, 0, Message_Data_array.Length);
                                    Array.Clear(conn_data_lenArray, 0, conn_data_lenArray.Length);
                                    break;
                                }
                            }//foreach (Draverix.chunk_info_data item in chunkInfoDataArray)
                            #endregion

                            #region 处理多个bag的情况
                            // Chunks 2 and later: i − 1 indexes chunk_infoPos, so the loop covers
                            // entries 1 through Count − 1. Each chunk-info entry yields at most
                            // one frame, because every yield is followed by break.
                            for (int i = 2; i < chunk.posOfChun.Count + 1; i++)
                            {
                                //指针 (chunk i - 1; the first chunk was played above)
                                fs.Position = chunk.chunk_infoPos[i - 1];
                                Draverix.Utils.Instance.ReadChunk_info(fs, ref chun_info_Array);
                                nChunkPos = fs.Position;
                                fs.Position = (long)alreadyLen;

                                foreach (Draverix.chunk_info_data item in chun_info_Array[0].chunkInfoDataArray)
                                {
                                    fs.Jp_Read(conn_data_lenArray, 0, 4);
                                    // Four length bytes at nChunkPos + alreadyLen + 1 + the
                                    // entry's chunk offset are read into messageLen before the
                                    // chunk itself is read from ChunkOffset.
                                    fs.Position = (nChunkPos + (long)alreadyLen + 1 + item.ChunkOffset);//数据读的慢是由于fs.Position
                                    fs.Jp_Read(conn_data_lenArray, 0, 4);
                                    messageLen = Draverix.Utils.Instance.Inno_BitConvertToint32(conn_data_lenArray);
                                    //读取chunk
                                    if (message_data_index.Count != 0)
                                    {
                                        // The chunk is read only while message_data_index has
                                        // entries; an empty one ends the entry loop for this
                                        // chunk.
                                        fs.Position = item.ChunkOffset;
                                        //读取chunk
                                        Draverix.Utils.Instance.ReadMessage_Data(fs);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    connectionArray = Draverix.Utils.Instance.GetConnectiorArray();
                                    foreach (Draverix.Connection conn in connectionArray)
                                    {
                                        innovusion_conn_id++;
                                        first3_char = conn.topic.Substring(0, 3);

                                        //这个topic why condition 决定了默认只有一个 innovusion topic 多了取最后一个 
                                        if (conn.topic == "/lslidar_point_cloud" || conn.topic == "/innovusion_pointcloud"
                                            || first3_char == "/in" || first3_char == "/Pc" || first3_char == "/pc")
                                        {
                                            if (++frames < offset) break;
                                            //点数据
                                            var packetWaitForDecode = Draverix.Utils.Instance.Innovusion_decode(ref innocframepcd, ref arrayLength);
                                            pointCount = innocframepcd.point_size;
                                            frame_id = innocframepcd.frame_id;
                                            inno_cpoints = innocframepcd.points;
                                            frame_IDName = "innovusion_pointcloudXYZIT" + "_" + innocframepcd.frame_id + "";
                                            innocframepcd.name = frame_IDName;
                                            yield return innocframepcd;
                                            innocframepcd = new Draverix.inno_cframe_pcd();
                                            innocframepcd.points = new Draverix.inno_cpoint[250000];
                                            Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS("帧id ：" + frame_id);
                                            Draverix.LogS.Instance.Group(Draverix.LogS.Sample.Other, 1).AddS("frame_id_pic" + "arrayLength" + arrayLength);
                                            Draverix.LogS.Instance.printLog(Draverix.LogS.Sample.Other);

                                            //读取一个bag之后的处理
                                            fs.Position = (chun_info_Array[0].ChunkInfoStartPos + alreadyLen);
                                            break;
                                        }//这个topic why condition 决定了默认只有一个 innovusion topic 多了取最后一个 
                                    }//foreach (Draverix.Connection conn in connectionArray)
                                }//foreach (Draverix.chunk_info_data item in chunkInfoDataArray)
                            }
                            #endregion

                        }
                    }
                }//using (var fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))

            }//if (File.Exists(openfile))
        }//public IEnumerable<Draverix.inno_cframe_pcd> Getcframe_Bag()

        /// <summary>
        /// Frames of a PCD file (DATA ascii or binary), grouped by frame_id. offset is what
        /// GetIDPPCDStartIndex gives: for binary data the byte past the DATA line to start at, for
        /// ascii data the first frame id to play.
        /// </summary>
        public IEnumerable<Draverix.inno_cframe_pcd> Getcframe_Pcd(string openfile, long offset)
        {
            // The header is read byte by byte up to each newline rather than through a
            // StreamReader, so after the loop the stream sits exactly on the first data byte. A
            // StreamReader buffers ahead, which would lose that position for the binary branch.
            using (var fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                // Header lines up to DATA, by their keyword.
                var header = new Dictionary<string, string[]>();
                string line = "";
                while (!line.ToUpper().StartsWith("DATA") && fs.Position < fs.Length)
                {
                    var bytes = new List<byte>();
                    for (int b = fs.ReadByte(); b != '\n' && b != -1; b = fs.ReadByte()) bytes.Add((byte)b);
                    line = System.Text.Encoding.ASCII.GetString(bytes.ToArray()).Trim();
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Each line is stored under its upper-cased first word, with the remaining
                    // words as values, so "FIELDS x y z" becomes FIELDS → [x, y, z]. A repeated
                    // keyword keeps its last line, and one-word lines are dropped. FIELDS, COUNT
                    // and DATA must appear, and SIZE and TYPE too for binary data, or the lookups
                    // below throw KeyNotFoundException.
                    if (words.Length > 1) header[words[0].ToUpper()] = words[1..];
                }
                string[] names = header["FIELDS"], counts = header["COUNT"];
                if (header["DATA"][0].ToLower() == "ascii")
                {
                    // A field of COUNT n takes n columns; its first one is read.
                    var columns = names.SelectMany((n, i) => Enumerable.Range(0, int.Parse(counts[i])).Select(k => k == 0 ? n : "")).ToArray();
                    foreach (var cframe in PointsToFrames(TextPoints(new StreamReader(fs), columns, ' '), offset)) yield return cframe;
                }
                else
                {
                    // For binary data, offset is a byte count from GetIDPPCDStartIndex. The reader
                    // skips that far past the DATA line and passes firstId 0 to PointsToFrames.
                    fs.Position += offset;
                    foreach (var cframe in PointsToFrames(BinaryPoints(fs, names, header["SIZE"], header["TYPE"], counts), 0)) yield return cframe;
                }
            }
        }

        /// <summary>
        /// Points of the binary PCD records from the stream's position to its end.
        /// </summary>
        IEnumerable<Draverix.inno_point_pcd> BinaryPoints(Stream fs, string[] names, string[] sizes, string[] types, string[] counts)
        {
            // Byte position of each field in a record; the last entry is the record size.
            int[] at = new int[names.Length + 1];
            // at holds prefix sums of SIZE × COUNT. SIZE 4 4 4 8 with COUNT 1 1 1 1 gives 0, 4, 8,
            // 12, 20, which is a 20-byte record.
            for (int i = 0; i < names.Length; i++) at[i + 1] = at[i] + int.Parse(sizes[i]) * int.Parse(counts[i]);
            byte[] record = new byte[at[names.Length]];
            // With throwOnEndOfStream false, ReadAtLeast returns fewer bytes at the end of the
            // stream, so a trailing partial record is dropped and the sequence ends.
            while (fs.ReadAtLeast(record, record.Length, false) == record.Length)
            {
                var point = new Draverix.inno_point_pcd();
                // Each field is decoded from its start position at[i] with its TYPE and the size
                // of one element.
                for (int i = 0; i < names.Length; i++) point = Draverix.Utils.SetPcdField(point, names[i], Draverix.Utils.PcdValue(record, at[i], types[i], int.Parse(sizes[i])));
                yield return point;
            }
        }

        /// <summary>
        /// Points of the text rows, one a line, in columns named by names and split at separator.
        /// </summary>
        IEnumerable<Draverix.inno_point_pcd> TextPoints(TextReader reader, string[] names, char separator)
        {
            for (string row = reader.ReadLine(); row != null; row = reader.ReadLine())
            {
                // Repeated separators count as one and blank lines are skipped. Values beyond the
                // named columns are ignored, and missing ones leave the point's other fields at
                // their defaults. Values are parsed with the invariant culture, so '.' is the
                // decimal mark; a non-numeric value throws FormatException.
                string[] values = row.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 0) continue;
                var point = new Draverix.inno_point_pcd();
                for (int i = 0; i < values.Length && i < names.Length; i++) point = Draverix.Utils.SetPcdField(point, names[i], double.Parse(values[i], System.Globalization.CultureInfo.InvariantCulture));
                yield return point;
            }
        }

        /// <summary>
        /// One frame per run of points with the same frame_id, from the first point whose frame_id
        /// is at least firstId. A frame's time is its first point's timestamp (seconds); without
        /// one, frames are 0.1 s apart, the player's usual pace.
        /// </summary>
        IEnumerable<Draverix.inno_cframe_pcd> PointsToFrames(IEnumerable<Draverix.inno_point_pcd> points, long firstId)
        {
            var frame = new List<Draverix.inno_point_pcd>();
            int count = 0;
            // Frame() copies the buffered run with ToArray, so clearing frame afterwards does not
            // change frames already yielded. count advances only when a frame has no start time,
            // so three such frames get 0.1, 0.2 and 0.3.
            Draverix.inno_cframe_pcd Frame() => new Draverix.inno_cframe_pcd { frame_id = frame[0].frame_id, item_number = (uint)frame.Count, pcd_cpoints = frame.ToArray(), ts_us_start = frame[0].ts_us_start != 0 ? frame[0].ts_us_start : ++count / 10d };
            // Points below firstId are dropped wherever they appear. Grouping is by consecutive
            // runs only: the ids 5, 5, 6, 5 give three frames, two of them with id 5.
            foreach (var point in points.Where(p => p.frame_id >= firstId))
            {
                if (frame.Count > 0 && point.frame_id != frame[0].frame_id)
                {
                    yield return Frame();
                    frame.Clear();
                }
                frame.Add(point);
            }
            // The last run has no following id change to flush it, so it is flushed here. An input
            // with no points gives no frames.
            if (frame.Count > 0) yield return Frame();
        }

        /// <summary>
        /// Frames of a text CSV file whose first line names the columns, grouped by frame_id, from
        /// frame id offset (as GetIDPCSVStartIndex gives it).
        /// </summary>
        public IEnumerable<Draverix.inno_cframe_pcd> Getcframe_CSV(string openfile, long offset)
        {
            using (var sr = new StreamReader(openfile))
            {
                // The first line gives the column names, split at commas. An empty file gives a
                // null first line, and the Split call then throws.
                foreach (var cframe in PointsToFrames(TextPoints(sr, sr.ReadLine().Split(','), ','), offset)) yield return cframe;
            }
        }
        /// <summary>
        /// 通过frame_id不为0的帧开始，不需要序列化点云数据
        /// </summary>
        /// <param name="openfile"></param>
        /// <param name="frameidx"></param>
        public long GetIDPStartIndex(string openfile, int frameidx, int framecount)
        {
            // Returns the byte offset of the first packet of frame number frameidx (1-based, with
            // 0 treated as 1). The file holds packets laid end to end, each starting with a header
            // that stores the packet size at byte 10 and the frame id at byte 26. The target id is
            // the first packet's frame id plus frameidx − 1, so first id 100 and frameidx 3 give
            // 102.
            long startindex = 0;
            byte[] data = new byte[24000];
            if (frameidx != 0)
            {
                frameidx = frameidx - 1;
            }
            byte[] _buffer = new byte[54];
            long seek = 0;
            int pt_sz = 0;
            int frame_id = 0;
            int realFrameid = 0;
            using (var fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                // Files under 2400 bytes are walked packet by packet from the start, adding each
                // size to startindex. If the file ends first, the end offset reached is returned.
                if (fs.Length < 2400)
                {
                    do
                    {
                        // Past the last packet the frame is not in the file: its end is returned.
                        if (fs.Read(_buffer, 0, 54) < 54)
                            return startindex;
                        pt_sz = (int)Draverix.Utils.Instance.Inno_BitConvertToUint32(_buffer, 10);
                        frame_id = (int)Draverix.Utils.Instance.Inno_BitConvertToUint64(_buffer, 26);
                        if (realFrameid == 0)
                            realFrameid = frame_id + frameidx;
                        startindex = startindex + pt_sz;
                        fs.Seek(startindex, SeekOrigin.Begin);
                        if (frame_id == realFrameid)
                            return startindex - pt_sz;
                    } while (true);
                }
                else
                {
                    //粗略对心要找到 frame id 的位置
                    seek = (frameidx * fs.Length) / framecount;
                    // The first header, at offset 0, fixes the target id. A file no longer than
                    // that first packet gives 0.
                    fs.Read(_buffer, 0, 54);
                    pt_sz = (int)Draverix.Utils.Instance.Inno_BitConvertToUint32(_buffer, 10);
                    if (fs.Length <= pt_sz)
                    {
                        return 0;
                    }
                    frame_id = (int)Draverix.Utils.Instance.Inno_BitConvertToUint64(_buffer, 26);
                    if (realFrameid == 0)
                        realFrameid = frame_id + frameidx;

                    bool searchAgain;
                    do
                    {
                        searchAgain = false;
                        fs.Seek(seek, SeekOrigin.Begin);
                        // Each pass reads a 24000-byte window. Clearing it first stops bytes of an
                        // earlier window from passing as a header when a read near the end returns
                        // less.
                        Array.Clear(data, 0, data.Length);
                        fs.Read(data, 0, 24000);
                        for (int indexA = 0; indexA < data.Length - 1; indexA++)
                        {
                            // A header is found by the bytes 6A 17, the value 0x176A stored low
                            // byte first, followed by either 02 01 or 01 02.
                            if (data[indexA] == 0x6A && data[indexA + 1] == 0x17)
                            {
                                // A header that the window's end cuts is read again from its start.
                                if (indexA > data.Length - 34)
                                {
                                    // A header is read up to its frame id at +26..+33, 34 bytes in
                                    // all. A header that starts in the window's last 33 bytes
                                    // therefore restarts the window at that header.
                                    seek = seek + indexA;
                                    searchAgain = true;
                                    break;
                                }
                                if ((data[indexA + 2] == 0x02 && data[indexA + 3] == 0x01) || (data[indexA + 2] == 0x01 && data[indexA + 3] == 0x02))
                                {
                                    frame_id = (int)Draverix.Utils.Instance.Inno_BitConvertToUint64(data, indexA + 26);
                                    pt_sz = (int)Draverix.Utils.Instance.Inno_BitConvertToUint32(data, indexA + 10);
                                    // The frame is earlier than the target: skip this packet and
                                    // walk forward header by header until the target id, returning
                                    // that header's offset, or the end offset if the file runs
                                    // out.
                                    if (frame_id < realFrameid)
                                    {
                                        //frame_id比实际得到的小
                                        seek = seek + pt_sz;
                                        seek = seek + indexA;
                                        fs.Seek(seek, SeekOrigin.Begin);
                                        while (true)
                                        {
                                            // Past the last packet: the file's end.
                                            if (fs.Read(_buffer, 0, 54) < 54)
                                                return seek;
                                            pt_sz = (int)Draverix.Utils.Instance.Inno_BitConvertToUint32(_buffer, 10);
                                            frame_id = (int)Draverix.Utils.Instance.Inno_BitConvertToUint64(_buffer, 26);
                                            if (frame_id == realFrameid)
                                            {
                                                return seek;
                                            }
                                            else
                                            {
                                                seek = seek + pt_sz;
                                                fs.Seek(seek, SeekOrigin.Begin);
                                            }
                                        }
                                    }
                                    // The frame is later than the target: move the window 24000
                                    // bytes back, not below 0, and scan again.
                                    if (frame_id > realFrameid)
                                    {
                                        //frame_id比实际得到的大
                                        seek = seek - 24000;
                                        if (seek <= 0)
                                        {
                                            seek = 0;
                                        }
                                        searchAgain = true;
                                        break;
                                    }
                                    // The frame matches but may not be its first packet, since
                                    // earlier packets can belong to the same frame. The window
                                    // steps back until a smaller id is met, and the forward walk
                                    // then lands on the frame's first packet.
                                    if (frame_id == realFrameid)
                                    {
                                        // At the file start this header is the frame's first packet.
                                        if (seek == 0)
                                            return indexA;
                                        seek = Math.Max(seek - 24000, 0);
                                        searchAgain = true;
                                        break;
                                    }
                                }
                            }
                        }//indexA循环
                    } while (searchAgain);
                }
            }
            // Reached when a window holds no usable header; startindex is then still 0.
            return startindex;
        }
        public long GetIDPPCAPStartIndex(string openfile, int frameidx, int framecount)
        {
            // Returns the frame id to start at rather than a byte offset: the first valid packet's
            // frame id plus frameidx − 1, or -1 when frameidx exceeds framecount. First id 500 and
            // frameidx 3 give 502. If no valid packet is found, frameid stays 0 and the result is
            // frameidx − 1.
            long offset = -1;
            ulong frameid = 0;
            bool isFind = true;
            Draverix.InnoCommonVersion innocommonversion = new Draverix.InnoCommonVersion();
            using (var fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                byte[] pcapHeader_24 = new byte[24];
                fs.Read(pcapHeader_24, 0, 24);
                int snaplen = Draverix.Utils.Instance.Inno_BitConvertToint32(pcapHeader_24, 16);
                int linkType = Draverix.Utils.Instance.Inno_BitConvertToint32(pcapHeader_24, 20);

                byte[] packetHeader_16Bytes = new byte[16];
                var advancedByte = 0;
                // Link type 1 is Ethernet and is handled like the first pass of
                // Pcap_GetBytesFromReadFiles. Link type 113 is Linux cooked capture, whose 16-byte
                // header shifts every field 2 bytes later than Ethernet. Any other link type finds
                // nothing.
                if (linkType == 1)//以太网协议栈
                {
                    while (isFind)
                    {
                        // A short read is the end of the file.
                        if (fs.Read(packetHeader_16Bytes, 0, 16) < 16)
                        {
                            break;
                        }
                        // The same record guards as in Pcap_GetBytesFromReadFiles apply: stop on a
                        // short header or a negative length, seek past oversized records, and read
                        // and drop records under 60 bytes.
                        int caplen = Draverix.Utils.Instance.Inno_BitConvertToint32(packetHeader_16Bytes, 8);
                        if (caplen < 0)
                        {
                            break;
                        }
                        if (caplen > data_pcap.Length)
                        {
                            fs.Seek(caplen, SeekOrigin.Current);
                            continue;
                        }
                        if (caplen < 60)
                        {
                            fs.Read(data_pcap, 0, caplen);
                            continue;
                        }

                        fs.Read(data_pcap, 0, caplen);
                        isVLAN = (data_pcap[12] == 0x81 && data_pcap[13] == 0x00) || (data_pcap[12] == 0x88 && data_pcap[13] == 0xA8);
                        if (!isVLAN)
                        {
                            //检查IPV4 UDP套接文年最后,最后两个字节,一般就是看IP是不是对应
                            if (data_pcap[23] != 0x11)
                            {
                                continue;
                            }
                            innocommonversion.magic_number = (ushort)(data_pcap[42] | data_pcap[43] << 8);
                            // Here too only magic 0x176A passes.
                            if (innocommonversion.magic_number == 0x186B || innocommonversion.magic_number != 0x176A)
                            {
                                continue;
                            }

                            int innopart1 = data_pcap[80];
                            switch (innopart1)
                            {
                                case 06:
                                case 08:
                                case 10:
                                    continue;

                                case 01:
                                    //这个part分支是10打头的4部分的情况//
                                    {
                                        itemNunber = (((uint)(data_pcap[80] | (data_pcap[81] << 8) | (data_pcap[82] << 16) | (data_pcap[83]) << 24)) >> 8);
                                        item_size = (ushort)(data_pcap[84] | (data_pcap[85] << 8));
                                        size = (uint)(data_pcap[52] | (data_pcap[53] << 8) | (data_pcap[54] << 16) | (data_pcap[55] << 24));
                                        if (size != 54 + itemNunber * item_size || itemNunber == 0)
                                            continue;
                                        frameid = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 68);
                                        isFind = false;
                                        continue;
                                    }

                                case 05:
                                case 07:
                                case 09:
                                case 11:
                                    //这个part分支是0部分的情况//
                                    itemNunber = (((uint)(data_pcap[80] | (data_pcap[81] << 8) | (data_pcap[82] << 16) | (data_pcap[83]) << 24)) >> 8);
                                    item_size = (ushort)(data_pcap[84] | (data_pcap[85] << 8));
                                    size = (uint)(data_pcap[52] | (data_pcap[53] << 8) | (data_pcap[54] << 16) | (data_pcap[55] << 24));
                                    if (size != 70 + itemNunber * item_size || itemNunber == 0)
                                        continue;
                                    frameid = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 68);
                                    isFind = false;
                                    continue;
                            }
                        }
                        else
                        {
                            if (data_pcap[27] == 0x11)
                            {
                                innocommonversion.magic_number = (ushort)(data_pcap[46] | (data_pcap[47] << 8));
                                if (innocommonversion.magic_number != 0x186B && innocommonversion.magic_number == 0x176A)
                                {
                                    int innopart1 = data_pcap[84];
                                    switch (innopart1)
                                    {
                                        case 06:
                                        case 08:
                                        case 10:
                                            continue;

                                        case 01:

                                            itemNunber = (((uint)(data_pcap[84] | (data_pcap[85] << 8) | (data_pcap[86] << 16) | (data_pcap[87]) << 24)) >> 8);
                                            item_size = (ushort)(data_pcap[88] | (data_pcap[89] << 8));
                                            size = (uint)(data_pcap[56] | (data_pcap[57] << 8) | (data_pcap[58] << 16) | (data_pcap[59] << 24));
                                            if (size != 54 + itemNunber * item_size || itemNunber == 0)
                                                continue;
                                            frameid = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 46 + 26);
                                            isFind = false;
                                            continue;

                                        case 05:
                                        case 07:
                                        case 09:
                                        case 11:
                                            itemNunber = (((uint)(data_pcap[84] | (data_pcap[85] << 8) | (data_pcap[86] << 16) | (data_pcap[87]) << 24)) >> 8);
                                            item_size = (ushort)(data_pcap[88] | (data_pcap[89] << 8));
                                            size = (uint)(data_pcap[56] | (data_pcap[57] << 8) | (data_pcap[58] << 16) | (data_pcap[59] << 24));
                                            if (size != 70 + itemNunber * item_size || itemNunber == 0)
                                                continue;
                                            frameid = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, 46 + 26);
                                            isFind = false;
                                            continue;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (linkType == 113)
                {
                    while (isFind)
                    {
                        // A short read is the end of the file.
                        if (fs.Read(packetHeader_16Bytes, 0, 16) < 16)
                        {
                            break;
                        }
                        int caplen = Draverix.Utils.Instance.Inno_BitConvertToint32(packetHeader_16Bytes, 8);
                        if (caplen < 0)
                        {
                            break;
                        }
                        if (caplen > data_pcap.Length)
                        {
                            fs.Seek(caplen, SeekOrigin.Current);
                            continue;
                        }
                        if (caplen < 60)
                        {
                            fs.Read(data_pcap, 0, caplen);
                            continue;
                        }

                        fs.Read(data_pcap, 0, caplen);
                        // The cooked header stores the protocol type at bytes 14–15. 0x0800 is
                        // untagged IPv4, with the IP protocol byte at 25. 0x8100 adds a 4-byte
                        // VLAN tag, putting the protocol byte at 29. Any other type leaves
                        // advancedByte unchanged and skips the UDP check.
                        if (data_pcap[14] == 0x08 && data_pcap[15] == 0x00)
                        {
                            advancedByte = 0;
                            if (data_pcap[25] != 0x11)
                            {
                                continue;
                            }
                        }
                        else if (data_pcap[14] == 0x81 && data_pcap[15] == 0x00)
                        {
                            advancedByte = 4;
                            if (data_pcap[29] != 0x11)
                            {
                                continue;
                            }
                        }
                        // With advancedByte 0, the UDP payload starts at 44 (16 + 20 + 8), so the
                        // part byte is at 82, the size at 54 and the frame id at 70.
                        innocommonversion.magic_number = (ushort)(data_pcap[44 + advancedByte] | data_pcap[45 + advancedByte] << 8);
                        if (innocommonversion.magic_number != 0x186B && innocommonversion.magic_number == 0x176A)
                        {
                            int innopart1 = data_pcap[82 + advancedByte];
                            switch (innopart1)
                            {
                                case 06:
                                case 08:
                                case 10:
                                    continue;

                                case 01:

                                    itemNunber = (((uint)(data_pcap[82 + advancedByte] | (data_pcap[83 + advancedByte] << 8) | (data_pcap[84 + advancedByte] << 16) | (data_pcap[85 + advancedByte]) << 24)) >> 8);
                                    item_size = (ushort)(data_pcap[86 + advancedByte] | (data_pcap[87 + advancedByte] << 8));
                                    size = (uint)(data_pcap[54 + advancedByte] | (data_pcap[55 + advancedByte] << 8) | (data_pcap[56 + advancedByte] << 16) | (data_pcap[57 + advancedByte] << 24));
                                    if (size != 54 + itemNunber * item_size || itemNunber == 0)
                                        continue;
                                    frameid = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, (44 + advancedByte) + 26);
                                    isFind = false;
                                    continue;

                                case 05:
                                case 07:
                                case 09:
                                case 11:
                                    itemNunber = (((uint)(data_pcap[82 + advancedByte] | (data_pcap[83 + advancedByte] << 8) | (data_pcap[84 + advancedByte] << 16) | (data_pcap[85 + advancedByte]) << 24)) >> 8);
                                    item_size = (ushort)(data_pcap[86 + advancedByte] | (data_pcap[87 + advancedByte] << 8));
                                    size = (uint)(data_pcap[54 + advancedByte] | (data_pcap[55 + advancedByte] << 8) | (data_pcap[56 + advancedByte] << 16) | (data_pcap[57 + advancedByte] << 24));
                                    if (size != 70 + itemNunber * item_size || itemNunber == 0)
                                        continue;
                                    frameid = Draverix.Utils.Instance.Inno_BitConvertToUint64(data_pcap, (44 + advancedByte) + 26);
                                    isFind = false;
                                    continue;
                            }
                        }
                    }
                }
            }//using

            if (frameidx <= framecount)
                offset = (long)(frameid) + frameidx - 1;

            return offset;
        }

        public long GetIDPPCDStartIndex(string openfile, int frameidx, int framecount)
        {
            // For binary PCD data, returns the byte offset of the first record of frame frameidx,
            // counted from the first data byte. For ascii data, returns the first frame id to
            // play. Both are passed to Getcframe_Pcd as its offset.
            long nextOrigin = 0;
            int _length = 0;
            int lineLength = 0;
            using (StreamReader sr = new StreamReader(openfile))
            {
                using (var fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
                {
                    string[] fields_name = new string[0];
                    string[] size_val = new string[0];
                    string[] type_array = new string[0];
                    string[] count_array = new string[0];
                    string strRead = "";
                    int pt_sz = 0;
                    int positonIndex = 0;
                    bool isASCII = false;
                    int index_frame_id = 0;
                    int f;
                    Draverix.pcdElementIndex pcdElementIndex = new Draverix.pcdElementIndex();
                    // The first 10000 raw bytes are kept so each line's terminator can be
                    // measured, because ReadLine drops it: _length adds 2 for CR LF or 1 for LF.
                    // "VERSION 0.7" followed by LF adds 12. The header must fit within those 10000
                    // bytes and must contain a DATA line.
                    byte[] headerBytes = new byte[10000];
                    fs.Read(headerBytes, 0, 10000);
                    fs.Seek(0, SeekOrigin.Begin);
                    while (!strRead.ToUpper().StartsWith("DATA"))
                    {
                        strRead = sr.ReadLine();
                        _length += strRead.Length;
                        lineLength++;
                        if (headerBytes[_length] == 13 && headerBytes[_length + 1] == 10)
                        {
                            _length += 2;
                        }
                        else if (headerBytes[_length] == 10)
                        {
                            _length++;
                        }
                        if (strRead.ToUpper().Contains("FIELDS"))
                        {
                            // The split keeps the keyword FIELDS at index 0, so frame_id's field
                            // index is its position minus 1. It is -1 when there is no frame_id
                            // field.
                            fields_name = strRead.Split(' ');
                            if (fields_name.Contains("frame_id"))
                            {
                                index_frame_id = Array.IndexOf(fields_name, "frame_id") - 1;
                            }
                            else
                            {
                                index_frame_id = -1;
                            }
                        }
                        else if (strRead.ToUpper().Contains("SIZE"))
                        {
                            // SIZE, TYPE and COUNT also keep their keyword at index 0, which is
                            // why the size loop starts at 1. Lines are matched with Contains, so
                            // the checks run in this order and the first keyword found in a line
                            // wins.
                            size_val = strRead.Trim().Split();
                        }
                        else if (strRead.ToUpper().Contains("TYPE"))
                        {
                            type_array = strRead.Trim().Split();
                        }
                        else if (strRead.ToUpper().Contains("COUNT"))
                        {
                            count_array = strRead.Trim().Split();
                        }
                        else if (strRead.ToUpper().Contains("POINTS"))
                        {
                            // A POINTS count of 0 returns 0 at once.
                            f = int.Parse(strRead.Trim().Split(' ')[1]);
                            if (f == 0)
                            {
                                nextOrigin = 0;
                                return nextOrigin;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (strRead.ToUpper().Contains("DATA") && !strRead.ToUpper().Contains("#"))
                        {
                            string[] ss = strRead.Split(' ');
                            if (ss[1].ToUpper() == "ASCII")
                            {
                                isASCII = true;
                            }
                            else
                            {
                                isASCII = false;
                            }
                        }
                    }//while

                    // pt_sz becomes the record size and positonIndex the byte offset of frame_id
                    // within it. FIELDS x y z frame_id with SIZE 4 4 4 4 and COUNT 1 1 1 1 gives a
                    // 16-byte record with frame_id at 12.
                    int[] intSize = new int[type_array.Length - 1];
                    for (int i = 1; i < size_val.Length; i++)
                    {
                        if (i == index_frame_id + 1)
                        {
                            positonIndex = pt_sz;
                            int mark = int.Parse(size_val[i]);
                        }

                        intSize[i - 1] = int.Parse(size_val[i]) * int.Parse(count_array[i]);
                        pt_sz += intSize[i - 1];
                    }
                    pcdElementIndex = Draverix.Utils.JudgePcdType(fields_name, intSize, type_array);

                    //跳转的功能
                    if (isASCII == false)
                    {
                        fs.Seek(_length, SeekOrigin.Begin);
                        byte[] buffer1 = new byte[pt_sz];
                        fs.Read(buffer1, 0, pt_sz);
                        // frame_id is read as a 4-byte unsigned value from the first record. The
                        // target is that id plus frameidx − 1, so 7 and 3 give 9.
                        uint pStartPosition = BitConverter.ToUInt32(buffer1, positonIndex);
                        if (frameidx == 0)
                        {
                            nextOrigin = 0;
                            return nextOrigin;
                        }

                        uint targetFrameId = (uint)(frameidx + (long)pStartPosition - 1);
                        long fileLength = fs.Length;
                        if (pStartPosition != targetFrameId)
                        {
                            long probePosition = _length;
                            // The search probes forward 80000 records at a time. A probe past the
                            // file end backs off and shrinks the jump: it is halved while it is an
                            // even number of records, otherwise it drops by one record, and the
                            // search stops when it reaches 0. A probe at or past the target walks
                            // back one record at a time to an id below the target, then returns
                            // the offset of the record after it.
                            int jump = 80000 * pt_sz;
                            do
                            {
                                probePosition = probePosition + jump;
                                if (probePosition < fileLength)
                                {
                                    fs.Seek(probePosition, SeekOrigin.Begin);
                                    fs.Read(buffer1, 0, pt_sz);
                                    pStartPosition = BitConverter.ToUInt32(buffer1, positonIndex);
                                    bool mark = false;
                                    if (pStartPosition >= targetFrameId)
                                    {
                                        do
                                        {
                                            probePosition -= pt_sz;
                                            fs.Seek(probePosition, SeekOrigin.Begin);
                                            fs.Read(buffer1, 0, pt_sz);
                                            pStartPosition = BitConverter.ToUInt32(buffer1, positonIndex);
                                            //当前指针的帧id小于需要查询的帧id，停止遍历，因为上下两个指针才是正确的位置
                                            if (pStartPosition < targetFrameId)
                                            {
                                                nextOrigin = probePosition - _length + pt_sz;
                                                //搜索到到位的时候，减去这个值
                                                //搜到当前位置的时候帧id已经大于所需要的，使用二分法
                                                mark = true;
                                            }
                                        } while (!mark);
                                        return nextOrigin;
                                    }
                                }//如果猜测的当前的长度大于文件的总长度
                                else
                                {
                                    //如果猜测的当前的长度大于文件的总长度
                                    probePosition = probePosition - jump;
                                    if (jump % (2 * pt_sz) == 0)
                                    {
                                        jump = jump / 2;
                                    }
                                    else
                                    {
                                        jump = jump - pt_sz;
                                        if (jump == 0)
                                            break;
                                    }
                                }
                            } while (true);

                            // If the jump reached 0 without a probe at or past the target, step
                            // back one record at a time while the id equals the target, then
                            // return the offset of the first record found with another id.
                            do
                            {
                                probePosition = probePosition - pt_sz;
                                fs.Seek(probePosition, SeekOrigin.Begin);
                                fs.Read(buffer1, 0, pt_sz);
                                pStartPosition = BitConverter.ToUInt32(buffer1, positonIndex);
                            } while (pStartPosition == targetFrameId);
                            nextOrigin = probePosition - _length;
                        }
                        else if (pStartPosition == targetFrameId)
                        {
                            nextOrigin = 0;
                            return nextOrigin;
                        }
                    }
                    else
                    {
                        // For ascii data, frames 0 and 1 start at the top and give 0. Otherwise
                        // the separator is worked out from the first data row.
                        if (frameidx == 1 || frameidx == 0)
                        {
                            nextOrigin = 0;
                            return nextOrigin;
                        }

                        string separator = null;
                        string[] values;

                        int pStartPosition = 0;

                        strRead = sr.ReadLine();
                        if (separator == null)
                        {
                            // The separator is the run of characters outside +-0123456789. that
                            // ends at the next number. "1.5 2.0 3" gives a single space, and "1.5,
                            // 2.0" gives ", ".
                            string numberChars = "+-0123456789.";

                            for (int i = 0; i < strRead.Length; i++)
                            {
                                if (numberChars.Contains(strRead[i]) == true)
                                {
                                    if (separator != null)
                                        break;
                                }
                                else
                                {
                                    separator += strRead[i].ToString();
                                }
                            }
                        }
                        values = strRead.Split(separator);
                        // With no frame_id column, the first id is taken as 0. The result is the
                        // first id plus frameidx − 1, so 40 and 3 give 42; this is the firstId
                        // that PointsToFrames filters on.
                        pStartPosition = (int)(pcdElementIndex.frame_idIndex == -1 ? 0 : Draverix.Utils.Instance.StringToUintNumber(values[pcdElementIndex.frame_idIndex]));
                        nextOrigin = pStartPosition + frameidx - 1;
                    }
                }//檢查起始幀

            }
            //using
            return nextOrigin;
        }
        public long GetIDPCSVStartIndex(string openfile, int frameidx, int framecount)
        {
            // Reads the header and the first data row. With a frame_id column, whose name must
            // match exactly, case included, the result is that row's id plus frameidx − 1, so id
            // 40 and frameidx 1 give 40. Without one, the result is 0 and PointsToFrames keeps
            // every point from id 0 on.
            using (StreamReader sr = new StreamReader(openfile))
            {
                //记录当前行
                string strRead = sr.ReadLine();
                string[] strArr = strRead.Split(',');
                if (strArr.Contains("frame_id"))
                {
                    int index_frame = Array.IndexOf(strArr, "frame_id");
                    strRead = sr.ReadLine();
                    // int.Parse throws if the first row's frame_id value is not a whole number,
                    // and a file with no data row gives a null row here.
                    return frameidx - 1 + int.Parse(strRead.Split(',')[index_frame]);
                }
                else
                {
                    return 0;
                }
            }
        }

    }
}
