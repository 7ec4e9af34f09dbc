/*
 * Reads a pcap capture lazily and yields application messages rebuilt from fragmented
 * UDP-over-IPv4 packets, ending with one extra 70-byte frame built from fixed values. After the
 * 24-byte global header, the link type decides whether records are parsed as Ethernet or as a
 * 16-byte cooked header, and a VLAN tag shifts every IP field by 4 bytes. Each record's body lands
 * in data_pcap, and its IP identification routes it into one of two reassembly buffers,
 * usefullDataArrList[0] and [1], tracked by lineID_1 and lineID_2. A packet whose identification
 * is new and which starts a message causes the oldest buffer to be emitted and the buffers to
 * rotate; the emitted length is first corrected if it disagrees with the declared one. End of file
 * emits both pending buffers, while CheckPcapLinkType positions the stream before the record loop
 * and CopyFragment bounds-checks every copy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
namespace lordalio
{
    /// <summary>
    /// 本地数据协议回放类
    /// </summary>
    public partial class LocalDataPlayer : MonoBehaviour
    {
        /// <summary>
        /// As an iterator, this method opens nothing until the first MoveNext, and the using block
        /// closes the file when enumeration finishes or the enumerator is disposed early. Every
        /// yielded array is newly allocated, either as a new frame or as a range copy, so a
        /// consumer may keep it. Part of the reassembly state lives in instance fields (data_pcap,
        /// lineID_1, lineID_2, the buffer list), and any enumeration on the same object shares
        /// those fields.
        /// </summary>
        IEnumerable<byte[]> ReadFileAsIEnumerable(string FilePath)
        {
            FileStream fs_ReadPcap;
            // FileMode.Open throws when the file is missing. Because this is an iterator, that
            // exception surfaces on the first MoveNext, not on the call itself.
            using (fs_ReadPcap = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                ResetPcap_GetBytesAttribute();
                // allLength keeps the file size. Further down, alreadyReadLength grows by 16 for
                // each record header plus each record's captured length.
                allLength = fs_ReadPcap.Length;
                //文件头24个字节不要
                fs_ReadPcap.Read(pcapHeader_24, 0, pcapHeader_24.Length);

                //linkType一直读取不到==0，需要把seek调到24个字节的最后一个字节才能读取到值
                // The 32-bit value at offset 20 of the 24-byte global header is the capture's link
                // type. It decides below whether frames are parsed as Ethernet (1) or as a 16-byte
                // cooked header (113).
                int linkType = Draverix.Utils.Instance.Beltarix_BitConvertToint32(pcapHeader_24, 20);

                byte[] temp_bytes = new byte[22];
                fs_ReadPcap.Read(temp_bytes, 0, 22);
                fs_ReadPcap.Seek(24, SeekOrigin.Begin);

                // True when the first four bytes are the pcap magic stored least significant byte
                // first (D4 C3 B2 A1). It only selects the byte order for the IP total length and
                // identification below: high byte first when true, low byte first otherwise.
                bool IsStautSourceFile = pcapHeader_24[3] == 0xA1 && pcapHeader_24[2] == 0xB2 && pcapHeader_24[1] == 0xC3 && pcapHeader_24[0] == 0xD4;
                // These locals are declared outside the loop, so they carry state from one record
                // to the next. realTotalLength and totalLength_temp1 describe the message in
                // buffer 0, and frame_len_temp2 and totalLength_temp2 describe the one in buffer
                // 1. multiple and multipleLength keep their last values between corrections.
                int IP_Head_index = 0;
                int totalLength_temp1 = 0;
                int data_total_len = 0;
                int totalLength_temp2 = 0;
                int frame_len_temp2 = 0;
                int realTotalLength = 0;
                int multiple = 0;
                int multipleLength = 0;
                int Start_Fragment_off;

                List<Queue<byte[]>> AllQueueList = new List<Queue<byte[]>>();
                for (int i = 0; i < 2; i++)
                {
                    AllQueueList.Add(new Queue<byte[]>());
                }
                // Must follow the header read above, because it may re-read the 24 header bytes.
                // It always leaves the stream at offset 24, where the first 16-byte record header
                // starts.
                CheckPcapLinkType(ref fs_ReadPcap, ref linkType);

                // A link type that is neither 1 nor 113 matches no case, so the iterator yields
                // nothing and the file is closed.
                switch (linkType)
                {

                    // Ethernet framing: the EtherType is at bytes 12-13 and the IP header starts
                    // at byte 14, or 4 bytes later when a VLAN tag is present.
                    case 1:
                        // canRead is an instance field, so if it is already false on entry nothing
                        // is read. Inside this method it is cleared only on the end-of-file path
                        // below.
                        while (canRead)
                        {
                            // Counts records read, including skipped ones; in this method the
                            // count only feeds log messages.
                            line++;
                            /*****************帧头长度（16个字节）****************/
                            len_16 = fs_ReadPcap.Read(packetHeader_16Bytes, 0, packetHeader_16Bytes.Length); alreadyReadLength += 16;
                            // Fewer than 16 bytes means the end of the file or a truncated last
                            // header. The Seek to the end used for a bad record length also leads
                            // here.
                            if (len_16 < 16)
                            {
                                this.canRead = false;
                                // The two series still held in the slots are complete messages too.
                                if (lineID_1 != -1) yield return usefullDataArrList[0][..Mathf.Clamp(realTotalLength, 0, usefullDataArrList[0].Length)];
                                // Pending messages are emitted before the closing frame: buffer 0
                                // with the length counted so far, and buffer 1 with
                                // frame_len_temp2. Each length is clamped to its buffer so a count
                                // larger than the array cannot throw, and the range operator
                                // copies, so the buffers themselves are never handed out.
                                if (lineID_2 != -1) yield return usefullDataArrList[1][..Mathf.Clamp(frame_len_temp2, 0, usefullDataArrList[1].Length)];
                                // The closing frame copies buffer 0's first 70 bytes, then
                                // overwrites offsets 2, 10 to 13, 26 to 33 and 39 to 41 with fixed
                                // values. It is yielded even when no message was assembled, in
                                // which case it takes whatever buffer 0 last held.
                                byte[] endFrame = new byte[70];
                                Array.Copy(usefullDataArrList[0], 0, endFrame, 0, 70);
                                endFrame[2] = 10;
                                endFrame[26] = 255;
                                endFrame[27] = 255;
                                endFrame[28] = 255;
                                endFrame[29] = 255;
                                endFrame[30] = 255;
                                endFrame[31] = 255;
                                endFrame[32] = 255;
                                endFrame[33] = 255;
                                endFrame[39] = 0;
                                endFrame[40] = 0;
                                endFrame[41] = 0;
                                endFrame[10] = 0;
                                endFrame[11] = 0;
                                endFrame[12] = 4;
                                endFrame[13] = 6;
                                yield return endFrame;
                                // Leaves the while loop; the switch case then ends and the using
                                // block closes the file.
                                break;
                            }
                            // Offset 8 of the 16-byte record header is the captured length.
                            // Exactly that many bytes follow, so reading them is what brings the
                            // stream to the next record header.
                            this.caplen = Draverix.Utils.Instance.Beltarix_BitConvertToint32(packetHeader_16Bytes, 8);
                            // A negative length, or one larger than data_pcap, cannot be read into
                            // the buffer. Seeking to the end makes the next header read return 0
                            // bytes, so the loop finishes through the end-of-file path and pending
                            // messages are still emitted.
                            if (this.caplen < 0 || this.caplen > data_pcap.Length)
                            {
                                fs_ReadPcap.Seek(0, SeekOrigin.End);
                                continue;
                            }

                            // Records under 60 bytes are still consumed so the stream stays
                            // aligned on the next header, but they are never parsed or assigned to
                            // a buffer.
                            if (caplen < 60)
                            {
                                Array.Clear (data_pcap,0, data_pcap.Length);
                                // Read only to move past the record; the contents are not used.
                                fs_ReadPcap.Read(data_pcap, 0, this.caplen);
                                alreadyReadLength += this.caplen;
                                continue;
                            }
                            // Clearing first makes every byte past caplen read as zero rather than
                            // as leftover data from a longer earlier record. This matters because
                            // the tests below read fixed offsets up to IP_Head_index + 38 whatever
                            // the record length.
                            Array.Clear (data_pcap,0, data_pcap.Length);
                            // The whole record is read in one call. A short read at the end of the
                            // file leaves the rest of the buffer zero from the clear.
                            fs_ReadPcap.Read(data_pcap, 0, this.caplen);
                            alreadyReadLength += this.caplen;
                            /****************判断是否是VLAN***************/
                            isVLAN = (data_pcap[12] == 0x81 && data_pcap[13] == 0x00) || (data_pcap[12] == 0x88 && data_pcap[13] == 0xa8);
                            // 0x8100 or 0x88A8 at bytes 12-13 means one VLAN tag. Any other
                            // EtherType is handled as an IPv4 header starting at byte 14.
                            if (!isVLAN)
                            {
                                //有些数据是VLAN数据包实质上都是其他数据包
                                bool is_Normal_Eth = (this.data_pcap[12] == 0x08 && this.data_pcap[13] == 0x00);
                                byte VHL_B1 = this.data_pcap[14];
                                // IHL is the low nibble of the first IP byte, counted in 4-byte
                                // words; for example, 0x45 gives 5 × 4 = 20.
                                int IHL = (VHL_B1 & 15) * 4;

                                // IP_Head_index now points past the IP header: at the UDP header
                                // in a first fragment, or at continued payload in a later one.
                                // With a 20-byte IP header it is 34.
                                IP_Head_index = IHL + 14;
                                /**包总长度**/
                                this.pcapTotalLength = !IsStautSourceFile ? (ushort)(data_pcap[16] | (data_pcap[17] << 8)) : (ushort)((data_pcap[16] << 8) | data_pcap[17]);
                                /**IPID，每一个发送的IP报文都要自增**/
                                this.lineID = !IsStautSourceFile ? (ushort)(data_pcap[18] | (data_pcap[19] << 8)) : (ushort)((data_pcap[18] << 8) | data_pcap[19]);
                                // Byte 23 is the IP protocol field; packets that are not UDP (17)
                                // fall through without touching any buffer.
                                if (data_pcap[23] == 17)
                                {
                                    //IP分片,低13位16进制知，左移3位bit即读取分片偏移量
                                    //如果是107协议，总长度必定大于1500,也就是我要的数据只可能在第0个分片，后面的分片会丢掉
                                    Start_Fragment_off = (((data_pcap[20] << 8) | data_pcap[21]) & 0x1fff) << 3;//分片偏移量
                                    // Packets are routed by IP identification. If buffer 0 is
                                    // empty (lineID_1 == -1), the packet starts a series; a match
                                    // with buffer 0 or buffer 1 appends to it; a new ID with
                                    // buffer 1 empty starts buffer 1; and any other ID flushes
                                    // buffer 0 first. The fragment offset is in 8-byte units after
                                    // masking off the three flag bits, so a field value of 185
                                    // gives 1480 bytes.
                                    if (lineID_1 == -1)
                                    {
                                        /*解分片一定是偏移量为0的分片，否则就是主动车辆安全预警不需要解*/
                                        if (Start_Fragment_off == 0)
                                        {
                                            // Only the first fragment carries the 8-byte UDP
                                            // header, so skipping it puts the message's first byte
                                            // at offset 0 of the buffer.
                                            IP_Head_index += 8;//端口和偏移量有8个字节因此车辆安全预警需要nIhead_index+8
                                        }
                                        // A series starts only when the message begins with 0x6A
                                        // 0x17 and its byte 38 is 01, 05, 07, 09 or 0B. Any other
                                        // packet is dropped, and buffer 0 stays empty.
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            //记录第0个分片的IP头
                                            lineID_1 = this.lineID;
                                            // Message bytes 10 to 13, read by BitConverter in
                                            // machine byte order, hold the declared length. This
                                            // value is compared with the assembled length when the
                                            // buffer is flushed.
                                            totalLength_temp1 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                            //重置第0个分片的存储队列 并且把数据copy到数组中
                                            Array.Clear(usefullDataArrList[0], 0, usefullDataArrList[0].Length);
                                            // Worked example: a 1500-byte first fragment gives
                                            // 1500 - 20 - 8 = 1472 message bytes at buffer offsets
                                            // 0 to 1471. The 20 is a fixed IP header size, and a
                                            // total length under 28 gives a negative count, which
                                            // CopyFragment ignores.
                                            data_total_len = (pcapTotalLength - 20 - 8);//拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里-8
                                            // If the copy would run past either array,
                                            // CopyFragment does nothing and that range keeps the
                                            // zeros from Array.Clear.
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off, data_total_len);
                                            realTotalLength = data_total_len;//已经拿到107协议的真实长度为(pcapTotalLength - 20 - 8),-20是因为我记录的是整个IP包长度，-8是前面重复8个字节
                                        }
                                    }
                                    else if (lineID_1 == this.lineID)
                                    {
                                        //拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里和原始包比：-8(0) = -20 + 12
                                        //因为分片都不是UDP协议包了，因此只要-20就可以
                                        data_total_len = (pcapTotalLength - 20);
                                        // A later fragment's offset counts from the UDP header,
                                        // which the buffer does not hold, so 8 is subtracted. For
                                        // example, offset 1480 lands at 1472, directly after the
                                        // first fragment's 1472 bytes. The whole IP payload,
                                        // pcapTotalLength - 20, is copied.
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off - 8, data_total_len);
                                        // Buffer 0's length grows by the captured bytes after the
                                        // IP header, not by the IP payload length, so any bytes
                                        // the capture holds past the IP packet are counted too.
                                        realTotalLength += caplen - IP_Head_index;
                                    }
                                    else if (lineID_1 != this.lineID && lineID_2 == -1)
                                    {
                                        // A second series with a different ID fills buffer 1 under
                                        // the same start test, so two interleaved messages can be
                                        // assembled at once.
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            lineID_2 = this.lineID;//记录第1个分片的IP头
                                            totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);//如果完整的107协议的长度
                                            Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                            data_total_len = (pcapTotalLength - 20 - 8);//拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里-8
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                            frame_len_temp2 = data_total_len;//已经拿到107协议的真实长度为(pcapTotalLength - 20 - 8),-20是因为我记录的是整个IP包长度，-8是前面重复8个字节
                                        }
                                    }
                                    else if (lineID_2 == this.lineID)
                                    {
                                        //拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里和原始包比：-8(0) = -20 + 12
                                        data_total_len = (pcapTotalLength - 20);
                                        // Continuation fragments of buffer 1 are placed with the
                                        // same minus-8 rule as those of buffer 0.
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off - 8, data_total_len);
                                        // Buffer 1's count is therefore the summed IP payload
                                        // lengths of its fragments minus the 8-byte UDP header;
                                        // for example, 1472 + 1480 = 2952 after two full
                                        // fragments.
                                        frame_len_temp2 += data_total_len;//pcap.LinkLayerType = 1的情况下因为数据不完整因此不能用消息头中给出的协议长度
                                    }
                                    else
                                    {
                                        //序列清空：遇到第3个序列了需要做一个操作
                                        if (Start_Fragment_off == 0)
                                        {
                                            // Reached only when both buffers are in use and the ID
                                            // matches neither. A packet that passes the start test
                                            // here pushes out the older message.
                                            IP_Head_index += 8;
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            //如果队列数据小于107协议给出的协议长度，az就补包
                                            realTotalLength = Mathf.Clamp(realTotalLength, 0, usefullDataArrList[0].Length);
                                            // The clamp just above keeps this allocation, and the
                                            // copy below, within buffer 0.
                                            byte[] frameData = new byte[realTotalLength];
                                            // When the declared length differs from the assembled
                                            // count, the message is cut down to whole records and
                                            // its length and count fields are rewritten. When they
                                            // agree, it is emitted unchanged.
                                            if (totalLength_temp1 != realTotalLength)
                                            {

                                                // Byte 38 of the assembled message picks the layout:
                                                // 05, 07, 09 or 0B mean a 70-byte head with 50-byte
                                                // records, and 01 means a 54-byte head with 35-byte
                                                // records.
                                                BeltarixItemType = usefullDataArrList[0][38];

                                                if (BeltarixItemType == 0x05 || BeltarixItemType == 0x07 || BeltarixItemType == 0x09 || BeltarixItemType == 0x0B)
                                                {
                                                    //外卖助手
                                                    multiple = (realTotalLength - 70) / 50;
                                                    // Integer division rounds toward zero: 5586 gives
                                                    // (5586 - 70) / 50 = 110, and a length of 110 × 50 +
                                                    // 70 = 5570. Below 70 bytes, for example 40,
                                                    // multiple is 0 and the length becomes 70.
                                                    multipleLength = multiple * 50 + 70;
                                                }
                                                else if (BeltarixItemType == 0x01)
                                                {
                                                    //专递助手
                                                    multiple = (realTotalLength - 54) / 35;
                                                    // Type 01 uses a 54-byte header plus 35-byte
                                                    // records. For example, 5586 gives (5586-54)/35 =
                                                    // 158, so the length becomes 158 × 35 + 54 = 5584.
                                                    multipleLength = multiple * 35 + 54;
                                                }
                                                // If byte 38 holds none of the five values, neither
                                                // branch runs, so multiple and multipleLength keep
                                                // the values from the previous correction, or 0
                                                // before any. GetBytes uses machine byte order, the
                                                // same order used when totalLength_temp1 was read.
                                                byte[] length_bytes = BitConverter.GetBytes(multipleLength);
                                                //1. 修改第0个分片的IP头中的长度
                                                //修改帧长度
                                                usefullDataArrList[0][10] = length_bytes[0];
                                                usefullDataArrList[0][11] = length_bytes[1];
                                                usefullDataArrList[0][12] = length_bytes[2];
                                                usefullDataArrList[0][13] = length_bytes[3];
                                                //修改20字节处的数据：IPID(2和1，现在IPID位置没错)
                                                byte[] countBytes = ConvertHex((uint)multiple << 8);//是50还是35的倍数
                                                // Bytes 1 to 3 of ConvertHex's result for the count
                                                // shifted left by 8 go to offsets 39 to 41; byte 0
                                                // is not written.
                                                usefullDataArrList[0][39] = countBytes[1];
                                                usefullDataArrList[0][40] = countBytes[2];
                                                // The count's high byte goes to 41.
                                                usefullDataArrList[0][41] = countBytes[3];//后面还有4字节的FCS，我不管
                                                // From here the trimmed length decides how much of
                                                // buffer 0 is emitted, and the bytes beyond it are
                                                // dropped.
                                                realTotalLength = multipleLength;
                                                // Reallocated because the array made above has the
                                                // untrimmed length.
                                                frameData = new byte[realTotalLength];
                                            }
                                            //2.复制字节流到新的数组(这里直接使用重组后的字节流，而不是在走拆包流程)
                                            Array.Copy(usefullDataArrList[0], 0, frameData, 0, realTotalLength);
                                            // The iterator pauses here until the consumer asks for
                                            // the next item, so rotation happens only after that.
                                            yield return frameData;

                                            #region 序列转移
                                            //数组第0个元素写满了就把他放到后面一个位置，这样就可以循环利用了
                                            byte[] temp = usefullDataArrList[0];

                                            // Removing index 0 and appending the same array moves
                                            // the former buffer 1 to index 0 and sends the emitted
                                            // buffer to the back for reuse. With two buffers, it
                                            // becomes the new buffer 1.
                                            usefullDataArrList.RemoveAt(0);

                                            usefullDataArrList.Add(temp);
                                            // This branch runs only when both IDs are set, so
                                            // after the shift both slots still hold real IDs.
                                            lineID_1 = lineID_2;//记录第0个分片的IP头
                                            lineID_2 = this.lineID;//记录第1个分片的IP头
                                            // Buffer 1's counters move with its data to buffer 0,
                                            // and buffer 1's counters restart at 0 for the new
                                            // series.
                                            realTotalLength = frame_len_temp2;
                                            frame_len_temp2 = 0;
                                            totalLength_temp1 = totalLength_temp2;
                                            totalLength_temp2 = 0;
                                            #endregion

                                            // The triggering packet already passed this test
                                            // above, so its data now starts the new series in
                                            // buffer 1. The buffer is cleared first so older bytes
                                            // cannot remain past the new data.
                                            if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17)
                                            {
                                                totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);//如果完整的107协议的长度
                                                Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                                data_total_len = (pcapTotalLength - 20 - 8);//拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里-8
                                                CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                                frame_len_temp2 = data_total_len;//已经拿到107协议的真实长度为(pcapTotalLength - 20 - 8),-20是因为我记录的是整个IP包长度，-8是前面重复8个字节
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //VLAN数据包
                                bool is_Normal_Eth = (this.data_pcap[16] == 0x08 && this.data_pcap[17] == 0x00);
                                // With one tag, the EtherType moves to bytes 16-17 and the IP
                                // header to byte 18, so every IP field offset below is 4 more than
                                // in the untagged branch.
                                byte VHL_B1 = this.data_pcap[18];
                                int IHL = (VHL_B1 & 15) * 4;

                                // For example, a 20-byte IP header puts the payload start at 38.
                                IP_Head_index = IHL + 18;
                                /**包总长度**/
                                this.pcapTotalLength = !IsStautSourceFile ? (ushort)(data_pcap[20] | (data_pcap[21] << 8)) : (ushort)((data_pcap[20] << 8) | data_pcap[21]);
                                /**IPID，每一个发送的IP报文都要自增**/
                                this.lineID = !IsStautSourceFile ? (ushort)(data_pcap[22] | (data_pcap[23] << 8)) : (ushort)((data_pcap[22] << 8) | data_pcap[23]);
                                // Byte 27 is the protocol field here; the routing below follows
                                // the untagged branch step for step.
                                if (data_pcap[27] == 17)
                                {
                                    // In a tagged frame, the flags and fragment offset sit at
                                    // bytes 24-25.
                                    Start_Fragment_off = (((data_pcap[24] << 8) | data_pcap[25]) & 0x1fff) << 3;//分片偏移量
                                    if (lineID_1 == -1)
                                    {
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        // Same start test as in the untagged branch: 0x6A 0x17,
                                        // then one of the five type values at message byte 38.
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            lineID_1 = this.lineID;
                                            totalLength_temp1 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                            Array.Clear(usefullDataArrList[0], 0, usefullDataArrList[0].Length);
                                            data_total_len = (pcapTotalLength - 20 - 8);
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off, data_total_len);
                                            realTotalLength = data_total_len;
                                        }
                                    }
                                    else if (lineID_1 == this.lineID)
                                    {
                                        data_total_len = (pcapTotalLength - 20);
                                        // Minus 8 again, because buffer 0 starts after the first
                                        // fragment's UDP header.
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off - 8, data_total_len);
                                        // As in the untagged branch, the count grows by all
                                        // captured bytes after the IP header.
                                        realTotalLength += caplen - IP_Head_index;
                                    }
                                    else if (lineID_1 != this.lineID && lineID_2 == -1)
                                    {
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            lineID_2 = this.lineID;
                                            totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                            Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                            data_total_len = (pcapTotalLength - 20 - 8);
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                            frame_len_temp2 = data_total_len;
                                        }
                                    }
                                    else if (lineID_2 == this.lineID)
                                    {
                                        data_total_len = (pcapTotalLength - 20);
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off - 8, data_total_len);
                                        frame_len_temp2 += data_total_len;
                                    }
                                    else
                                    {
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            realTotalLength = Mathf.Clamp(realTotalLength, 0, usefullDataArrList[0].Length);
                                            byte[] frameData = new byte[realTotalLength];
                                            // Same flush as in the untagged branch, except that a
                                            // log line with the record number is written when the
                                            // lengths disagree.
                                            if (totalLength_temp1 != realTotalLength)
                                            {
                                                Debug.Log(this.line + "      长度不对。。。");
                                                BeltarixItemType = usefullDataArrList[0][38];

                                                if (BeltarixItemType == 0x05 || BeltarixItemType == 0x07 || BeltarixItemType == 0x09 || BeltarixItemType == 0x0B)
                                                {
                                                    //外卖助手
                                                    multiple = (realTotalLength - 70) / 50;
                                                    multipleLength = multiple * 50 + 70;
                                                }
                                                else if (BeltarixItemType == 0x01)
                                                {
                                                    //专递助手
                                                    multiple = (realTotalLength - 54) / 35;
                                                    // Example at a small size: 100 gives (100 - 54) / 35
                                                    // = 1, so the length becomes 35 + 54 = 89.
                                                    multipleLength = multiple * 35 + 54;
                                                }
                                                byte[] length_bytes = BitConverter.GetBytes(multipleLength);
                                                usefullDataArrList[0][10] = length_bytes[0];
                                                usefullDataArrList[0][11] = length_bytes[1];
                                                usefullDataArrList[0][12] = length_bytes[2];
                                                usefullDataArrList[0][13] = length_bytes[3];
                                                // Same count encoding as in the untagged branch: the
                                                // count shifted by 8, with bytes 1-3 going to
                                                // offsets 39-41.
                                                byte[] countBytes = ConvertHex((uint)multiple << 8);//是50还是35的倍数
                                                usefullDataArrList[0][39] = countBytes[1];
                                                usefullDataArrList[0][40] = countBytes[2];
                                                usefullDataArrList[0][41] = countBytes[3];
                                                realTotalLength = multipleLength;
                                                frameData = new byte[realTotalLength];
                                            }
                                            Array.Copy(usefullDataArrList[0], 0, frameData, 0, realTotalLength);
                                            yield return frameData;

                                            #region 序列转移
                                            // Same rotation as in the untagged branch: the former
                                            // buffer 1 becomes buffer 0, and the emitted array is
                                            // reused at the back.
                                            byte[] temp = usefullDataArrList[0];

                                            usefullDataArrList.RemoveAt(0);

                                            usefullDataArrList.Add(temp);
                                            lineID_1 = lineID_2;//记录第0个分片的IP头
                                            lineID_2 = this.lineID;//记录第1个分片的IP头
                                            realTotalLength = frame_len_temp2;
                                            frame_len_temp2 = 0;
                                            totalLength_temp1 = totalLength_temp2;
                                            totalLength_temp2 = 0;
                                            #endregion

                                            // As in the untagged branch, the new series starts in
                                            // the cleared buffer 1.
                                            if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17)
                                            {
                                                totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                                Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                                data_total_len = (pcapTotalLength - 20 - 8);
                                                CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                                frame_len_temp2 = data_total_len;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        break;

                    // Cooked captures have a 16-byte link header with the protocol type at bytes
                    // 14-15. The IP header therefore begins at byte 16, two bytes later than with
                    // Ethernet, or at byte 20 behind a VLAN tag.
                    case 113:
                        while (this.canRead)
                        {
                            // Counts records the same way as in the Ethernet case; the count
                            // appears in the log lines below.
                            this.line += 1;
                            /*****************帧头长度（16个字节）****************/
                            this.len_16 = fs_ReadPcap.Read(packetHeader_16Bytes, 0, packetHeader_16Bytes.Length); alreadyReadLength += 16;
                            // Same end-of-file test as for Ethernet; the extra log lines here only
                            // report progress.
                            if (this.len_16 < 16)
                            {
                                //读取结束
                                Debug.Log("读取结束了 " + this.line);

                                // Writes one log entry per buffer and changes no state.
                                for (int i = 0; i < usefullDataArrList.Count; i++)
                                {
                                    Debug.Log(111);
                                }

                                // From here, end-of-file handling matches the Ethernet case:
                                // pending messages first, then the fixed closing frame.
                                this.canRead = false;
                                // The two series still held in the slots are complete messages too.
                                if (lineID_1 != -1) yield return usefullDataArrList[0][..Mathf.Clamp(realTotalLength, 0, usefullDataArrList[0].Length)];
                                // frame_len_temp2 counts the bytes added to buffer 1 and is
                                // limited to the buffer size, as before.
                                if (lineID_2 != -1) yield return usefullDataArrList[1][..Mathf.Clamp(frame_len_temp2, 0, usefullDataArrList[1].Length)];
                                // Same fixed offsets as in the Ethernet case, starting from buffer
                                // 0's first 70 bytes.
                                byte[] endFrame = new byte[70];
                                Array.Copy(usefullDataArrList[0], 0, endFrame, 0, 70);
                                endFrame[2] = 10;
                                endFrame[26] = 255;
                                endFrame[27] = 255;
                                endFrame[28] = 255;
                                endFrame[29] = 255;
                                endFrame[30] = 255;
                                endFrame[31] = 255;
                                endFrame[32] = 255;
                                endFrame[33] = 255;
                                endFrame[39] = 0;
                                endFrame[40] = 0;
                                endFrame[41] = 0;
                                endFrame[10] = 0;
                                endFrame[11] = 0;
                                endFrame[12] = 4;
                                endFrame[13] = 6;
                                yield return endFrame;
                                break;

                            }
                            // The captured length is at offset 8 of the record header, as for
                            // Ethernet.
                            this.caplen = Draverix.Utils.Instance.Beltarix_BitConvertToint32(this.packetHeader_16Bytes, 8);
                            // A bad length again ends reading through the end-of-file path, so
                            // pending messages are still emitted.
                            if (this.caplen < 0 || this.caplen > this.data_pcap.Length)
                            {
                                fs_ReadPcap.Seek(0, SeekOrigin.End);
                                continue;
                            }

                            // Short records are consumed without parsing so the stream stays
                            // aligned.
                            if (this.caplen < 60)
                            {
                                Array.Clear (data_pcap,0, data_pcap.Length);
                                fs_ReadPcap.Read(this.data_pcap, 0, this.caplen);
                                alreadyReadLength += this.caplen; continue;
                            }
                            // Cleared for the same reason as in the Ethernet case: fixed-offset
                            // reads past caplen must see zeros.
                            Array.Clear (data_pcap,0, data_pcap.Length);
                            fs_ReadPcap.Read(this.data_pcap, 0, this.caplen);
                            alreadyReadLength += this.caplen;

                            /****************判断是否是VLAN***************/
                            this.isVLAN = (this.data_pcap[14] == 0x81 && this.data_pcap[15] == 0x00) || (this.data_pcap[14] == 0x88 && this.data_pcap[15] == 0xa8);
                            // The VLAN test reads bytes 14-15, the protocol type field of the
                            // cooked header, where Ethernet uses bytes 12-13.
                            if (!this.isVLAN)
                            {
                                bool is_Normal_Eth = (this.data_pcap[14] == 0x08 && this.data_pcap[15] == 0x00);
                                byte VHL_B1 = this.data_pcap[16];
                                int IHL = (VHL_B1 & 15) * 4;

                                // With a 20-byte IP header, the payload starts at 36. The total
                                // length is at bytes 18-19, the ID at 20-21, the flags and offset
                                // at 22-23, and the protocol at 25.
                                IP_Head_index = IHL + 16;
                                /**包总长度**/
                                this.pcapTotalLength = !IsStautSourceFile ? (ushort)(data_pcap[18] | (data_pcap[19] << 8)) : (ushort)((data_pcap[18] << 8) | data_pcap[19]);
                                /**IPID，每一个发送的IP报文都要自增**/
                                this.lineID = !IsStautSourceFile ? (ushort)(data_pcap[20] | (data_pcap[21] << 8)) : (ushort)((data_pcap[20] << 8) | data_pcap[21]);
                                // Only UDP (17) packets enter reassembly.
                                if (data_pcap[25] == 17)
                                {
                                    //IP分片,低13位16进制知，左移3位bit即读取分片偏移量
                                    //如果是107协议，总长度必定大于1500,也就是我要的数据只可能在第0个分片，后面的分片会丢掉
                                    Start_Fragment_off = (((data_pcap[22] << 8) | data_pcap[23]) & 0x1fff) << 3;//分片偏移量
                                    // Same routing by IP identification as in the Ethernet case.
                                    if (lineID_1 == -1)
                                    {
                                        /*解分片一定是偏移量为0的分片，否则就是主动车辆安全预警不需要解*/
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;//端口和偏移量有8个字节因此车辆安全预警需要nIhead_index+8
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            //记录第0个分片的IP头
                                            lineID_1 = this.lineID;
                                            totalLength_temp1 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);//如果完整的107协议的长度
                                            //重置第0个分片的存储队列 并且把数据copy到数组中
                                            Array.Clear(usefullDataArrList[0], 0, usefullDataArrList[0].Length);
                                            //拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里和原始包比：-8(0) = -20 + 12
                                            data_total_len = (pcapTotalLength - 20 - 8);//拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里-8
                                            // A first fragment is copied to offset 0, since its
                                            // UDP header was skipped above.
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off, data_total_len);
                                            realTotalLength = data_total_len;//已经拿到107协议的真实长度为(pcapTotalLength - 20 - 8),-20是因为我记录的是整个IP包长度，-8是前面重复8个字节
                                        }
                                    }
                                    else if (lineID_1 == this.lineID)
                                    {
                                        //拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里和原始包比：-8(0) = -20 + 12
                                        //因为分片都不是UDP协议包了，因此只要-20就可以
                                        data_total_len = (pcapTotalLength - 20);
                                        // Offset minus 8, for the same reason as with Ethernet.
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off - 8, data_total_len);
                                        // The count grows by the captured bytes after the IP
                                        // header.
                                        realTotalLength += caplen - IP_Head_index;
                                    }
                                    else if (lineID_1 != this.lineID && lineID_2 == -1)
                                    {
                                        // A new ID with buffer 1 free starts a second concurrent
                                        // series.
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;//端口和偏移量有8个字节因此车辆安全预警需要nIhead_index+8
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            lineID_2 = this.lineID;//记录第1个分片的IP头
                                            totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);//如果完整的107协议的长度
                                            //重置第1个分片的存储队列 并且把数据copy到数组中
                                            Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                            data_total_len = (pcapTotalLength - 20 - 8);//拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里-8
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                            frame_len_temp2 = data_total_len;//已经拿到107协议的真实长度为(pcapTotalLength - 20 - 8),-20是因为我记录的是整个IP包长度，-8是前面重复8个字节
                                        }
                                    }
                                    else if (lineID_2 == this.lineID)
                                    {
                                        //拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里和原始包比：-8(0) = -20 + 12
                                        data_total_len = (pcapTotalLength - 20);
                                        // Buffer 1 uses the same minus-8 placement.
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off - 8, data_total_len);
                                        // As in the Ethernet case, the count is the summed IP
                                        // payload lengths minus the UDP header.
                                        frame_len_temp2 += data_total_len;//pcap.LinkLayerType = 1的情况下因为数据不完整因此不能用消息头中给出的协议长度
                                    }
                                    else
                                    {
                                        //序列清空：遇到第3个序列了需要做一个操作
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;//端口和偏移量有8个字节因此车辆安全预警需要nIhead_index+8
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            // Clamped before allocating, so the copy stays within
                                            // buffer 0.
                                            realTotalLength = Mathf.Clamp(realTotalLength, 0, usefullDataArrList[0].Length);
                                            byte[] frameData = new byte[realTotalLength];
                                            if (totalLength_temp1 != realTotalLength)
                                            {

                                                //1解分片长度错误，前1个数据包的协议中的长度为：5552，我手动算出来的长度应该是：5586
                                                Debug.Log(this.line + "      长度不对。。。");
                                                // Byte 38 chooses the record size exactly as in the
                                                // Ethernet case.
                                                BeltarixItemType = usefullDataArrList[0][38];

                                                if (BeltarixItemType == 0x05 || BeltarixItemType == 0x07 || BeltarixItemType == 0x09 || BeltarixItemType == 0x0B)
                                                {
                                                    //外卖助手
                                                    multiple = (realTotalLength - 70) / 50;
                                                    multipleLength = multiple * 50 + 70;
                                                }
                                                else if (BeltarixItemType == 0x01)
                                                {
                                                    //专递助手
                                                    multiple = (realTotalLength - 54) / 35;
                                                    multipleLength = multiple * 35 + 54;
                                                }
                                                // Written into bytes 10 to 13 of buffer 0, where
                                                // totalLength_temp1 was read.
                                                byte[] length_bytes = BitConverter.GetBytes(multipleLength);
                                                //1. 修改第0个分片的IP头中的长度
                                                //修改帧长度
                                                usefullDataArrList[0][10] = length_bytes[0];
                                                usefullDataArrList[0][11] = length_bytes[1];
                                                usefullDataArrList[0][12] = length_bytes[2];
                                                usefullDataArrList[0][13] = length_bytes[3];
                                                //修改20字节处的数据：IPID(2和1，现在IPID位置没错)
                                                byte[] countBytes = ConvertHex((uint)multiple << 8);//是50还是35的倍数
                                                usefullDataArrList[0][39] = countBytes[1];
                                                usefullDataArrList[0][40] = countBytes[2];
                                                usefullDataArrList[0][41] = countBytes[3];//后面还有4字节的FCS，我不管
                                                realTotalLength = multipleLength;
                                                frameData = new byte[realTotalLength];
                                            }
                                            //2.复制字节流到新的数组(这里直接使用重组后的字节流，而不是在走拆包流程)
                                            Array.Copy(usefullDataArrList[0], 0, frameData, 0, realTotalLength);
                                            // The consumer resumes here, and only then do the
                                            // buffers rotate.
                                            yield return (frameData);

                                            #region 序列转移
                                            //数组第0个元素写满了就把他放到后面一个位置，这样就可以循环利用了
                                            byte[] temp = usefullDataArrList[0];

                                            // Same rotation: the emitted array moves to the back
                                            // for reuse.
                                            usefullDataArrList.RemoveAt(0);

                                            usefullDataArrList.Add(temp);
                                            lineID_1 = lineID_2;//记录第0个分片的IP头
                                            lineID_2 = this.lineID;//记录第1个分片的IP头
                                            realTotalLength = frame_len_temp2;
                                            frame_len_temp2 = 0;
                                            totalLength_temp1 = totalLength_temp2;
                                            totalLength_temp2 = 0;
                                            #endregion

                                            /*-----------------------   记录序列号为3的数据    ---------*/
                                            if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17)
                                            {
                                                totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);//如果完整的107协议的长度
                                                Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                                data_total_len = (pcapTotalLength - 20 - 8);//拆分时就去掉了前面重复的8个字节，后面的数据包才是完整的因此这里-8
                                                CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                                frame_len_temp2 = data_total_len;//已经拿到107协议的真实长度为(pcapTotalLength - 20 - 8),-20是因为我记录的是整个IP包长度，-8是前面重复8个字节
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //VLAN数据包
                                bool is_Normal_Eth = (this.data_pcap[18] == 0x08 && this.data_pcap[19] == 0x00);
                                // The 4-byte tag follows the 16-byte cooked header, so the
                                // EtherType is at 18-19 and the IP header starts at byte 20.
                                byte VHL_B1 = this.data_pcap[20];
                                // The IP header follows the 4-byte tag at byte 20, so a 20-byte
                                // header puts the payload at 40. The total length is at bytes
                                // 22-23, the ID at 24-25, and the flags and offset at 26-27.
                                int IHL = (VHL_B1 & 15) * 4;

                                IP_Head_index = IHL + 20;
                                /**包总长度**/
                                this.pcapTotalLength = !IsStautSourceFile ? (ushort)(data_pcap[22] | (data_pcap[23] << 8)) : (ushort)((data_pcap[22] << 8) | data_pcap[23]);
                                /**IPID，每一个发送的IP报文都要自增**/
                                this.lineID = !IsStautSourceFile ? (ushort)(data_pcap[24] | (data_pcap[25] << 8)) : (ushort)((data_pcap[24] << 8) | data_pcap[25]);
                                // Same reassembly steps, with the UDP protocol byte at 29.
                                if (data_pcap[29] == 17)
                                {
                                    // Masked and shifted as in the other branches to give a byte
                                    // offset.
                                    Start_Fragment_off = (((data_pcap[26] << 8) | data_pcap[27]) & 0x1fff) << 3;//分片偏移量
                                    if (lineID_1 == -1)
                                    {
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        // Same start test as in the other branches.
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            lineID_1 = this.lineID;
                                            totalLength_temp1 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                            Array.Clear(usefullDataArrList[0], 0, usefullDataArrList[0].Length);
                                            data_total_len = (pcapTotalLength - 20 - 8);
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off, data_total_len);
                                            realTotalLength = data_total_len;
                                        }
                                    }
                                    else if (lineID_1 == this.lineID)
                                    {
                                        data_total_len = (pcapTotalLength - 20);
                                        // Minus 8, because buffer 0 holds no UDP header.
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[0], Start_Fragment_off - 8, data_total_len);
                                        realTotalLength += caplen - IP_Head_index;
                                    }
                                    else if (lineID_1 != this.lineID && lineID_2 == -1)
                                    {
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            lineID_2 = this.lineID;
                                            totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                            Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                            data_total_len = (pcapTotalLength - 20 - 8);
                                            CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                            frame_len_temp2 = data_total_len;
                                        }
                                    }
                                    else if (lineID_2 == this.lineID)
                                    {
                                        data_total_len = (pcapTotalLength - 20);
                                        CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off - 8, data_total_len);
                                        frame_len_temp2 += data_total_len;
                                    }
                                    else
                                    {
                                        if (Start_Fragment_off == 0)
                                        {
                                            IP_Head_index += 8;
                                        }
                                        if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17 && (data_pcap[IP_Head_index + 38] == 0x01 || data_pcap[IP_Head_index + 38] == 0x05 || data_pcap[IP_Head_index + 38] == 0x07 || data_pcap[IP_Head_index + 38] == 0x09 || data_pcap[IP_Head_index + 38] == 0x0B))
                                        {
                                            // Same flush as in the other branches; a length
                                            // mismatch is logged with the record number.
                                            realTotalLength = Mathf.Clamp(realTotalLength, 0, usefullDataArrList[0].Length);
                                            byte[] frameData = new byte[realTotalLength];
                                            if (totalLength_temp1 != realTotalLength)
                                            {
                                                Debug.Log(this.line + "      长度不对。。。");
                                                BeltarixItemType = usefullDataArrList[0][38];

                                                if (BeltarixItemType == 0x05 || BeltarixItemType == 0x07 || BeltarixItemType == 0x09 || BeltarixItemType == 0x0B)
                                                {
                                                    //外卖助手
                                                    multiple = (realTotalLength - 70) / 50;
                                                    multipleLength = multiple * 50 + 70;
                                                }
                                                else if (BeltarixItemType == 0x01)
                                                {
                                                    //专递助手
                                                    multiple = (realTotalLength - 54) / 35;
                                                    multipleLength = multiple * 35 + 54;
                                                }
                                                byte[] length_bytes = BitConverter.GetBytes(multipleLength);
                                                usefullDataArrList[0][10] = length_bytes[0];
                                                usefullDataArrList[0][11] = length_bytes[1];
                                                usefullDataArrList[0][12] = length_bytes[2];
                                                usefullDataArrList[0][13] = length_bytes[3];
                                                byte[] countBytes = ConvertHex((uint)multiple << 8);//是50还是35的倍数
                                                usefullDataArrList[0][39] = countBytes[1];
                                                usefullDataArrList[0][40] = countBytes[2];
                                                usefullDataArrList[0][41] = countBytes[3];
                                                realTotalLength = multipleLength;
                                                frameData = new byte[realTotalLength];
                                            }
                                            Array.Copy(usefullDataArrList[0], 0, frameData, 0, realTotalLength);
                                            yield return frameData;

                                            #region 序列转移
                                            // Same rotation as in the other branches.
                                            byte[] temp = usefullDataArrList[0];

                                            usefullDataArrList.RemoveAt(0);

                                            usefullDataArrList.Add(temp);
                                            lineID_1 = lineID_2;//记录第0个分片的IP头
                                            lineID_2 = this.lineID;//记录第1个分片的IP头
                                            realTotalLength = frame_len_temp2;
                                            frame_len_temp2 = 0;
                                            totalLength_temp1 = totalLength_temp2;
                                            totalLength_temp2 = 0;
                                            #endregion

                                            // The new series starts in the cleared buffer 1.
                                            if (data_pcap[IP_Head_index] == 0x6A && data_pcap[IP_Head_index + 1] == 0x17)
                                            {
                                                totalLength_temp2 = BitConverter.ToInt32(data_pcap, IP_Head_index + 10);
                                                Array.Clear(usefullDataArrList[1], 0, usefullDataArrList[1].Length);
                                                data_total_len = (pcapTotalLength - 20 - 8);
                                                CopyFragment(data_pcap, IP_Head_index, usefullDataArrList[1], Start_Fragment_off, data_total_len);
                                                frame_len_temp2 = data_total_len;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A capture written on a big-endian machine holds its link type high byte first, so a
        /// value that is neither 1 nor 113 is read again in that order. Leaves the stream after
        /// the 24-byte global header.
        /// </summary>
        void CheckPcapLinkType(ref FileStream fs, ref int linkType)
        {
            // Any value other than the two supported ones triggers one big-endian re-read. If that
            // read still gives neither, the caller's switch matches nothing.
            if (linkType != 1 && linkType != 113)
            {
                byte[] header = new byte[24];
                fs.Seek(0, SeekOrigin.Begin);
                // With throwOnEndOfStream false, a file shorter than 24 bytes returns a short
                // count instead of throwing, and the unread tail of header stays zero.
                fs.ReadAtLeast(header, 24, false);
                // Reads offset 20 most significant byte first; for example, bytes 00 00 00 71 give
                // 113.
                linkType = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20));
            }
            // Runs on both paths, so the caller always resumes at the first record header,
            // whatever position the stream had on entry.
            fs.Seek(24, SeekOrigin.Begin);
        }

        /// <summary>
        /// Copies only when no index or length is negative and the whole range fits in both arrays.
        /// Otherwise it returns without copying or signalling, so a bad fragment offset or length
        /// leaves the destination as it was instead of throwing.
        /// </summary>
        private static void CopyFragment(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            // Comparing length with Length minus index avoids the overflow that index plus length
            // could reach near int.MaxValue.
            if (sourceIndex < 0 || destinationIndex < 0 || length < 0 || length > source.Length - sourceIndex || length > destination.Length - destinationIndex)
            {
                return;
            }
            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }
    }
}
