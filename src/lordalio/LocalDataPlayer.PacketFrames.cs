/*
 * Reads recorded lidar files and hands their point clouds out one frame at a time from iterators,
 * as inno_cframe_pcd values. Getcframe_Velnovik groups sphere-type packets into inno_cframe frames
 * and passes other pcap packets on raw. It reads .inno_pc packets through InnoPcPackets and pcap
 * packets from the pcap reader. Set_Spherical_CoordinateValue turns those frames into x/y/z points
 * and decodes raw packets after native conversion, while PlayInno_PC decodes .inno_pc packets
 * directly. The readers share innocframepcd, the point buffer pcd_cpoints_pcap_innopc_bag,
 * preFrameID and ReadFileOffset, which ChioseStartFrameByType sets per file type; the .inno_pc
 * readers seek to it as a byte position, while Set_Spherical_CoordinateValue compares it with
 * frame ids for other files.
 */
using Debug = UnityEngine.Debug;
using Draverix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace lordalio
{
    public partial class LocalDataPlayer : MonoBehaviour
    {
        /// <summary>
        /// Converts each frame from GetcframeXYZ, read from FilePath at ReadFileOffset, into
        /// innocframepcd and yields it with no frame-id filtering. innocframepcd is not recreated
        /// here, so any field this loop leaves unset, such as size, keeps its value from earlier
        /// use.
        /// </summary>
        public IEnumerable Set_Rectangular_CoordinateValue()
        {
            foreach (CframeXyz cframe in GetcframeXYZ(FilePath, ReadFileOffset))
            {
                innocframepcd.item_number = cframe.innocframeheaer.item_number;
                innocframepcd.frame_id = (uint)cframe.innocframeheaer.idx;
                // The header start time is divided by 1,000,000: a header value of 2,500,000
                // becomes 2.5.
                innocframepcd.ts_us_start = cframe.innocframeheaer.ts_us_start / 1000000.0;
                // A new array sized by item_number is made per frame. item_number 0 gives an empty
                // frame, and the loop reads cframe.points by this count, so points must hold at
                // least that many entries.
                innocframepcd.pcd_cpoints = new inno_point_pcd[innocframepcd.item_number];
                for (int i = 0; i < innocframepcd.item_number; i++)
                {
                    innocframepcd.pcd_cpoints[i].x = cframe.points[i].x;
                    innocframepcd.pcd_cpoints[i].y = cframe.points[i].y;
                    innocframepcd.pcd_cpoints[i].z = cframe.points[i].z;
                    innocframepcd.pcd_cpoints[i].radius = cframe.points[i].radius;
                    innocframepcd.pcd_cpoints[i].refl = cframe.points[i].refl;
                    innocframepcd.pcd_cpoints[i].intensity = cframe.points[i].intensity;
                    innocframepcd.pcd_cpoints[i].channel = cframe.points[i].channel;
                    innocframepcd.pcd_cpoints[i].roi = cframe.points[i].in_roi;
                    innocframepcd.pcd_cpoints[i].facet = cframe.points[i].facet;
                    innocframepcd.pcd_cpoints[i].is_2nd_return = cframe.points[i].is_2nd_return;
                    innocframepcd.pcd_cpoints[i].multi_return = cframe.points[i].multi_return;
                    // Every point takes its confidence level from the frame header rather than
                    // from its own record.
                    innocframepcd.pcd_cpoints[i].confid_level = cframe.innocframeheaer.conf_level;
                    innocframepcd.pcd_cpoints[i].flag = cframe.points[i].flags;
                    innocframepcd.pcd_cpoints[i].elongation = cframe.points[i].elongation;
                    innocframepcd.pcd_cpoints[i].ts_us_start = cframe.points[i].ts_100us;
                    innocframepcd.pcd_cpoints[i].scan_id = cframe.points[i].scan_id;
                    innocframepcd.pcd_cpoints[i].scan_idx = (ushort)cframe.points[i].scan_idx;
                    innocframepcd.pcd_cpoints[i].frame_id = (uint)cframe.innocframeheaer.idx;
                    innocframepcd.pcd_cpoints[i].ts_us_start = cframe.points[i].ts_us_start;
                }
                yield return innocframepcd;
            }
        }

        /// <summary>
        /// 将inno_pc转成cframe,并且只使用startframe后的数据
        /// </summary>
        public IEnumerable Set_Spherical_CoordinateValue()
        {
            // Output buffer for the native converter in the raw-packet branch. It is reused for
            // every packet, so values read from it belong only to the packet just converted.
            byte[] dstBytes = new byte[65535];
            byte InnoItemType = 0;
            uint newFrameID = 0;
            uint item_number = 0;

            float radius_yz;
            int h_angle;
            int v_angle;
            float temp_radius;
            float temp_x;
            float temp_y;
            float temp_z;
            // Case-sensitive extension test. For .inno_pc files ReadFileOffset is a byte position
            // that Getcframe_Velnovik already seeks to, so frames are yielded below without step
            // or seek filtering.
            bool fileIsInnoPC = this.FilePath.EndsWith(".inno_pc");
            // Starts from an empty frame, so frame_id is 0 and the raw-packet branch does not
            // flush anything before its first packet.
            innocframepcd = new inno_cframe_pcd();
            // Items are either whole inno_cframe frames built from sphere packets or raw byte[]
            // packets from a pcap, and each kind has its own branch below.
            foreach (var cframe in Getcframe_Velnovik(FilePath, ReadFileOffset))
            {
                //cframe headers
                if (cframe is inno_cframe)
                {
                    inno_cframe cframe_tempor = (inno_cframe)cframe;
                    innocframepcd.item_number = cframe_tempor.innocframeheaer.item_number;
                    innocframepcd.frame_id = (uint)cframe_tempor.innocframeheaer.idx;
                    innocframepcd.ts_us_start = cframe_tempor.innocframeheaer.ts_us_start / 1000000.0;
                    innocframepcd.pcd_cpoints = new inno_point_pcd[innocframepcd.item_number];

                    for (int i = 0; i < innocframepcd.item_number; i++)
                    {
                        uint distance = cframe_tempor.cpoints[i].radius;
                        h_angle = cframe_tempor.cpoints[i].h_angle;
                        v_angle = cframe_tempor.cpoints[i].v_angle;
                        // Radius is divided by 100, and the angle units are scaled by
                        // 0.000383495197 to the radians that Math.Sin and Math.Cos take. Example:
                        // distance 1234 with v_angle 0 and h_angle 0 gives temp_radius 12.34,
                        // temp_x 0, radius_yz 12.34, temp_y 0 and temp_z 12.34.
                        temp_radius = distance / 100f;
                        temp_x = temp_radius * (float)System.Math.Sin(v_angle * 0.000383495197);
                        radius_yz = temp_radius * (float)System.Math.Cos(v_angle * 0.000383495197);

                        // v_angle has already split the radius between x and the y/z plane;
                        // h_angle now splits radius_yz between y (sine) and z (cosine).
                        temp_y = radius_yz * (float)System.Math.Sin(h_angle * 0.000383495197);
                        temp_z = radius_yz * (float)System.Math.Cos(h_angle * 0.000383495197);
                        innocframepcd.pcd_cpoints[i].refl = cframe_tempor.cpoints[i].refl;
                        innocframepcd.pcd_cpoints[i].intensity = cframe_tempor.cpoints[i].intensity;
                        // Only the low two bits of flags become the channel, so it is 0 to 3; it
                        // is also the third index into the adjustment table below.
                        innocframepcd.pcd_cpoints[i].channel = (byte)(cframe_tempor.cpoints[i].flags & 3);

                        // Table cell: angle / 512 truncated toward zero, shifted by 6 or 22, then
                        // masked to 0..15 and 0..63 so any angle lands in range, negative ones
                        // included. Example: v_angle 1024 gives 2 + 6 = 8; h_angle 5000 gives 9 +
                        // 22 = 31; v_angle -4000 gives -7 + 6 = -1, masked to 15.
                        int v_angle_idx = v_angle / 512;
                        int h_angle_idx = h_angle / 512;
                        v_angle_idx += 6;
                        h_angle_idx += 22;
                        v_angle_idx &= 15;
                        h_angle_idx &= 63;
                        int adjust_x = Utils.nps_adjustment_[v_angle_idx, h_angle_idx, innocframepcd.pcd_cpoints[i].channel, 0];
                        int adjust_z = Utils.nps_adjustment_[v_angle_idx, h_angle_idx, innocframepcd.pcd_cpoints[i].channel, 1];
                        // Table entries are scaled by 0.0025 and added to x and z only, while y
                        // stays unadjusted. An entry of 40 shifts x by 0.1.
                        float offset_x = (float)(adjust_x * 0.0025);
                        float offset_z = (float)(adjust_z * 0.0025);
                        innocframepcd.pcd_cpoints[i].x = temp_x + offset_x;
                        innocframepcd.pcd_cpoints[i].y = temp_y;
                        innocframepcd.pcd_cpoints[i].z = temp_z + offset_z;
                        innocframepcd.pcd_cpoints[i].roi = cframe_tempor.cpoints[i].in_roi;
                        innocframepcd.pcd_cpoints[i].facet = cframe_tempor.cpoints[i].facet;
                        innocframepcd.pcd_cpoints[i].is_2nd_return = cframe_tempor.cpoints[i].is_2nd_return;
                        innocframepcd.pcd_cpoints[i].multi_return = cframe_tempor.cpoints[i].multi_return;
                        innocframepcd.pcd_cpoints[i].confid_level = cframe_tempor.cpoints[i].confid_level;
                        innocframepcd.pcd_cpoints[i].flag = cframe_tempor.cpoints[i].flags;
                        innocframepcd.pcd_cpoints[i].elongation = cframe_tempor.cpoints[i].elongation;
                        innocframepcd.pcd_cpoints[i].ts_us_start = cframe_tempor.cpoints[i].ts_100us;
                        innocframepcd.pcd_cpoints[i].scan_id = cframe_tempor.cpoints[i].scan_id;
                        innocframepcd.pcd_cpoints[i].scan_idx = cframe_tempor.cpoints[i].scan_idx;
                        innocframepcd.pcd_cpoints[i].frame_id = (uint)cframe_tempor.innocframeheaer.idx;
                        innocframepcd.pcd_cpoints[i].ts_us_start = cframe_tempor.cpoints[i].ts_us_start;
                    }
                    // For .inno_pc every converted frame goes out, and continue skips the step and
                    // seek logic.
                    if (fileIsInnoPC)
                    {
                        yield return innocframepcd;
                        continue;
                    }
                    //解析创建进度条时初始化的调节参数，即后退是上一帧的时间戳，前进是下一帧的时间戳
                    if (StepByStepFrame && IsPrevious)
                    {
                        //判断是否存在于文件中，这样一帧一缓冲下一帧就不会继续添加到inno_pcd的bag中
                        if (innocframepcd.frame_id == ReadFileOffset)
                        {
                            // Stepping back returns the frame whose id equals ReadFileOffset and
                            // records it in preFrameID; the loop does not break here.
                            preFrameID = innocframepcd.frame_id;
                            yield return this.innocframepcd;
                        }
                        else if (innocframepcd.frame_id > ReadFileOffset)
                        {
                            // When a frame with a higher id comes first, the target frame is
                            // missing. ReadFileOffset moves to that id and null is yielded instead
                            // of a frame, so a caller must handle null items.
                            Debug.Log("文件有丢帧。。。上一帧中出现:" + innocframepcd.frame_id);
                            Global.Instance.Notifications("警告", "该文件在第" + innocframepcd.frame_id + "帧处存在数据缺失", "Attention",
                                "This file has missing data at frame " + innocframepcd.frame_id, true);
                            //为了获取deeplearning的三个检测结果
                            ReadFileOffset = innocframepcd.frame_id;
                            yield return null;
                        }
                        // Frames below ReadFileOffset fall through both tests and are skipped.
                        continue;
                    }

                
                    // Stepping forward yields at most one frame and then ends the iteration with
                    // break.
                    if (StepByStepFrame && !IsPrevious)
                    {
                        
                        //判断是否存在于文件中，这样一帧一缓冲下一帧就不会继续添加到inno_pcd的bag中
                        if (innocframepcd.frame_id == ReadFileOffset)
                        {
                            
                            preFrameID = innocframepcd.frame_id;
                            ReadFileOffset = innocframepcd.frame_id;
                            yield return this.innocframepcd;
                            break;
                        }
                        else if (innocframepcd.frame_id <= (ReadFileOffset + 1))
                        {
                            // Ids up to ReadFileOffset + 1 are skipped without a notice. Example
                            // with ReadFileOffset 10 and ids 9, 11, 13: 9 and 11 are skipped, and
                            // 13 is reported as missing data and returned.
                            continue;
                        }
                        Debug.Log("文件有丢帧。。。xia一帧中出现:" + innocframepcd.frame_id);
                        Global.Instance.Notifications("警告", "该文件在第" + innocframepcd.frame_id + "帧处存在数据缺失", "Attention",
                            "This file has missing data at frame " + innocframepcd.frame_id, true);
                        // Any id beyond ReadFileOffset + 1 is taken as the next frame after a gap,
                        // reported and returned; on this path ReadFileOffset is not changed.
                        preFrameID = innocframepcd.frame_id;
                        yield return this.innocframepcd;
                        break;

                    }
                    // Normal play starts at the frame id ReadFileOffset that the slider chose.
                    if (innocframepcd.frame_id < ReadFileOffset)
                    {
                        // Frames before the start are dropped without touching preFrameID.
                        continue;
                    }
                    //检测是否已经存在当前循环的帧中
                    if (preFrameID != 0 && innocframepcd.frame_id > (preFrameID + 1) && !IsDraging)
                    {
                        // A jump of more than one id since the last yielded frame raises a notice,
                        // unless preFrameID is 0 or the slider is being dragged. Example:
                        // preFrameID 20 followed by frame 23 gives a notice, while frame 21 does
                        // not.
                        Global.Instance.Notifications("警告", "该文件在第" + innocframepcd.frame_id + "帧处存在数据缺失", "Attention",
                            "This file has missing data at frame " + innocframepcd.frame_id, true);
                    }
                    // preFrameID is a field, so the last yielded id carries over into later runs
                    // of this iterator and feeds their gap checks.
                    preFrameID = innocframepcd.frame_id;
                    yield return this.innocframepcd;
                }
                else
                {

                    // Raw pcap packet path. Points of one frame are gathered across packets in
                    // pcd_cpoints_pcap_innopc_bag, counted by item_number, and a frame is emitted
                    // when the frame id changes or the end marker arrives.
                    byte[] srcBytes = (byte[])cframe;
                    // A 70-byte packet with byte 2 equal to 10 is the end marker. The points
                    // gathered so far are yielded as the last frame with no step or seek
                    // filtering, and the marker itself still goes through the conversion below.
                    if (srcBytes.Length == 70 && srcBytes[2] == 10)
                    {
                        innocframepcd.item_number = item_number;
                        innocframepcd.pcd_cpoints = new inno_point_pcd[item_number];
                        Array.Copy(pcd_cpoints_pcap_innopc_bag, innocframepcd.pcd_cpoints, item_number);
                        yield return innocframepcd;
                    }
                    // The native call writes its output into dstBytes, and all offsets read below
                    // refer to that output, not to srcBytes.
                    UDPClient.inno_lidar_convert_to_xyz_pointcloud(srcBytes, dstBytes, dstBytes.Length,false);
                    uint total_item_number = Utils.Instance.Inno_BitConvertToUint32(dstBytes, 10);
                    int inno_pkt_header = Utils.Instance.Inno_BitConvertToUint16(dstBytes, 0);
                    // Output without the 0x176A magic number at offset 0 is ignored and adds no
                    // points.
                    if (inno_pkt_header == 0x176A)
                    {
                        byte lidarType = dstBytes[15];
                        InnoItemType = dstBytes[38];
                        // The 64-bit frame id at offset 26 is cut to 32 bits.
                        newFrameID = (uint)Utils.Instance.Inno_BitConvertToUint64(dstBytes, 26);
                        // A new id closes the frame being built, and its points are copied out of
                        // the shared buffer into a fresh array of item_number entries. frame_id 0
                        // means no frame is open yet, so the first packet only starts one.
                        if (newFrameID != innocframepcd.frame_id && innocframepcd.frame_id != 0)
                        {
                            innocframepcd.item_number = item_number;
                            innocframepcd.pcd_cpoints = new inno_point_pcd[item_number];
                            Array.Copy(pcd_cpoints_pcap_innopc_bag, innocframepcd.pcd_cpoints, item_number);
                            //未检测时走这条分支，也会根据类型解析，这样可以实现和.inno_pc一样的文件

                            if (fileIsInnoPC)
                            {
                                yield return innocframepcd;
                            }
                            //解析创建进度条时初始化的调节参数，即后退是上一帧的时间戳，前进是下一帧的时间戳
                            else if (StepByStepFrame && IsPrevious)
                            {
                                //判断是否存在于文件中，这样一帧一缓冲下一帧就不会继续添加到inno_pcd的bag中
                                if (innocframepcd.frame_id == ReadFileOffset)
                                {
                                    // As with sphere frames, stepping back returns the frame whose
                                    // id equals ReadFileOffset. It yields null after moving
                                    // ReadFileOffset when a later id comes first, and yields
                                    // nothing for earlier frames.
                                    preFrameID = innocframepcd.frame_id;
                                    yield return this.innocframepcd;
                                }
                                else if (innocframepcd.frame_id > ReadFileOffset)
                                {
                                    Debug.Log("文件有丢帧。。。上一帧中出现:" + innocframepcd.frame_id);
                                    Global.Instance.Notifications("警告", "该文件在第" + innocframepcd.frame_id + "帧处存在数据缺失", "Attention",
                                        "This file has missing data at frame " + innocframepcd.frame_id, true);
                                    //为了获取deeplearning的三个检测结果
                                    ReadFileOffset = innocframepcd.frame_id;
                                    yield return null;
                                }
                            }
                            else
                            {
                                
                                //解析创建进度条时初始化的调节参数，即后退是上一帧的时间戳，前进是下一帧的时间戳

                                if (StepByStepFrame && !IsPrevious)
                                {
                                    //判断是否存在于文件中，这样一帧一缓冲下一帧就不会继续添加到inno_pcd的bag中
                                    if (innocframepcd.frame_id == ReadFileOffset)
                                    {
                                        // Stepping forward returns the target frame and ends the
                                        // iteration. Frames below it, and the frame with id
                                        // ReadFileOffset + 1, yield nothing while building goes
                                        // on.
                                        preFrameID = innocframepcd.frame_id;
                                        ReadFileOffset = innocframepcd.frame_id;
                                        yield return this.innocframepcd;
                                        break;
                                    }
                                    else if (innocframepcd.frame_id > (ReadFileOffset + 1))
                                    {
                                        // An id past ReadFileOffset + 1 is reported as missing
                                        // data. Unlike on the sphere path, ReadFileOffset moves to
                                        // that id before the frame is returned and the iteration
                                        // ends.
                                        Debug.Log("文件有丢帧。。。xia一帧中出现:" + innocframepcd.frame_id);
                                        Global.Instance.Notifications("警告", "该文件在第" + innocframepcd.frame_id + "帧处存在数据缺失", "Attention",
                                            "This file has missing data at frame " + innocframepcd.frame_id, true);
                                        //为了获取deeplearning的三个检测结果
                                        ReadFileOffset = innocframepcd.frame_id;
                                        preFrameID = innocframepcd.frame_id;
                                        yield return this.innocframepcd;
                                        break;
                                    }
                                }
                                // Normal play starts at the frame id ReadFileOffset that the slider chose.
                                else if (innocframepcd.frame_id >= ReadFileOffset) {
                                    //检测是否已经存在当前循环的帧中
                                    if (preFrameID != 0 && innocframepcd.frame_id > (preFrameID + 1))
                                    {
                                        // Normal play yields frames from ReadFileOffset on; a jump
                                        // of more than one id past preFrameID raises a notice, and
                                        // IsDraging is not tested on this path.
                                        Global.Instance.Notifications("警告", "该文件在第" + innocframepcd.frame_id + "帧处存在数据缺失", "Attention",
                                            "This file has missing data at frame " + innocframepcd.frame_id, true);
                                    }
                                    preFrameID = innocframepcd.frame_id;
                                    yield return this.innocframepcd;
                                }

                                
                            }
                            
                            // A fresh object replaces the one just handled, so a frame a caller
                            // already received is not changed while the next one is built; the
                            // shared buffer is refilled from index 0.
                            this.innocframepcd = new inno_cframe_pcd();
                            item_number = 0;
                            
                            
                        }
                        
                        // Each packet sets the open frame's id and its start time (divided by
                        // 1,000,000), so the last packet of a frame decides its ts_us_start.
                        this.innocframepcd.frame_id = newFrameID;
                        // The point count is a 24-bit little-endian value in bytes 39 to 41: bytes
                        // 0x10, 0x02, 0x00 give 0x000210 = 528.
                        uint frame_num_of_pt = (uint)((dstBytes[41] << 16) | (dstBytes[40] << 8) | dstBytes[39]);
                        // The record stride comes from offset 42, so the loop steps by this size
                        // while reading only the first 30 bytes of each record.
                        int point_size = Utils.Instance.Inno_BitConvertToUint16(dstBytes, 42);
                        this.innocframepcd.ts_us_start = BitConverter.ToDouble(dstBytes, 16) / 1000000.0;
                        // size adds up the 16-bit value at offset 10 of every packet in the frame.
                        this.innocframepcd.size += Utils.Instance.Inno_BitConvertToUint16(dstBytes, 10);
                        // Point records start at byte 70 of the converted output.
                        int index = 70;

                        // Only item types 6, 8, 10 and 12 are decoded. Packets of other types
                        // still set the frame id and time but add no points.
                        if ((InnoItemType == 6) || (InnoItemType == 8) || (InnoItemType == 10) || (InnoItemType == 12))
                        {
                            // The loop stops at the header's count or when the shared buffer is
                            // full, and further points of that frame are then dropped. It also
                            // stops when a 30-byte record would run past dstBytes.
                            for (int i = 0; i < frame_num_of_pt && item_number < pcd_cpoints_pcap_innopc_bag.Length && index + 30 <= dstBytes.Length; i++)
                            {


                                inno_point_pcd pointinfo = new inno_point_pcd();
                                pointinfo.x = Utils.Instance.Inno_BitConvertToFloat(dstBytes, index);
                                pointinfo.y = Utils.Instance.Inno_BitConvertToFloat(dstBytes, index + 4);
                                pointinfo.z = Utils.Instance.Inno_BitConvertToFloat(dstBytes, index + 8);
                                // radius is read with BitConverter, which uses the machine's byte
                                // order, while x, y and z go through Utils.
                                pointinfo.radius = BitConverter.ToSingle(dstBytes, index + 12);

                                // Bits of the 16-bit word at 18 are 0-9 scan_id, 10-11 roi, 12-14
                                // facet and 15 multi_return. Example: 0x2405 gives scan_id 5, roi
                                // 1, facet 2 and multi_return 0.
                                ushort first_flag = (ushort)(dstBytes[index + 18] | (dstBytes[index + 19] << 8));
                                pointinfo.scan_id = (ushort)(first_flag & 0x3ff);
                                pointinfo.roi = (byte)((first_flag >> 10) & 0x3);
                                pointinfo.facet = (byte)((first_flag >> 12) & 0x7);
                                pointinfo.multi_return = (byte)((dstBytes[index + 19] >> 7) & 0x1);

                                // In the word at 20, bits 0-13 are scan_idx and bits 14-15 are
                                // type.
                                ushort second_flag = (ushort)(dstBytes[index + 20] | (dstBytes[index + 21] << 8));
                                pointinfo.scan_idx = (ushort)(second_flag & 0x3fff);
                                pointinfo.type = (byte)((second_flag >> 14) & 0x3);

                                pointinfo.refl = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 22);
                                pointinfo.intensity = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 24);
                                // Byte 26 holds elongation in its low 7 bits and is_2nd_return in
                                // the top bit; byte 27 gives a 3-bit channel from 0 to 7.
                                pointinfo.elongation = (byte)(dstBytes[index + 26] & 0x7f);
                                pointinfo.is_2nd_return = (byte)(dstBytes[index + 26] >> 7);
                                pointinfo.channel = (byte)((dstBytes[index + 27]) & 0x7);
                                pointinfo.ring_id = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 28);
                                pointinfo.frame_id = this.innocframepcd.frame_id;
                                // Points go into the shared buffer, not into innocframepcd, until
                                // the frame closes.
                                pcd_cpoints_pcap_innopc_bag[item_number] = pointinfo;
                                item_number++;
                                index = index + point_size;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Source of Set_Spherical_CoordinateValue. Runs of type-1 (sphere) packets with the same
        /// frame id become one inno_cframe each; every record of item size (header offset 42) starts
        /// with the packed inno_cpoint fields. A pcap's other packets are handed on as they are
        /// (byte[]), and then its 70-byte end marker, unless it held sphere frames (they are whole).
        /// An .inno_pc file is read from byte offset.
        /// </summary>
        public IEnumerable Getcframe_Velnovik(string path, long offset)
        {
            // The extension test ignores case here. For a pcap the offset argument is not used,
            // since ReadFileAsIEnumerable gets only the path.
            bool isPcap = path.ToLower().EndsWith(".pcap");
            bool sphereFrames = false;
            List<inno_cpoint> points = new List<inno_cpoint>();
            inno_cframe frame = new inno_cframe();
            foreach (byte[] packet in isPcap ? ReadFileAsIEnumerable(path) : InnoPcPackets(path, offset))
            {
                // Sphere packets carry item type 1 at byte 38, and the 70-byte end marker never
                // counts as one.
                bool sphere = packet[38] == 1 && !(packet.Length == 70 && packet[2] == 10);
                ulong id = Utils.Instance.Inno_BitConvertToUint64(packet, 26);
                // Points are grouped while packets keep the same frame id. A different id or any
                // non-sphere packet closes the open frame first, so a frame is yielded before the
                // packet that ended it.
                if (points.Count > 0 && (!sphere || id != frame.innocframeheaer.idx))
                {
                    frame.innocframeheaer.item_number = (uint)points.Count;
                    // ToArray makes a new array per frame, so clearing points afterwards leaves
                    // the yielded frame's points intact.
                    frame.cpoints = points.ToArray();
                    yield return frame;
                    points.Clear();
                }
                if (!sphere)
                {
                    // Non-sphere packets pass through only for pcap files and only until the first
                    // sphere packet. After that, and always for .inno_pc files, they are dropped,
                    // the end marker included.
                    if (isPcap && !sphereFrames)
                    {
                        yield return packet;
                    }
                    continue;
                }
                sphereFrames = true;
                if (points.Count == 0)
                {
                    // The first packet of a frame supplies the frame's id and start time, a double
                    // at offset 16 that is not scaled here.
                    frame.innocframeheaer.idx = id;
                    frame.innocframeheaer.ts_us_start = BitConverter.ToDouble(packet, 16);
                }
                // 24-bit point count from bytes 39 to 41 and record size from offset 42, the same
                // layout the converter output uses.
                int count = packet[39] | packet[40] << 8 | packet[41] << 16;
                int itemSize = Utils.Instance.Inno_BitConvertToUint16(packet, 42);
                // The header (54 or 70 bytes) is what the packet size leaves before the records.
                int header = (int)Utils.Instance.Inno_BitConvertToUint32(packet, 10) - count * itemSize;
                for (int i = 0; i < count; i++)
                {
                    // Example: a packet size of 1054 with 40 records of 25 bytes gives a header of
                    // 54, so record i starts at 54 + 25·i. MemoryMarshal.Read copies
                    // sizeof(inno_cpoint) bytes in machine byte order and throws if fewer bytes
                    // remain in the packet.
                    points.Add(System.Runtime.InteropServices.MemoryMarshal.Read<inno_cpoint>(packet.AsSpan(header + i * itemSize)));
                }
            }
            // After the last packet, a frame still being built is yielded.
            if (points.Count > 0)
            {
                frame.innocframeheaer.item_number = (uint)points.Count;
                frame.cpoints = points.ToArray();
                yield return frame;
            }
        }

        /// <summary>
        /// The packets of an .inno_pc file from byte offset (54-byte headers as the recorder writes
        /// them); a short read, a wrong magic number or a size beyond the file ends them.
        /// </summary>
        IEnumerable<byte[]> InnoPcPackets(string path, long offset)
        {
            // The stream stays open while the caller enumerates and is closed when enumeration
            // finishes or the enumerator is disposed.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                byte[] header = new byte[54];
                // Each pass reads a 54-byte header, and reading stops unless the magic number
                // 0x176A sits at offset 0.
                while (fs.Read(header, 0, 54) == 54 && Utils.Instance.Inno_BitConvertToUint16(header, 0) == 0x176A)
                {
                    uint size = Utils.Instance.Inno_BitConvertToUint32(header, 10);
                    // size < 54 is tested first so that the unsigned size - 54 cannot wrap. A
                    // packet claiming more bytes than remain ends the sequence instead of
                    // throwing. Example: a size of 1054 needs 1000 more bytes.
                    if (size < 54 || size - 54 > fs.Length - fs.Position)
                    {
                        break;
                    }
                    byte[] packet = new byte[size];
                    header.CopyTo(packet, 0);
                    // The packet holds its header followed by the body, and ReadExactly fills all
                    // size - 54 remaining bytes.
                    fs.ReadExactly(packet, 54, (int)size - 54);
                    yield return packet;
                }
            }
        }

        /// <summary>
        /// Decodes an .inno_pc file from byte position ReadFileOffset without grouping sphere
        /// packets. Each packet goes through the native converter, and points gather in the shared
        /// buffer until the frame id changes.
        /// </summary>
        public IEnumerable<inno_cframe_pcd> PlayInno_PC(string inno_pcPath)
        {
// Clears the shared buffer and starts from an empty frame with frame_id 0, so points or a partly
// built frame left by an earlier reader are not carried over.
ResetInnopcAttributes();

            using (FileStream fs = new FileStream(inno_pcPath, FileMode.Open, FileAccess.Read))
            {
                int headerLen = 70;
                byte[] headerBytes = new byte[headerLen];
                bool canread = true;
                byte[] srcBytes = new byte[0];
                const int dstBytesLenth = 65535;
                byte[] dstBytes = new byte[dstBytesLenth];
                ushort first_flag;
                uint second_flag;
                uint item_number = 0;
                byte lidarType = 0;

                uint newFrameID = 0;
                int index = 70;
                fs.Seek(ReadFileOffset, SeekOrigin.Begin);
                while (canread)
                {
                    int readedHeaderLen = fs.Read(headerBytes, 0, headerLen);
                    uint packetSize = readedHeaderLen < headerLen ? 0 : Utils.Instance.Inno_BitConvertToUint32(headerBytes, 10);
                    // Reading stops on a short header, a size below 70 or a size larger than what
                    // remains from the header's start. The frame being built is then yielded even
                    // with no points, so an empty or exhausted file still yields one frame with an
                    // empty array.
                    if (readedHeaderLen < headerLen || packetSize < headerLen || packetSize > fs.Length - (fs.Position - headerLen))
                    {
                        canread = false;
                        innocframepcd.item_number = item_number;
                        innocframepcd.pcd_cpoints = new inno_point_pcd[item_number];
                        Array.Copy(pcd_cpoints_pcap_innopc_bag, innocframepcd.pcd_cpoints, item_number);
                        yield return innocframepcd;
                        break;
                    }
                    srcBytes = new byte[packetSize];
                    // Steps back over the header so that the whole packet, header included, is
                    // read into srcBytes.
                    fs.Seek(fs.Position - headerLen, SeekOrigin.Begin);
                    fs.Read(srcBytes, 0, srcBytes.Length);
                    // Converted output goes to dstBytes, and everything below reads that output.
                    UDPClient.inno_lidar_convert_to_xyz_pointcloud(srcBytes, dstBytes, dstBytesLenth, false);
                    uint innotek_item_number = Utils.Instance.Inno_BitConvertToUint32(dstBytes, 10);
                    int inno_pkt_header = Utils.Instance.Inno_BitConvertToUint16(dstBytes, 0);
                    // Packets whose output lacks 0x176A add nothing.
                    if (inno_pkt_header == 0x176A)
                    {
                        lidarType = dstBytes[15];
                        byte InnoItemType = dstBytes[38];
                        newFrameID = (uint)Utils.Instance.Inno_BitConvertToUint64(dstBytes, 26);
                        // A new id closes the current frame: its points are copied into a fresh
                        // array and yielded, then a new object and a zero count start the next
                        // frame. frame_id 0 means nothing is open, so the first packet never
                        // yields.
                        if (newFrameID != innocframepcd.frame_id && innocframepcd.frame_id != 0)
                        {
                            innocframepcd.item_number = item_number;
                            innocframepcd.pcd_cpoints = new inno_point_pcd[item_number];
                            Array.Copy(pcd_cpoints_pcap_innopc_bag, innocframepcd.pcd_cpoints, item_number);
                            yield return innocframepcd;
                            innocframepcd = new inno_cframe_pcd();
                            item_number = 0;
                        }

                        this.innocframepcd.frame_id = newFrameID;
                        uint frame_num_of_pt = (uint)((dstBytes[41] << 16) | (dstBytes[40] << 8) | dstBytes[39]);
                        // The record stride is kept in the item_size field rather than in a local,
                        // so its last value remains after this reader.
                        item_size = Utils.Instance.Inno_BitConvertToUint16(dstBytes, 42);
                        this.innocframepcd.ts_us_start = BitConverter.ToDouble(dstBytes, 16) / 1000000.0;
                        this.innocframepcd.size += Utils.Instance.Inno_BitConvertToUint16(dstBytes, 10);
                        index = 70;

                        // Types 6, 8, 10 and 12 use the layout decoded in
                        // Set_Spherical_CoordinateValue, stepped by item_size.
                        if ((InnoItemType == 6) || (InnoItemType == 8) || (InnoItemType == 10) || (InnoItemType == 12))
                        {
                            for (int i = 0; i < frame_num_of_pt && item_number < pcd_cpoints_pcap_innopc_bag.Length && index + 30 <= dstBytes.Length; i++)
                            {
                                inno_point_pcd pointinfo = new inno_point_pcd();
                                pointinfo.x = Utils.Instance.Inno_BitConvertToFloat(dstBytes, index);
                                pointinfo.y = Utils.Instance.Inno_BitConvertToFloat(dstBytes, index + 4);
                                pointinfo.z = Utils.Instance.Inno_BitConvertToFloat(dstBytes, index + 8);
                                pointinfo.radius = BitConverter.ToSingle(dstBytes, index + 12);

                                first_flag = (ushort)(dstBytes[index + 18] | (dstBytes[index + 19] << 8));
                                pointinfo.scan_id = (ushort)(first_flag & 0x3ff);
                                pointinfo.roi = (byte)((first_flag >> 10) & 0x3);
                                pointinfo.facet = (byte)((first_flag >> 12) & 0x7);
                                pointinfo.multi_return = (byte)((dstBytes[index + 19] >> 7) & 0x1);

                                second_flag = (ushort)(dstBytes[index + 20] | (dstBytes[index + 21] << 8));
                                pointinfo.scan_idx = (ushort)(second_flag & 0x3fff);
                                pointinfo.type = (byte)((second_flag >> 14) & 0x3);

                                pointinfo.refl = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 22);
                                pointinfo.intensity = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 24);
                                pointinfo.elongation = (byte)(dstBytes[index + 26] & 0x7f);
                                pointinfo.is_2nd_return = (byte)(dstBytes[index + 26] >> 7);
                                pointinfo.channel = (byte)((dstBytes[index + 27]) & 0x7);
                                pointinfo.ring_id = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 28);
                                pointinfo.frame_id = this.innocframepcd.frame_id;
                                this.pcd_cpoints_pcap_innopc_bag[item_number] = pointinfo;
                                item_number++;
                                index = index + item_size;
                            }
                        }
                        else if (lidarType == 0 && InnoItemType == 4)
                        {
                            // Item type 4 from lidar type 0 uses a fixed 26-byte stride, and the
                            // index + 27 bound keeps the two-byte ring_id read at index + 25
                            // inside dstBytes.
                            for (int i = 0; i < frame_num_of_pt && item_number < pcd_cpoints_pcap_innopc_bag.Length && index + 27 <= dstBytes.Length; i++)
                            {
                                inno_point_pcd pointinfo = new inno_point_pcd();
                                pointinfo.x = BitConverter.ToSingle(dstBytes, index);
                                pointinfo.y = BitConverter.ToSingle(dstBytes, index + 4);
                                pointinfo.z = BitConverter.ToSingle(dstBytes, index + 8);
                                pointinfo.radius = BitConverter.ToSingle(dstBytes, index + 12);

                                // In the word at 18, bits 0-8 are scan_id, bits 9-10 are roi and
                                // bits 11-13 are facet.
                                ushort nNewFormatByte = (ushort)(dstBytes[index + 18] | (dstBytes[index + 19] << 8));
                                pointinfo.scan_id = (ushort)(nNewFormatByte & 0x1ff);
                                pointinfo.roi = (byte)((nNewFormatByte >> 9) & 0x3);
                                pointinfo.facet = (byte)((nNewFormatByte >> 11) & 0x7);
                                pointinfo.multi_return = (byte)((dstBytes[index + 19] >> 1) & 0x1);

                                // In the 32-bit little-endian word at 20, bit 0 is is_2nd_return,
                                // 1-14 scan_idx, 15-23 refl (0 to 511), 24-25 type, 26-29
                                // elongation and 30-31 channel. Example: 0x00008003 gives
                                // is_2nd_return 1, scan_idx 1 and refl 1.
                                uint nByteFour = (uint)(dstBytes[index + 20] | (dstBytes[index + 21] << 8) | (dstBytes[index + 22] << 16) | (dstBytes[index + 23] << 24));
                                pointinfo.is_2nd_return = (byte)(nByteFour & 0x1);
                                pointinfo.scan_idx = (ushort)((nByteFour >> 1) & 0x3fff);
                                pointinfo.refl = (ushort)((nByteFour >> 15) & 0x1ff);
                                pointinfo.type = (byte)((nByteFour >> 24) & 0x3);
                                pointinfo.elongation = (byte)((nByteFour >> 26) & 0xf);
                                pointinfo.channel = (byte)((nByteFour >> 30) & 0x3);
                                // Intensity is not set for this layout and stays at the default of
                                // a new point.
                                pointinfo.ring_id = Utils.Instance.Inno_BitConvertToUint16(dstBytes, index + 25);
                                pointinfo.frame_id = this.innocframepcd.frame_id;
                                this.pcd_cpoints_pcap_innopc_bag[item_number] = pointinfo;
                                item_number++;
                                index = index + 26;
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// 每次做前提条件，就清空该对象的变量
        /// </summary>
        void ResetInnopcAttributes()
        {

            // Zeroes every entry of the shared buffer, not just those in use, and replaces
            // innocframepcd so that its size and id restart from defaults.
            Array.Clear(pcd_cpoints_pcap_innopc_bag, 0, pcd_cpoints_pcap_innopc_bag.Length);
            innocframepcd = new inno_cframe_pcd();
        }

        /// <summary>
        /// 根据不同的文件类型，找到初始的文件偏移量（针对单帧读取）；　
        /// </summary>
        public void ChioseStartFrameByType()
        {
            // The first matching test wins. The .pcd, .pcap and .bag tests are case-sensitive
            // substring checks, while .csv and the .inno_pc forms lowercase the path and .inno_pc
            // must end it. If nothing matches, ReadFileOffset is left as it was.
            if (FilePath.Contains(".pcd"))
            {
                // For .pcd, .pcap, .csv and .inno_pc files the start comes from a helper given
                // realFrameid and MaxFrameCount; for .inno_pc it is the byte position that the
                // .inno_pc readers seek to.
                ReadFileOffset = GetIDPPCDStartIndex(FilePath, realFrameid, MaxFrameCount);
            }
            else if (FilePath.Contains(".pcap"))
            {
                ReadFileOffset = GetIDPPCAPStartIndex(FilePath, realFrameid, MaxFrameCount);
            }
            else if (FilePath.Contains(".bag"))
            {
                // For .bag and Apollo files the frame id itself becomes the start.
                ReadFileOffset = realFrameid;
            }
            else if (FilePath.ToLower().Contains(".csv"))
            {
                ReadFileOffset = GetIDPCSVStartIndex(FilePath, realFrameid, MaxFrameCount);
            }
            else if (FilePath.ToLower().EndsWith(".inno_pc") || FilePath.ToLower().EndsWith(".inno_pc_xyz"))
            {
                ReadFileOffset = GetIDPStartIndex(FilePath, realFrameid, MaxFrameCount);
            }
            else if (JudgeFileIsApollo(FilePath))
            {
                ReadFileOffset = realFrameid;
            }
        }
    }
}
