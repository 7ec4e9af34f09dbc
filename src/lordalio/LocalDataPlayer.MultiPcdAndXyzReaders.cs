/*
 * Reads recorded point-cloud files and turns their packets into frames for playback.
 * Readfile_MultiPcd_ is a coroutine that walks a file list one slider step per file and pulls each
 * file's frames from Getcframe_Pcd. It packs each frame's points into a main mesh and, in ROI
 * mode, a second mesh, then waits out the recorded gap between frames, scaled by PlaySpeed, before
 * loading them. GetcframeXYZ and Getcframe are lazy iterators over a stream of packets that start
 * with the 0x176A magic value: each reads a packet header, decodes that packet's point records and
 * yields the finished frame when the frame id changes. Everything runs against the partial class's
 * shared playback state, such as realFrameid, MaxFrameCount, frame_id, Pause and the controller's
 * PlaySpeed, which also decides which frames and points the readers keep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Draverix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Michsky.UI.Shift;

using Logger = Draverix.Logger;
using beltarix_cframe_pcd = Draverix.inno_cframe_pcd;



namespace lordalio
{
    public partial class LocalDataPlayer : MonoBehaviour
    {
        /// <summary>
        /// Coroutine that plays a list of files as one sequence, one file per slider step, starting
        /// at realFrameid. The list ends with the empty entry after the trailing ';', so the slider
        /// runs from 1 to files.Length - 1, the number of files. Each frame's points are split into
        /// two meshes when falcon_roi_mode is on.
        /// </summary>
        IEnumerator Readfile_MultiPcd_(string[] files)
        {
            // Each run starts with an empty cached frame list.
            innopc_cframeList.Clear();
            // Without the trailing ';' the last file would be left out.
            MaxFrameCount = files.Length - 1;
            // The slider counts files, so its top value is the last file's step: "a;b;c;" splits
            // into four entries and gives a maximum of 3.
            Slider_DataPlayer.mainSlider.maxValue = MaxFrameCount;
            // Step 0 has no file, so a fresh start or a reset position is moved to step 1, which
            // reads files[0].
            if (realFrameid == 0) realFrameid = 1;
            // The loop resumes from realFrameid, so playback continues from the stored position,
            // and step j always maps to files[j - 1].
            for (int j = realFrameid; j <= MaxFrameCount; j += 1)
            {
                FilePath = files[j - 1];
                // Each file is one slider step and is read whole, whatever offset a single file left.
                foreach (beltarix_cframe_pcd cframe in Getcframe_Pcd(FilePath, 0))
                {
                    // A fresh attribute set per frame. The facet and intensity arrays are indexed
                    // like the points of their mesh.
                    PointAttributes pa = new PointAttributes(SysConfig.Instance.MAXPOINTS);
                    // The frame's point count sizes every per-frame buffer: 16 message bytes (four
                    // floats) and four extra ints per point. For example, 1,000 points give 16,000
                    // bytes and 4,000 ints.
                    int pointcount = (int)cframe.item_number;
                    byte[] message0 = new byte[pointcount * 16];
                    byte[] message1 = null;
                    // reflectance_POINTs is a class field that is replaced for each frame and
                    // handed to the loader as the main mesh's reflectance array.
                    reflectance_POINTs = new int[pointcount];

                    int[] extra0 = new int[pointcount * 4];
                    int[] extra1 = null;
                    int[] reflectance1 = null;
                    PointAttributes pa1 = null;

                    // The ROI buffers are allocated only in ROI mode. Outside it they stay null,
                    // and every point takes the main branch below, so they are never indexed.
                    if (falcon_roi_mode)
                    {
                        message1 = new byte[pointcount * 16];
                        extra1 = new int[pointcount * 4];
                        reflectance1 = new int[pointcount];
                        pa1 = new PointAttributes(pointcount);
                    }


                    // Points are written through converters that wrap the message buffers, and
                    // those buffers are what go to the loader. The second converter wraps null
                    // when ROI mode is off and is then never selected.
                    ConverterByteFloat cbf_beltarix_pointxyz = new ConverterByteFloat() { mybytes = message0 };
                    ConverterByteFloat cbf_beltarix_pointxyz2 = new ConverterByteFloat() { mybytes = message1 };
                    // Each mesh has its own dense counter, so its data is packed from index 0 with
                    // no gaps left by points routed to the other mesh.
                    int target_idx_0 = 0;
                    int target_idx_1 = 0;
                    for (int i = 0; i < pointcount; i++)
                    {
                        int channel = cframe.pcd_cpoints[i].channel;
                        int roi = cframe.pcd_cpoints[i].roi;
                        int scan_idx = cframe.pcd_cpoints[i].scan_idx;
                        int scan_id = cframe.pcd_cpoints[i].scan_id;

                        ConverterByteFloat local_cbf_beltarix_pointxyz = null;
                        int point_position;
                        int[] preExtra;
                        int[] preReflectance;
                        PointAttributes prePa;

                        // In ROI mode a point with a nonzero roi goes to the second mesh. For
                        // example, roi values 0, 2, 0 put the first and third points at main
                        // indexes 0 and 1 (float offsets 0 and 4) and the second point at ROI
                        // index 0.
                        if (falcon_roi_mode && roi != 0)
                        {
                            local_cbf_beltarix_pointxyz = cbf_beltarix_pointxyz2;
                            point_position = target_idx_1 * 4;
                            target_idx_1++;
                            preExtra = extra1;
                            preReflectance = reflectance1;
                            prePa = pa1;
                        }
                        else
                        {
                            local_cbf_beltarix_pointxyz = cbf_beltarix_pointxyz;
                            // point_position counts floats and ints, four slots per point. x, y
                            // and z fill the first three message floats, and the fourth float
                            // keeps its zero initial value.
                            point_position = target_idx_0 * 4;
                            target_idx_0++;
                            preExtra = extra0;
                            preReflectance = reflectance_POINTs;
                            prePa = pa;
                        }

                        uint refl = cframe.pcd_cpoints[i].refl;
                        float x = cframe.pcd_cpoints[i].x;
                        float y = cframe.pcd_cpoints[i].y;
                        float z = cframe.pcd_cpoints[i].z;

                        // Each mesh has its own attributes, at the dense index of the point.
                        prePa.byteAttributeDic["facet"][point_position / 4] = cframe.pcd_cpoints[i].facet;
                        prePa.intAttributeDic["intensity"][point_position / 4] = cframe.pcd_cpoints[i].intensity;
                        // Reflectance is truncated to 16 bits before it is stored as an int; for
                        // example, 70,000 becomes 4,464.
                        preReflectance[point_position / 4] = (ushort)refl;

                        local_cbf_beltarix_pointxyz.myfloats[point_position] = x;
                        local_cbf_beltarix_pointxyz.myfloats[point_position + 1] = y;
                        local_cbf_beltarix_pointxyz.myfloats[point_position + 2] = z;
                        // The extras go in the fixed order channel, scan_id, scan_idx, roi. The
                        // loader is given the packed count times four ints, which matches this
                        // layout.
                        preExtra[point_position] = channel;
                        preExtra[point_position + 1] = scan_id;
                        preExtra[point_position + 2] = scan_idx;
                        preExtra[point_position + 3] = roi;


                    }

                    // The first frame (Old still 0) only seeds the recorded clock, and the stored
                    // delta keeps its current value.
                    if (Beltarix_ts_Old == 0) { Beltarix_ts_Old = Beltarix_ts_Now = cframe.ts_us_start; }
                    else
                    {
                        Beltarix_ts_Now = cframe.ts_us_start;
                        // The delta is the recorded gap between this frame's start and the
                        // previous frame's start, in the frame timestamp's own units.
                        Beltarix_ts_Delta = Beltarix_ts_Now - Beltarix_ts_Old;
                        // A gap above 5 is treated as a jump in the recording and replaced by 0.1,
                        // so playback does not stall on it: Old 10 and Now 30 give a delta of 0.1,
                        // not 20. Both branches move Old forward, so each delta is measured from
                        // the previous frame.
                        if (Beltarix_ts_Delta > 5) { Beltarix_ts_Old = Beltarix_ts_Now = cframe.ts_us_start; Beltarix_ts_Delta = 0.1; }
                        else
                        {
                            Beltarix_ts_Old = Beltarix_ts_Now = cframe.ts_us_start;
                        }
                    }
                    // A zero delta, such as two frames with the same start time, skips the wait
                    // and restarts the wall clock instead.
                    if (Beltarix_ts_Delta == 0)
                    {
                        Unity_ts_Old = Unity_ts_Now = System.DateTime.Now.Ticks;
                    }
                    else
                    {
                        Unity_ts_Now = System.DateTime.Now.Ticks;
                        // DateTime ticks are 100 ns each.
                        Unity_ts_Delta = (Unity_ts_Now - Unity_ts_Old) / TimeSpan.TicksPerSecond;
                        // Below normal speed the recorded gap is stretched by 1 / PlaySpeed, so a
                        // 0.1 gap at speed 0.5 becomes 0.2. At speed 1 or above the gap is used
                        // unscaled.
                        if (LocalDataController.Instance.PlaySpeed < 1f)
                        {
                            Beltarix_Unity_Delta = Beltarix_ts_Delta / LocalDataController.Instance.PlaySpeed - Unity_ts_Delta;
                        }
                        else
                        {
                            Beltarix_Unity_Delta = Beltarix_ts_Delta - Unity_ts_Delta;
                        }

                        // Only the part of the gap not already spent since the last upload is
                        // waited, so decoding and meshing time counts toward it. A zero or
                        // negative remainder means the frame is late, and it is shown without
                        // waiting.
                        if (Beltarix_Unity_Delta > 0) { WFS = new WaitForSeconds((float)(Beltarix_Unity_Delta)); yield return WFS; }

                    }
                    // A mesh is loaded only if it received points. The main mesh uses topic 0 and
                    // the ROI mesh topic 1, and the lengths passed are 16 bytes and 4 ints per
                    // packed point, so only the filled part of each buffer is used.
                    if (target_idx_0 > 0)
                    {
                        pa.timestamp = cframe.ts_us_start;
                        PointCloud.Instance.LoadMeshFromWSWithTopic(message0, target_idx_0 * 16, extra0, target_idx_0 * 4, 0, 0, (int)cframe.frame_id, reflectance_POINTs, true, pa);
                    }
                    if (target_idx_1 > 0)
                    {
                        pa1.timestamp = cframe.ts_us_start;
                        PointCloud.Instance.LoadMeshFromWSWithTopic(message1, target_idx_1 * 16, extra1, target_idx_1 * 4, 0, 1, (int)cframe.frame_id, reflectance1, true, pa1);
                    }
                    currentLocalFilesFrame = cframe;

                    // The time is taken after the meshes are loaded, so the next frame's elapsed
                    // time is measured from this upload.
                    Unity_ts_Old = System.DateTime.Now.Ticks;

                    message1 = null;
                    extra1 = null;
                }




                // File name, slider and progress are updated once per file, after all of its
                // frames, so they point at the file just finished.
                LocalDataController.Instance.Tip_FileName_Player.text = Path.GetFileName(files[j - 1]);

                realFrameid = j;
                Slider_DataPlayer.mainSlider.value = j;
                FrameIndex_ForRecord = (int)(Slider_DataPlayer.mainSlider.value);
                LocalDataController.Instance.Tip_PlayProgress.text = "[ " + j + " / " + MaxFrameCount + " ]";

                // A pause leaves the loop with realFrameid on the file just shown, so a run
                // resuming from realFrameid plays that file again. The restart below is skipped
                // because Pause is still set.
                if (Pause)
                {
                    break;
                }
                else yield return null;

                // Step mode plays one file after a rendered frame, then clears the flag and
                // pauses; yield break also skips the restart after the loop.
                if (StepByStepFrame)
                {
                    StepByStepFrame = false;
                    Player_Pause();

                    yield break;
                }

            }

            // Reaching the end without a pause starts playback again from the first file.
            if (!Pause) { realFrameid = 1; Player_Play(); }

        }
        //生成CframeXYZ
        public IEnumerable<CframeXyz> GetcframeXYZ(string openfile, long offset)
        {
            // The header length depends on the device byte read below. For any other byte value it
            // stays 0, neither reading branch runs, and nothing is yielded.
            int innodatapacketheadcount = 0;

            // The stream is opened for each enumeration and disposed when the iterator finishes or
            // the caller disposes the enumerator.
            using (FileStream fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                BeltarixXyzPoint point = default(BeltarixXyzPoint);
                CframeXyz cframexyz = default(CframeXyz);
                byte[] xyzpoint = new byte[30];

                byte[] innodatapacketreserved = new byte[16];
                // The first 16 bytes are a preamble whose last byte picks the layout: 1, 2 or 4
                // means 70-byte packet headers and 30-byte points, and 0 means 54-byte headers and
                // 26-byte points.
                fs.Read(innodatapacketreserved, 0, 16);
                int deviceindex = innodatapacketreserved[15];
                if (deviceindex == 1 || deviceindex == 2 || deviceindex == 4) { innodatapacketheadcount = 70; xyzpoint = new byte[30]; }
                else if (deviceindex == 0) { innodatapacketheadcount = 54; xyzpoint = new byte[26]; }

                // preFrame_id holds the low 32 bits of the last frame id seen in this call and is
                // used to count distinct frames into frame_id. Because it starts at 0, a first
                // frame whose id is 0 is not counted.
                int preFrame_id = 0;
                //内嵌数据包头
                #region
                ushort magicnumber = 0x176A;
                uint subframe_size = 0;
                double ts_start_us = 0;
                ulong frame_idx = 0;
                uint item_number = 0;
                ushort item_size = 0;
                ushort flag_value = 0;
                bool is_reflec_mode = false;
                #endregion
                byte[] innodatapacketheader = new byte[innodatapacketheadcount];

                int packet_count = 0;
                long offsetPoint = 0;
                // One header object is reused for every frame. idx, start and end times and
                // item_number are reset at each frame change, conf_level is rewritten from every
                // packet, and the other fields keep the values set here.
                beltarix_cframe_header cframeheader = new beltarix_cframe_header()
                {
                    version = 7,
                    flags = 0,
                    checksum = 0,
                    idx = 0,
                    sub_idx = 0,
                    sub_seq = 0,
                    ts_us_start = 0,
                    ts_us_end = 0,
                    type = 2,
                    topic = 0,
                    item_number = 0,
                    conf_level = 255,
                    source_id = 0
                };





                // One MAXPOINTS array is reused for all frames and yielded by reference, and it is
                // cleared when iteration resumes after a frame change. A caller must therefore use
                // or copy the points before advancing.
                beltarix_point[] beltarix_points = new beltarix_point[SysConfig.Instance.MAXPOINTS];
                // offset is counted from the file start, not from the end of the 16-byte preamble.
                fs.Seek(offset, SeekOrigin.Begin);
                bool currentcframe = true;

                if (deviceindex == 0)
                {
                    while (true)
                    {
                        // Each pass reads one packet header; a short read means the end of the
                        // file.
                        Array.Clear(innodatapacketheader, 0, innodatapacketheadcount);
                        int r = fs.Read(innodatapacketheader, 0, innodatapacketheadcount);
                        offsetPoint += innodatapacketheadcount;
                        if (r < innodatapacketheadcount)
                        {
                            // At end of file the frame in progress is yielded only if more than
                            // one of its packets was kept, so a final frame made of a single
                            // packet is dropped.
                            if (packet_count > 1)
                            {
                                cframeheader.ts_us_end = ts_start_us;
                                cframexyz.innocframeheaer = cframeheader;
                                cframexyz.points = beltarix_points;
                                yield return cframexyz;
                                yield break;
                            }
                            else
                                yield break;
                        }

                        // A wrong magic value leaves the loop; the code after it reports an error
                        // for realFrameid and still yields the points gathered so far.
                        if (BitConverter.ToUInt16(innodatapacketheader, 0) != magicnumber)
                        {
                            break;
                        }
                        // Header fields are little-endian: packet size at byte 10, start time as a
                        // double at 16, a 64-bit frame id at 26, a 24-bit point count at 39, point
                        // size at 42 and flags at 48.
                        subframe_size = (uint)(innodatapacketheader[10] + (innodatapacketheader[11] << 8) + (innodatapacketheader[12] << 16) + (innodatapacketheader[13] << 24));
                        ts_start_us = BitConverter.ToDouble(innodatapacketheader, 16);  //帧开始时间
                        ulong ProtocolVersion = innodatapacketheader[24];
                        ulong ChannelNumber = innodatapacketheader[25];
                        frame_idx = (uint)(innodatapacketheader[26] + (innodatapacketheader[27] << 8) + (innodatapacketheader[28] << 16) + (innodatapacketheader[29] << 24)) + ((ulong)innodatapacketheader[30] << 32) + ((ulong)innodatapacketheader[31] << 40) + ((ulong)innodatapacketheader[32] << 48) + ((ulong)innodatapacketheader[33] << 56);
                        byte SyncMode = innodatapacketheader[34];
                        byte SyncSatus = innodatapacketheader[35];
                        byte ReservedAlarm = innodatapacketheader[38];
                        // For example, bytes 0x10, 0x27, 0x00 at 39 to 41 give 0x2710, which is
                        // 10,000 points.
                        item_number = (uint)((innodatapacketheader[41] << 16) + (innodatapacketheader[40] << 8) + (innodatapacketheader[39]));  //当点有几点
                        item_size = (ushort)(innodatapacketheader[42] + (innodatapacketheader[43] << 8));
                        flag_value = (ushort)(innodatapacketheader[48] + (innodatapacketheader[49] << 8));
                        // Bit 1 of the flags selects reflectance mode, and bits 5-6 give
                        // conf_level; 0x0062 sets reflectance mode and conf_level 3.
                        is_reflec_mode = (flag_value & (1 << 1)) == (1 << 1);
                        cframeheader.conf_level = (byte)((flag_value & (3 << 5)) >> 5);

                        int Azi_t_div_2_lsb = innodatapacketheader[50];
                        int Ele_t_div_2_lsb = innodatapacketheader[51];
                        int Azi_t_div_2_msb = innodatapacketheader[52];
                        int Ele_t_div_2_msb = innodatapacketheader[53];

                        // Skipped packets never raise packet_count. After a skipped frame, this
                        // therefore restarts the header at the next kept id, and no empty frame is
                        // yielded for the skipped one.
                        if (packet_count == 0)
                        {
                            cframeheader.idx = frame_idx;
                            cframeheader.ts_us_start = ts_start_us;
                            // offset is a frame's first packet (GetIDPStartIndex), so that frame
                            // is whole and shown.
                            currentcframe = true;
                        }



                        // A new id means the previous frame is complete. It takes this packet's
                        // start time as its end time and is yielded, and this packet is then read
                        // as the first packet of the next frame.
                        if (cframeheader.idx != frame_idx)
                        {
                            cframeheader.ts_us_end = ts_start_us;
                            cframexyz.innocframeheaer = cframeheader;
                            cframexyz.points = beltarix_points;
                            if (currentcframe)
                                yield return cframexyz;
                            else
                                currentcframe = true;

                            Array.Clear(beltarix_points, 0, beltarix_points.Length);
                            packet_count = 0;
                            cframeheader.idx = frame_idx;//当前帧id
                            cframeheader.ts_us_start = ts_start_us;//帧头时间
                            cframeheader.item_number = 0;
                            offsetPoint = 0;

                        }
                        // frame_id counts distinct frame ids seen across calls, this packet's frame
                        // included, so a yielded frame's count is its position. The frame-skip
                        // test below depends on it.
                        if (preFrame_id != (int)frame_idx)
                        {
                            frame_id++;
                            preFrame_id = (int)frame_idx;
                        }
                        // At PlaySpeed 2 or more, only frames whose count is a multiple of
                        // PlaySpeed are kept; at 3, those counted 3, 6, 9 and so on. Other packets
                        // are passed over by seeking subframe_size minus the header already read,
                        // so subframe_size includes the header.
                        if (LocalDataController.Instance.PlaySpeed >= 2f && frame_id % LocalDataController.Instance.PlaySpeed != 0)
                        {
                            fs.Seek(fs.Position + subframe_size - innodatapacketheadcount, SeekOrigin.Begin);
                            continue;
                        }

                        // A point record longer than the buffer ends reading through the error
                        // path after the loop.
                        if (item_number > 0 && item_size > xyzpoint.Length)
                        {
                            break;
                        }

                        packet_count++;

                        for (uint nint = 0; nint < item_number; nint++)
                        {
                            // Only item_size bytes are read into the shared buffer, which is
                            // zeroed only after a point is stored.
                            fs.Read(xyzpoint, 0, item_size);
                            offsetPoint += item_size;
                            point.x = BitConverter.ToSingle(xyzpoint, 0);
                            point.y = BitConverter.ToSingle(xyzpoint, 4);
                            point.z = BitConverter.ToSingle(xyzpoint, 8);
                            point.radius = BitConverter.ToSingle(xyzpoint, 12);
                            point.ts_10us = (ushort)(xyzpoint[16] + (xyzpoint[17] << 8));

                            // In the 26-byte layout, bits 0-8 are scan_id, 9-10 are in_roi and
                            // 11-13 are facet; for example, 0x0A05 gives scan_id 5, in_roi 1 and
                            // facet 1.
                            ushort first_flag = (ushort)(xyzpoint[18] + (xyzpoint[19] << 8));
                            point.scan_id = (ushort)(first_flag & 0x1FF);
                            point.in_roi = (byte)((first_flag & 0x600) >> 9);
                            point.facet = (byte)((first_flag & 0x3800) >> 11);


                            // From bit 0 the second word packs the second-return flag (1 bit),
                            // scan_idx (14 bits), the reflectance value (9), type (2), elongation
                            // (4) and channel (2).
                            uint second_flag = (uint)(xyzpoint[20] + (xyzpoint[21] << 8) + (xyzpoint[22] << 16) + (xyzpoint[23] << 24));

                            point.is_2nd_return = second_flag & 0x1;
                            point.scan_idx = (second_flag & 0x7FFE) >> 1;
                            point.refl = (ushort)((second_flag & 0xFF8000) >> 15);
                            point.type = (byte)((second_flag & 0x3000000) >> 24);
                            point.elongation = (byte)((second_flag & 0x3C000000) >> 26);
                            point.channel = (byte)((second_flag & 0xC0000000) >> 30);

                            if (item_size >= 26)
                            {
                                point.ring_id = Draverix.Utils.Instance.Beltarix_BitConvertToUint16(xyzpoint, 24);

                            }


                            // Points with no positive radius, or beyond the array's capacity, are
                            // read past but not stored, so item_number counts stored points only.
                            if (point.radius > 0 && cframeheader.item_number < beltarix_points.Length)
                            {
                                uint itm_index = cframeheader.item_number;

                                // While SkipFrameTimer is at least 1 and realFrameid is below
                                // MaxFrameCount - 1, points are read but not stored, and the frame
                                // is yielded empty. With MaxFrameCount 10 this holds while
                                // realFrameid is below 9.
                                if (!(Instance.SkipFrameTimer >= 1f && realFrameid < MaxFrameCount - 1))
                                {
                                    beltarix_points[itm_index].radius = point.radius;
                                    beltarix_points[itm_index].x = point.x;
                                    beltarix_points[itm_index].y = point.y;
                                    beltarix_points[itm_index].z = point.z;
                                    beltarix_points[itm_index].radius = point.radius;
                                    // This is ts_10us scaled by 0.1 plus the packet's offset from
                                    // the frame start scaled by 0.01. For example, ts_10us 50 in a
                                    // packet 200 after the frame start gives 5 + 2 = 7, and the
                                    // cast drops any fraction.
                                    beltarix_points[itm_index].ts_100us = (uint)(point.ts_10us * 0.1f + (ts_start_us - cframeheader.ts_us_start) * 0.01f);//相对偏移
                                    // Both terms are in seconds if the header counts microseconds
                                    // and ts_10us counts ten-microsecond ticks.
                                    beltarix_points[itm_index].ts_us_start = ts_start_us / 1000000 + point.ts_10us / 100000.0;
                                    beltarix_points[itm_index].scan_id = point.scan_id;
                                    beltarix_points[itm_index].scan_idx = point.scan_idx;
                                    // flags starts as the channel and gains bit 3 when in_roi is
                                    // 3; channel 2 with in_roi 3 gives flags 10.
                                    beltarix_points[itm_index].flags = point.channel;
                                    beltarix_points[itm_index].channel = point.channel;
                                    beltarix_points[itm_index].facet = point.facet;
                                    beltarix_points[itm_index].is_2nd_return = beltarix_points[itm_index].multi_return = (byte)point.is_2nd_return;
                                    beltarix_points[itm_index].elongation = point.elongation;
                                    beltarix_points[itm_index].in_roi = point.in_roi;
                                    if (point.in_roi == 3)
                                    {
                                        beltarix_points[itm_index].flags |= 8;       //set ROI_POINT_NOT_REFLECTION_FLAG      
                                    }

                                    // The 9-bit value is stored as refl in reflectance mode and as
                                    // intensity otherwise, and the other field stays at the zero
                                    // left by the clear.
                                    if (is_reflec_mode)
                                    {
                                        beltarix_points[itm_index].refl = point.refl;
                                    }
                                    else
                                    {
                                        beltarix_points[itm_index].intensity = point.refl;
                                    }

                                    cframeheader.item_number++;
                                    Array.Clear(xyzpoint, 0, xyzpoint.Length);

                                }

                            }
                        }

                    }
                    //出错的点也转出来
                    MonoSingleton<LocalDataConverterUIController>.Instance.Error_BeltarixDatePacke_Tip(realFrameid);
                    // This point is reached only through a break. The header is closed with the
                    // last packet's start time, and the partial frame is yielded as the final one.
                    cframeheader.ts_us_end = ts_start_us;
                    cframexyz.innocframeheaer = cframeheader;
                    cframexyz.points = beltarix_points;
                    yield return cframexyz;
                    yield break;
                }
                else if (deviceindex == 1 || deviceindex == 2 || deviceindex == 4)
                {
                    // This is the same packet walk as the 54-byte layout; only the decoding of
                    // point records differs.
                    while (true)
                    {
                        Array.Clear(innodatapacketheader, 0, innodatapacketheadcount);
                        int r = fs.Read(innodatapacketheader, 0, innodatapacketheadcount);
                        offsetPoint += innodatapacketheadcount;
                        if (r < innodatapacketheadcount)
                        {
                            if (packet_count > 1)
                            {
                                cframeheader.ts_us_end = ts_start_us;
                                cframexyz.innocframeheaer = cframeheader;
                                cframexyz.points = beltarix_points;
                                yield return cframexyz;
                                yield break;
                            }
                            else
                                yield break;
                        }
                        if (BitConverter.ToUInt16(innodatapacketheader, 0) != magicnumber)
                        {
                            break;
                        }
                        subframe_size = (uint)(innodatapacketheader[10] + (innodatapacketheader[11] << 8) + (innodatapacketheader[12] << 16) + (innodatapacketheader[13] << 24));
                        ts_start_us = BitConverter.ToDouble(innodatapacketheader, 16);  //帧开始时间
                        ulong ProtocolVersion = innodatapacketheader[24];
                        ulong ChannelNumber = innodatapacketheader[25];
                        frame_idx = (uint)(innodatapacketheader[26] + (innodatapacketheader[27] << 8) + (innodatapacketheader[28] << 16) + (innodatapacketheader[29] << 24)) + ((ulong)innodatapacketheader[30] << 32) + ((ulong)innodatapacketheader[31] << 40) + ((ulong)innodatapacketheader[32] << 48) + ((ulong)innodatapacketheader[33] << 56);
                        byte SyncMode = innodatapacketheader[34];
                        byte SyncSatus = innodatapacketheader[35];
                        byte ReservedAlarm = innodatapacketheader[38];
                        item_number = (uint)((innodatapacketheader[41] << 16) + (innodatapacketheader[40] << 8) + (innodatapacketheader[39]));  //当点有几点
                        item_size = (ushort)(innodatapacketheader[42] + (innodatapacketheader[43] << 8));
                        flag_value = (ushort)(innodatapacketheader[48] + (innodatapacketheader[49] << 8));
                        is_reflec_mode = (flag_value & (1 << 1)) == (1 << 1);
                        cframeheader.conf_level = (byte)((flag_value & (3 << 5)) >> 5);

                        int Azi_t_div_2_lsb = innodatapacketheader[50];
                        int Ele_t_div_2_lsb = innodatapacketheader[51];
                        int Azi_t_div_2_msb = innodatapacketheader[52];
                        int Ele_t_div_2_msb = innodatapacketheader[53];

                        if (packet_count == 0)
                        {
                            cframeheader.idx = frame_idx;
                            cframeheader.ts_us_start = ts_start_us;
                            currentcframe = true;
                        }



                        if (cframeheader.idx != frame_idx)
                        {
                            cframeheader.ts_us_end = ts_start_us;
                            cframexyz.innocframeheaer = cframeheader;
                            cframexyz.points = beltarix_points;
                            if (currentcframe)
                                yield return cframexyz;
                            else
                                currentcframe = true;

                            Array.Clear(beltarix_points, 0, beltarix_points.Length);
                            packet_count = 0;
                            cframeheader.idx = frame_idx;//当前帧id
                            cframeheader.ts_us_start = ts_start_us;//帧头时间
                            cframeheader.item_number = 0;
                            offsetPoint = 0;

                        }
                        if (preFrame_id != (int)frame_idx)
                        {
                            frame_id++;
                            preFrame_id = (int)frame_idx;
                        }
                        if (LocalDataController.Instance.PlaySpeed >= 2f && frame_id % LocalDataController.Instance.PlaySpeed != 0)
                        {
                            fs.Seek(fs.Position + subframe_size - innodatapacketheadcount, SeekOrigin.Begin);
                            continue;
                        }

                        if (item_number > 0 && item_size > xyzpoint.Length)
                        {
                            break;
                        }

                        packet_count++;

                        for (uint nint = 0; nint < item_number; nint++)
                        {
                            fs.Read(xyzpoint, 0, item_size);
                            offsetPoint += item_size;
                            point.x = BitConverter.ToSingle(xyzpoint, 0);
                            point.y = BitConverter.ToSingle(xyzpoint, 4);
                            point.z = BitConverter.ToSingle(xyzpoint, 8);
                            point.radius = BitConverter.ToSingle(xyzpoint, 12);
                            point.ts_10us = (ushort)(xyzpoint[16] + (xyzpoint[17] << 8));
                            // In the 30-byte layout, bits 0-9 are scan_id, 10-11 are in_roi, 12-14
                            // are facet and bit 15 is multi_return; for example, 0x1C07 gives
                            // scan_id 7, in_roi 3 and facet 1.
                            ushort flags = (ushort)(xyzpoint[18] + (xyzpoint[19] << 8));
                            point.scan_id = (ushort)(flags & 0x3FF);
                            point.in_roi = (byte)((flags & 0xC00) >> 10);
                            point.facet = (byte)((flags & 0x7000) >> 12);

                            point.multi_return = (byte)((byte)(xyzpoint[19] & (1 << 7)) >> 7);

                            // Bytes 20-21 hold scan_idx in bits 0-13 and type in bits 14-15.
                            // Reflectance and intensity follow as separate 16-bit values, and byte
                            // 26 carries elongation in its low 7 bits with the second-return flag
                            // in the top bit.
                            flags = (ushort)(xyzpoint[20] + (xyzpoint[21] << 8));
                            point.scan_idx = (ushort)(flags & 0x3FFF);
                            point.type = (byte)((flags & 0xC000) >> 14);
                            point.refl = Draverix.Utils.Instance.Beltarix_BitConvertToUint16(xyzpoint, 22);
                            point.intensity = Draverix.Utils.Instance.Beltarix_BitConvertToUint16(xyzpoint, 24);
                            point.elongation = (byte)(xyzpoint[26] & 0x7F);
                            point.is_2nd_return = (byte)((byte)(xyzpoint[26] & (1 << 7)) >> 7);
                            point.channel = (byte)(xyzpoint[27] & 0x07);


                            point.ring_id = Draverix.Utils.Instance.Beltarix_BitConvertToUint16(xyzpoint, 28);


                            if (point.radius > 0 && cframeheader.item_number < beltarix_points.Length)
                            {
                                uint itm_index = cframeheader.item_number;

                                if (!(Instance.SkipFrameTimer >= 1f && realFrameid < MaxFrameCount - 1))
                                {
                                    beltarix_points[itm_index].radius = point.radius;
                                    beltarix_points[itm_index].x = point.x;
                                    beltarix_points[itm_index].y = point.y;
                                    beltarix_points[itm_index].z = point.z;
                                    beltarix_points[itm_index].radius = point.radius;
                                    beltarix_points[itm_index].ts_100us = (uint)(point.ts_10us * 0.1f + (ts_start_us - cframeheader.ts_us_start) * 0.01f);//相对偏移
                                    beltarix_points[itm_index].ts_us_start = ts_start_us / 1000000 + point.ts_10us / 100000.0;
                                    beltarix_points[itm_index].scan_id = point.scan_id;
                                    beltarix_points[itm_index].scan_idx = point.scan_idx;
                                    beltarix_points[itm_index].flags = point.channel;
                                    beltarix_points[itm_index].channel = point.channel;
                                    beltarix_points[itm_index].facet = point.facet;
                                    beltarix_points[itm_index].is_2nd_return = beltarix_points[itm_index].multi_return = (byte)point.is_2nd_return;
                                    beltarix_points[itm_index].elongation = point.elongation;
                                    beltarix_points[itm_index].in_roi = point.in_roi;
                                    if (point.in_roi == 3)
                                    {
                                        beltarix_points[itm_index].flags |= 8;       //set ROI_POINT_NOT_REFLECTION_FLAG      
                                    }

                                    // Unlike the 26-byte layout, both values are stored whatever
                                    // the reflectance-mode flag says.
                                    beltarix_points[itm_index].refl = point.refl;
                                    beltarix_points[itm_index].intensity = point.intensity;

                                    cframeheader.item_number++;
                                    Array.Clear(xyzpoint, 0, xyzpoint.Length);

                                }

                            }
                        }

                    }
                    //出错的点也转出来
                    MonoSingleton<LocalDataConverterUIController>.Instance.Error_BeltarixDatePacke_Tip(realFrameid);
                    // As in the other layout, the partial frame is closed with the last packet's
                    // start time and yielded last.
                    cframeheader.ts_us_end = ts_start_us;
                    cframexyz.innocframeheaer = cframeheader;
                    cframexyz.points = beltarix_points;
                    yield return cframexyz;
                    yield break;
                }
            }
        }
        public IEnumerable<Cframe> Getcframe(string openfile)
        {
            // Only the 70-byte header layout is read, with no preamble or device byte, and reading
            // starts at byte 0.
            byte[] innodatapacketheader = new byte[70];
            using (FileStream fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                // One Cframe object is filled and yielded for each kept frame; its status fields
                // are zeroed once below.
                Cframe cframe = new Cframe();

                long offset = 0;//存上一次位置，orders update curent frame，low fresh rate,high throughput
                #region
                //内嵌数据包头
                #region
                ushort magicnumber = 0x176A;
                uint subframe_size = 0;
                double ts_start_us = 0;
                uint idx = 0;
                uint item_number = 0;
                ushort item_size = 0;

                ushort flag_value = 0;
                bool is_reflec_mode = false;

                int Azi_t_div_2_lsb = 0;
                int Ele_t_div_2_lsb = 0;
                int Azi_t_div_2_msb = 0;
                int Ele_t_div_2_msb = 0;
                #endregion


                cframe.cframe_sd.thermometer = 0;
                cframe.cframe_sd.calsys_time = 0;
                cframe.cframe_sd.scan_step = 0;
                cframe.cframe_sd.mirror_rotator_angle = 0;
                cframe.cframe_sd.mirror_mirror_angle = 0;
                cframe.cframe_sd.scan_speed = 0;
                cframe.cframe_sd.mirror_stability = 0;
                cframe.cframe_sd.error_code = 0;
                cframe.cframe_sd.alarm_code = 0;
                cframe.cframe_sd.lp_curve_side = 0;
                cframe.cframe_sd.lp_curve_dir = 0;
                #endregion

                // Points are decoded into this array, which is cleared at a frame change.
                beltarix_point[] beltarix_points = new beltarix_point[SysConfig.Instance.MAXPOINTS];
                fs.Seek(offset, SeekOrigin.Begin);
                // itm_index is both the next free slot and the current frame's point count.
                int itm_index = 0;

                int total_item_numer = 0;
                while (true)
                {
                    Array.Clear(innodatapacketheader, 0, 54);
                    // A short read ends the iteration at once, so points gathered for the frame in
                    // progress are not yielded.
                    int r = fs.Read(innodatapacketheader, 0, 70);
                    if (r < 70)
                    {
                        yield break;
                    }
                    // A wrong magic value goes on to the error tip and a final yield of the frame
                    // so far.
                    if (BitConverter.ToUInt16(innodatapacketheader, 0) != magicnumber)
                    {
                        break;
                    }
                    subframe_size = (uint)(innodatapacketheader[10] + (innodatapacketheader[11] << 8) + (innodatapacketheader[12] << 16) + (innodatapacketheader[13] << 24));
                    ts_start_us = BitConverter.ToDouble(innodatapacketheader, 16);  //帧开始时间
                    // 64-bit little-endian frame id; idx keeps its low 32 bits.
                    idx = (uint)Draverix.Utils.Instance.Inno_BitConvertToUint64(innodatapacketheader, 26);
                    item_number = (uint)((innodatapacketheader[41] << 16) + (innodatapacketheader[40] << 8) + (innodatapacketheader[39]));  //当点有几点
                    item_size = (ushort)(innodatapacketheader[42] + (innodatapacketheader[43] << 8));
                    flag_value = (ushort)(innodatapacketheader[48] + (innodatapacketheader[49] << 8));
                    is_reflec_mode = (flag_value & (1 << 1)) == (1 << 1);

                    Azi_t_div_2_lsb = innodatapacketheader[50];
                    Ele_t_div_2_lsb = innodatapacketheader[51];
                    Azi_t_div_2_msb = innodatapacketheader[52];
                    Ele_t_div_2_msb = innodatapacketheader[53];


                    // The first packet starts the frame, so only a later id change counts as new.
                    if (itm_index == 0)
                    {
                        cframe.idx = idx;
                        cframe.ts_us_start = ts_start_us;
                    }
                    // On a new id the finished frame is yielded only if it has more than 1000
                    // points, so 800 points would be dropped. After the reset the loop is left,
                    // and later frames are not read in this call.
                    if (cframe.idx != idx)
                    {
                        if (itm_index > 1000)
                        {
                            cframe.item_number = (uint)itm_index;
                            yield return cframe;
                        }
                        Array.Clear(beltarix_points, 0, beltarix_points.Length);
                        cframe.idx = idx;
                        cframe.ts_us_start = ts_start_us;
                        offset += (36 + item_size * item_number);
                        itm_index = 0;
                        break;
                    }
                    else
                    {
                        // A packet is refused if its records are shorter than the 28 bytes decoded
                        // below, if it would overflow the remaining capacity, or if its total size
                        // exceeds an int. For example, with 100 slots left, a packet of 120 points
                        // stops reading.
                        if ((item_number > 0 && item_size < 28) || item_number > beltarix_points.Length - itm_index || (long)item_size * item_number > int.MaxValue)
                        {
                            break;
                        }
                        // A packet's records are read in one block and decoded at offsets of nint
                        // * item_size; the third record (nint 2) of 30-byte records starts at byte
                        // 60.
                        byte[] xyzpoint = new byte[(int)item_size * (int)item_number];
                        fs.Read(xyzpoint, 0, (int)(item_size * item_number));
                        for (uint nint = 0; nint < item_number; nint++)
                        {
                            beltarix_points[itm_index].x = BitConverter.ToSingle(xyzpoint, (int)nint * item_size);
                            beltarix_points[itm_index].y = BitConverter.ToSingle(xyzpoint, (int)nint * item_size + 4);
                            beltarix_points[itm_index].z = BitConverter.ToSingle(xyzpoint, (int)nint * item_size + 8);
                            beltarix_points[itm_index].distance_m = BitConverter.ToSingle(xyzpoint, (int)nint * item_size + 12);
                            beltarix_points[itm_index].ts_10us = (ushort)(xyzpoint[(int)nint * item_size + 16] + (xyzpoint[(int)nint * item_size + 17] << 8));

                            // This uses the same bit layout as the 30-byte records: line_id in
                            // bits 0-9, in_roi in 10-11, facet in 12-14 and multi_return in bit
                            // 15.
                            ushort first_flag = (ushort)(xyzpoint[(int)nint * item_size + 18] + (xyzpoint[(int)nint * item_size + 19] << 8));
                            beltarix_points[itm_index].line_id = (ushort)(first_flag & 0x3FF);
                            beltarix_points[itm_index].in_roi = (byte)((first_flag & 0xC00) >> 10);
                            beltarix_points[itm_index].facet = (byte)((first_flag & 0x7000) >> 12);
                            beltarix_points[itm_index].multi_return = (byte)((first_flag & 0x8000) >> 15);

                            ushort second_flag = (ushort)(xyzpoint[(int)nint * item_size + 20] + (xyzpoint[(int)nint * item_size + 21] << 8));
                            beltarix_points[itm_index].scan_idx = (ushort)(second_flag & 0x3FFF);
                            beltarix_points[itm_index].type = (byte)((second_flag & 0xC000) >> 14);
                            beltarix_points[itm_index].refl = (ushort)(xyzpoint[(int)nint * item_size + 22] + (xyzpoint[(int)nint * item_size + 23] << 8));
                            beltarix_points[itm_index].intensity = (ushort)(xyzpoint[(int)nint * item_size + 24] + (xyzpoint[(int)nint * item_size + 25] << 8));
                            beltarix_points[itm_index].elongation = (byte)(xyzpoint[(int)nint * item_size + 26] & 0x7F);
                            beltarix_points[itm_index].channel = (byte)(xyzpoint[(int)nint * item_size + 27] & 0x07);

                            // ring_id needs bytes 28-29, so only records of at least 30 bytes
                            // carry one and shorter records get 0. At item_size 30 the third
                            // record's ring_id is at bytes 88-89.
                            if (item_size >= 30) beltarix_points[itm_index].ring_id = Draverix.Utils.Instance.Beltarix_BitConvertToUint16(xyzpoint, (int)nint * item_size + 28);
                            else beltarix_points[itm_index].ring_id = 0;

                            itm_index++;
                        }
                        total_item_numer += itm_index;
                    }
                }
                // This point is reached only through a break. The tip reports realFrameid, and the
                // frame is yielded with the points counted so far.
                LocalDataConverterUIController.Instance.Error_BeltarixDatePacke_Tip(realFrameid);
                cframe.item_number = (uint)itm_index;
                yield return cframe;
            }
        }
    }
}
