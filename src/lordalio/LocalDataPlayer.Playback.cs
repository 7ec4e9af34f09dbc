/*
 * Plays recorded point-cloud files frame by frame as Unity coroutines. SwitchFrameType picks a
 * reader from the file extension and yields frames, ending with a null that stops the consumer.
 * Readfiles plays one file, and Readfiles_MultiRecord steps through mutipleFiles with the Apollo
 * reader. For each frame they split points into a main mesh and, when falcon_roi_mode is on, a roi
 * mesh, and hand both to PointCloud. They pace frames against the recorded timestamps and move the
 * progress slider. They share realFrameid, frame_id, the timestamp fields, SkipFrameTimer and the
 * IsDraging/StepByStepFrame flags with the rest of the partial class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Draverix;
using UnityEngine;
using UnityEngine.UI;
using ConverterByteFloat = Draverix.ConverterByteFloat;
using beltarix_cframe_pcd = Draverix.inno_cframe_pcd;
using beltarix_point_pcd = Draverix.inno_point_pcd;


namespace lordalio
{
    public partial class LocalDataPlayer : MonoBehaviour
    {
	    #region Instance

	    /// <summary>
	    /// Coroutine for single-file playback. The while body runs at most once, because every path
	    /// through it ends in break or yield break; leaving it with continued false is what ends
	    /// the playback loop.
	    /// </summary>
	    IEnumerator Readfiles()
	    {
		    while (continued)
		    {
			    if (File.Exists(FilePath))
			    {
				    beforeDT = DateTime.Now;

				    // Reader frames come from SwitchFrameType, which always yields a final null,
				    // so the null check below is what ends this foreach normally.
				    foreach (var v in SwitchFrameType())
				    {  
					    if (v == null)
					    {
						    break;
					    }
					    DataMonitor.Instance.Frequency_DynamicData ++;

					    beltarix_cframe_pcd cframe = (beltarix_cframe_pcd)v;
					    // Copies exactly item_number points into a new array. This trims
					    // pcd_cpoints to the real count and detaches it from the reader's array,
					    // so currentLocalFilesFrame keeps points the reader cannot overwrite
					    // later.
					    var localP = new beltarix_point_pcd[cframe.item_number];
					    Array.Copy(cframe.pcd_cpoints, 0, localP, 0, cframe.item_number);

					    cframe.pcd_cpoints = localP;
					    // A fresh attribute set each frame, sized to the configured maximum, holds
					    // this frame's main-mesh facet, intensity and timestamp.
					    pa = new PointAttributes(SysConfig.Instance.MAXPOINTS);

					    // Speeds strictly between 1 and 2 drop frames through SkipFrameTimer
					    // instead of shortening waits. At PlaySpeed 1.5 the timer goes 0 (draw,
					    // becomes 0.5), then 0.5 (draw, becomes 1.0), then 1.0 (skip, becomes 0),
					    // so 2 of every 3 frames are drawn.
					    if (LocalDataController.Instance.PlaySpeed > 1 && LocalDataController.Instance.PlaySpeed < 2)
					    {
						    // Frames near the end are always drawn, whatever the timer says, so
						    // the last frames are not skipped.
						    if (SkipFrameTimer < 1 || realFrameid >= MaxFrameCount - 1)
						    {
							    SkipFrameTimer += (LocalDataController.Instance.PlaySpeed - 1);
							    //拖动进度条的时候，缓存帧不空，还会继续运行
							    //同时，原有的Readfiles也会继续运行
							    //会有两个线程同时读取文件。所以需要在这里加一个判断
							    if (IsDraging) yield break;
							    // Each point takes 16 bytes (four floats) in the message buffer
							    // and four ints in the extra buffer, so both are sized from
							    // item_number.
							    int real_number = (int) cframe.item_number;
							    byte[] message0 = new byte[real_number * 16];
							    byte[] message1 = null;
							    reflectance_POINTs = new int[real_number];
							    int[] extra0 = new int[real_number * 4];
							    int[] extra1 = null;
							    // The roi mesh has its own attributes, indexed like its points.
							    int[] roiReflectance = null;
							    PointAttributes roiPa = null;
							    // The roi buffers exist only in roi mode; without it CBF1 wraps
							    // null but is never selected, because the roi branch below also
							    // requires falcon_roi_mode.
							    if (falcon_roi_mode)
							    {
								    message1 = new byte[real_number * 16];
								    extra1 = new int[real_number * 4];
								    roiReflectance = new int[real_number];
								    roiPa = new PointAttributes(real_number);
							    }

							    // CBF0 wraps message0. The float writes below go through it, and
							    // message0 is the buffer later given to the mesh loader.
							    ConverterByteFloat CBF0= new ConverterByteFloat() { mybytes = message0};
							    ConverterByteFloat CBF1= new ConverterByteFloat() { mybytes = message1};
							    int target_idx_0 = 0;
							    int target_idx_1 = 0;
							    for (int i = 0; i < real_number; i++)
							    {
								    int roi = cframe.pcd_cpoints[i].roi;
								    ConverterByteFloat cbf;
								    int idx;
								    int[] ex;
								    int[] rf;
								    PointAttributes at;
		
								    // Points are packed densely into one of two meshes, each with
								    // its own counter. The third main-mesh point has target_idx_0
								    // = 2, so idx = 8: floats 8–11, extra 8–11, and reflectance
								    // and attributes at idx >> 2 = 2.
								    if (falcon_roi_mode && roi != 0)
								    {
									    cbf = CBF1;
									    idx = target_idx_1 << 2;
									    target_idx_1++;
									    ex = extra1;
									    rf = roiReflectance;
									    at = roiPa;
								    }
								    else
								    {
									    cbf = CBF0;
									    idx = target_idx_0 << 2;
									    target_idx_0++;
									    ex = extra0;
									    rf = reflectance_POINTs;
									    at = pa;
								    }

								    uint refl = cframe.pcd_cpoints[i].refl;
								    rf[idx >> 2] = (ushort) refl;
								    cbf.myfloats[idx] = cframe.pcd_cpoints[i].x;
								    cbf.myfloats[idx + 1] = cframe.pcd_cpoints[i].y;
								    cbf.myfloats[idx + 2] = cframe.pcd_cpoints[i].z;
								    at.byteAttributeDic["facet"][idx >> 2] = cframe.pcd_cpoints[i].facet;
								    at.intAttributeDic["intensity"][idx >> 2] = cframe.pcd_cpoints[i].intensity;
								    // In this path the fourth float of each point carries radius.
								    cbf.myfloats[idx + 3] = cframe.pcd_cpoints[i].radius;
								    ex[idx] = cframe.pcd_cpoints[i].channel;
								    ex[idx + 1] = cframe.pcd_cpoints[i].scan_id;
								    ex[idx + 2] = cframe.pcd_cpoints[i].scan_idx;
								    ex[idx + 3] = roi;
							    }

							    // The first frame (Beltarix_ts_Old still 0) only records its
							    // timestamp. Beltarix_ts_Delta keeps its previous value, so with
							    // the initial 0 the wait below is skipped.
							    if (Beltarix_ts_Old == 0)
							    {
								    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
							    }
							    else
							    {
								    Beltarix_ts_Now = cframe.ts_us_start;
								    Beltarix_ts_Delta = Beltarix_ts_Now - Beltarix_ts_Old;
								    // Gaps over 5 are replaced by 0.1, so a jump in the recording
								    // does not stall playback. Either way Old advances to this
								    // frame's timestamp.
								    if (Beltarix_ts_Delta > 5)
								    {
									    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
									    Beltarix_ts_Delta = 0.1;
								    }
								    else
								    {
									    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
								    }
							    }

							    if (Beltarix_ts_Delta == 0)
							    {
								    Unity_ts_Now = Unity_ts_Old = DateTime.Now.Ticks;
							    }
							    else
							    {
								    Unity_ts_Now = DateTime.Now.Ticks;
								    // The recorded gap is compared with elapsed seconds since the
								    // previous frame was drawn (Unity_ts_Old is set after
								    // drawing). Only the remainder is waited, and a zero or
								    // negative remainder (for example after a backward seek) means
								    // no wait.
								    Unity_ts_Delta = (Unity_ts_Now - Unity_ts_Old) / TimeSpan.TicksPerSecond;
								    Beltarix_Unity_Delta = Beltarix_ts_Delta - Unity_ts_Delta;
								    if (Beltarix_Unity_Delta > 0)
								    {
									    WFS = new WaitForSeconds((float) Beltarix_Unity_Delta);
									    yield return WFS;
								    }
							    }

							    // A mesh is loaded only if it received points. The sixth argument
							    // is 0 for the main mesh and 1 for the roi mesh, and lengths are
							    // point counts times 16 bytes and times 4 ints.
							    if (target_idx_0 > 0)
							    {
								    //Player也能使用，给像素赋值和颜色赋值
								    //这是Pcap的文件播放器
								    pa.timestamp = cframe.ts_us_start;
								    PointCloud.Instance.LoadMeshFromWSWithTopic(message0, target_idx_0 * 16, extra0, target_idx_0 * 4, 0, 0, (int)cframe.frame_id, reflectance_POINTs,false,pa);
							    }
							    if (target_idx_1 > 0)
							    {
								    roiPa.timestamp = cframe.ts_us_start;
								    PointCloud.Instance.LoadMeshFromWSWithTopic(message1, target_idx_1 * 16, extra1, target_idx_1 * 4, 0, 1, (int)cframe.frame_id, roiReflectance,false,roiPa);
							    }
							    // Kept as the frame currently on screen, with the trimmed point
							    // array.
							    currentLocalFilesFrame = cframe;

							    // realFrameid is clamped to 1..MaxFrameCount before it drives the
							    // slider and the "[ n / max ]" label, then advances for the next
							    // frame. A drag ends this coroutine instead.
							    if (!IsDraging)
							    {
								    realFrameid = Mathf.Clamp(realFrameid, 1, MaxFrameCount);
								    Debug.Log(realFrameid.ToString() + ":================================" +MaxFrameCount.ToString() );
								    Slider_DataPlayer.mainSlider.value = FrameIndex_ForRecord = realFrameid;
								    LocalDataController.Instance.Tip_PlayProgress.text = "[ " + FrameIndex_ForRecord.ToString() + " / " + MaxFrameCount.ToString() + " ]";
								    realFrameid++;
							    }
							    else
							    {
								    yield break;
							    }
					
							    Unity_ts_Old = DateTime.Now.Ticks;

							    // Single-step mode draws exactly one frame, clears the flag,
							    // pauses and stops the coroutine.
							    if (StepByStepFrame)
							    {
								    StepByStepFrame = false;
								    Player_Pause();
								    yield break;
							    }
							    message0 = null;
							    message1 = null;
							    extra0 = null;
							    extra1 = null;
						    }
						    else
						    {		
							    // A skipped frame is still counted: the timer drops by 1 and the
							    // slider, label and realFrameid each move one frame forward
							    // without drawing.
							    SkipFrameTimer--;
							    Slider_DataPlayer.mainSlider.value += 1;
							    FrameIndex_ForRecord = (int)Slider_DataPlayer.mainSlider.value;
							    LocalDataController.Instance.Tip_PlayProgress.text = "[ " + FrameIndex_ForRecord.ToString() + " / " + MaxFrameCount.ToString() + " ]";
							    realFrameid++;
						    }
					    }
					    else
					    {
						    // For speeds up to 1 and from 2 upward every frame yielded is drawn.
						    // In this branch the names swap: message1/extra1 hold the main mesh
						    // and message0/extra0 the roi mesh.
						    int real_number = (int) cframe.item_number;
						    byte[] message1 = new byte[real_number * 16];
						    byte[] message0 = null;
						    reflectance_POINTs = new int[real_number];
						    int[] extra1 = new int[real_number * 4];
						    int[] extra0 = null;
						    // The roi mesh has its own attributes, indexed like its points.
						    int[] roiReflectance = null;
						    PointAttributes roiPa = null;
						    if (falcon_roi_mode)
						    {
							    message0 = new byte[real_number * 16];
							    extra0 = new int[real_number * 4];
							    roiReflectance = new int[real_number];
							    roiPa = new PointAttributes(real_number);
						    }

						    ConverterByteFloat CBF1= new ConverterByteFloat() { mybytes = message1};
						    ConverterByteFloat CBF0= new ConverterByteFloat() { mybytes = message0};
						    int target_idx_1 = 0;
						    int target_idx_0 = 0;
						    for (int i = 0; i < real_number; i++)
						    
						    {
							    int ch = cframe.pcd_cpoints[i].channel;
							    int roi = cframe.pcd_cpoints[i].roi;
							    int scan_idx = cframe.pcd_cpoints[i].scan_idx;
							    int scan_id = cframe.pcd_cpoints[i].scan_id;

							    ConverterByteFloat cbf;
							    int idx;
							    int[] ex;
							    int[] rf;
							    PointAttributes at;
							    // The same routing as the skip branch with swapped names: a
							    // nonzero roi in roi mode goes to the roi mesh (CBF0), every other
							    // point to the main mesh (CBF1).
							    if (falcon_roi_mode && roi != 0) //falcon sdk 内部，roi不为0 为划重点区域 为0不划
							    {
								    cbf = CBF0;
								    idx = target_idx_0 << 2;
								    target_idx_0++;
								    ex = extra0;
								    rf = roiReflectance;
								    at = roiPa;
							    }
							    else
							    {
								    cbf = CBF1;
								    idx = target_idx_1 << 2;
								    target_idx_1++;
								    ex = extra1;
								    rf = reflectance_POINTs;
								    at = pa;
							    }

							    uint refl = cframe.pcd_cpoints[i].refl;
							    float x = cframe.pcd_cpoints[i].x;
							    float y = cframe.pcd_cpoints[i].y;
							    float z = cframe.pcd_cpoints[i].z;
							    at.byteAttributeDic["facet"][idx >> 2] = cframe.pcd_cpoints[i].facet;
							    at.intAttributeDic["intensity"][idx >> 2] = cframe.pcd_cpoints[i].intensity;
							    rf[idx >> 2] = (ushort) refl;
							    // Only x, y and z are written here; the fourth float of each point
							    // stays zero, because the buffer is freshly allocated and nothing
							    // fills it.
							    cbf.myfloats[idx] = x;
							    cbf.myfloats[idx + 1] = y;
							    cbf.myfloats[idx + 2] = z;
							    ex[idx] = ch;
							    ex[idx + 1] = scan_id;
							    ex[idx + 2] = scan_idx;
							    ex[idx + 3] = roi;
						    }

						    if (Beltarix_ts_Old == 0)
						    {
							    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
						    }
						    else
						    {
							    Beltarix_ts_Now = cframe.ts_us_start;
							    Beltarix_ts_Delta = Beltarix_ts_Now - Beltarix_ts_Old;
							    if (Beltarix_ts_Delta > 5)
							    {
								    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
								    Beltarix_ts_Delta = 0.1;
							    }
							    else
							    {
								    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
							    }
						    }

						    if (Beltarix_ts_Delta == 0)
						    {
							    Unity_ts_Now = Unity_ts_Old = DateTime.Now.Ticks;
						    }
						    else
						    {
							    Unity_ts_Now = DateTime.Now.Ticks;
							    Unity_ts_Delta = (Unity_ts_Now - Unity_ts_Old) / TimeSpan.TicksPerSecond;
							    // Here speed shortens the wait. A recorded gap of 0.1 at PlaySpeed
							    // 2 becomes 0.05, and the elapsed time since the last frame is
							    // subtracted from that.
							    Beltarix_Unity_Delta = Beltarix_ts_Delta / LocalDataController.Instance.PlaySpeed - Unity_ts_Delta;

							    if (Beltarix_Unity_Delta > 0)
							    {
								    WFS = new WaitForSeconds((float) Beltarix_Unity_Delta);
								    yield return WFS;
							    }
						    }
						    if (target_idx_1 > 0)
						    {
							    //Player也能使用，给像素赋值和颜色赋值
							    //这是Pcap的文件播放器
							    pa.timestamp = cframe.ts_us_start;
							    PointCloud.Instance.LoadMeshFromWSWithTopic(message1, target_idx_1 * 16, extra1,
								    target_idx_1 * 4, 0, 0, (int) cframe.frame_id, reflectance_POINTs,false,pa);
						    }

						    if (target_idx_0 > 0)
						    {
							    roiPa.timestamp = cframe.ts_us_start;
							    PointCloud.Instance.LoadMeshFromWSWithTopic(message0, target_idx_0 * 16, extra0,
								    target_idx_0 * 4, 0, 1, (int) cframe.frame_id, roiReflectance,false,roiPa);
						    }
						    currentLocalFilesFrame = cframe;

						    // Outside single-step mode the frame counter advances. At speed 2 or
						    // more with a nonzero frame_id, the position the reader reported
						    // replaces realFrameid before clamping.
						    if (!StepByStepFrame)
						    {
							    if (!IsDraging)
							    {
								    // Readers that skip frames count the drawn frame's position in frame_id; the others leave it 0.
								    if (LocalDataController.Instance.PlaySpeed >= 2 && frame_id > 0)
								    {
									    realFrameid = (int) frame_id;
								    }

								    realFrameid = Mathf.Clamp(realFrameid, 1, MaxFrameCount);
								    Slider_DataPlayer.mainSlider.value = FrameIndex_ForRecord = realFrameid;
								    realFrameid++;
							    }
							    else
							    {
								    // While dragging, the slider is the source of truth:
								    // realFrameid and FrameIndex_ForRecord are resynced from it,
								    // and the coroutine ends.
								    FrameIndex_ForRecord = realFrameid = (int) Slider_DataPlayer.mainSlider.value;
								    yield break;
							    }
						    }
						    else
						    {
							    // In single-step mode the slider shows realFrameid without
							    // advancing it.
							    Slider_DataPlayer.mainSlider.value = FrameIndex_ForRecord = realFrameid;
						    }

						    // The label is built from the slider value, so it matches whichever of
						    // the branches above set it.
						    LocalDataController.Instance.Tip_PlayProgress.text = "[ " + Slider_DataPlayer.mainSlider.value.ToString() + " / " + MaxFrameCount.ToString() + " ]";
						    Unity_ts_Old = DateTime.Now.Ticks;

						    if (StepByStepFrame)
						    {
							    StepByStepFrame = false;
							    Player_Pause();
							    yield break;
						    }

						    message1 = null;
						    message0 = null;
						    extra1 = null;
						    extra0 = null;
					    }
				    }
				    
				    // A short pause after the reader is exhausted, except in single-step mode.
				    if (!StepByStepFrame)
					    yield return new WaitForSeconds(0.1f);


				    // With more than one frame, reaching the end resets realFrameid to 1 and calls
				    // Player_Play, unless single-stepping. continued is cleared so this
				    // coroutine's loop ends.
				    if (MaxFrameCount > 1)
				    {
					    //自动播放
					    if (StepByStepFrame) break;
					    else
					    {
						    realFrameid = 1;
						    Player_Play();
						    continued = false;
						    break;
					    }

				    }
				    // A one-frame file only rewinds realFrameid and does not call Player_Play.
				    if (MaxFrameCount == 1)
				    {
					    realFrameid = 1;
				    }
				    break;
			    }
			    // A missing file ends playback without yielding any frame.
			    continued = false;
			    break;
		    }
	    }
	    
	    /// <summary>
	    /// Coroutine for multi-file Apollo playback. It processes frames the same way as Readfiles,
	    /// but reads each file through OpenApolloFileAndRead and moves on to the next file when one
	    /// is exhausted.
	    /// </summary>
	    IEnumerator Readfiles_MultiRecord()
	    {
		    LocalDataController.Instance.ApolloButton.SetActive(true);
		    // Starts at currentApolloFileIndex, so a run that stopped early resumes on the file it
		    // was playing.
		    for (int fileIndex = currentApolloFileIndex, len = mutipleFiles.Length; fileIndex < len-1; fileIndex ++)
		    {
			    currentApolloFileIndex = fileIndex;
			    FilePath = mutipleFiles[currentApolloFileIndex];
			    // Read position, frame counters and Apollo UI are reset only when the file differs
			    // from the last one played. Resuming the same file keeps ReadFileOffset and
			    // frame_id.
			    if (preFilePath != FilePath)
			    {
				    apolloIsFirstTimePlay = true;
				    preFilePath = FilePath;
				    frame_id=0;
				    ReadFileOffset = 0;
				    realFrameid = 1;
				    LocalDataController.Instance.Apollo_InitializeUI();
			    }
			    
			    continued = true;
			    // Frame count and slider range are set per file from the Apollo header info before
			    // any frame is read.
			    LocalFileMsg msg = GetFileMsg_Apollo(FilePath);
			    MaxFrameCount = msg.frames;
			    Slider_DataPlayer.mainSlider.maxValue = MaxFrameCount;
			    LocalDataController.Instance.Tip_FileName_Player.text = Path.GetFileName(FilePath);
			    Debug.Log(FilePath+"======");
			    while (continued)
			    {
				    if (File.Exists(FilePath))
				    {
					    beforeDT = DateTime.Now;
					    // The Apollo reader is called directly here rather than through
					    // SwitchFrameType; a null frame still ends the foreach.
					    foreach (var v in OpenApolloFileAndRead())
					    {  
						    if (v == null)
						    {
							    break;
						    }
						    DataMonitor.Instance.Frequency_DynamicData ++;

						    beltarix_cframe_pcd cframe = (beltarix_cframe_pcd)v;
						    var localP = new beltarix_point_pcd[cframe.item_number];
						    Array.Copy(cframe.pcd_cpoints, 0, localP, 0, cframe.item_number);

						    cframe.pcd_cpoints = localP;
						    pa = new PointAttributes(SysConfig.Instance.MAXPOINTS);

						    // Same speed handling as in Readfiles: between 1 and 2, frames are
						    // dropped through SkipFrameTimer.
						    if (LocalDataController.Instance.PlaySpeed > 1 && LocalDataController.Instance.PlaySpeed < 2)
						    {
							    if (SkipFrameTimer < 1 || realFrameid >= MaxFrameCount - 1)
							    {
								    SkipFrameTimer += (LocalDataController.Instance.PlaySpeed - 1);
								    //拖动进度条的时候，缓存帧不空，还会继续运行
								    //同时，原有的Readfiles也会继续运行
								    //会有两个线程同时读取文件。所以需要在这里加一个判断
								    if (IsDraging) yield break;
								    int real_number = (int) cframe.item_number;
								    byte[] message0 = new byte[real_number * 16];
								    byte[] message1 = null;
								    reflectance_POINTs = new int[real_number];
								    int[] extra0 = new int[real_number * 4];
								    int[] extra1 = null;
								    // The roi mesh has its own attributes, indexed like its points.
								    int[] roiReflectance = null;
								    PointAttributes roiPa = null;
								    if (falcon_roi_mode)
								    {
									    message1 = new byte[real_number * 16];
									    extra1 = new int[real_number * 4];
									    roiReflectance = new int[real_number];
									    roiPa = new PointAttributes(real_number);
								    }

								    ConverterByteFloat CBF0= new ConverterByteFloat() { mybytes = message0};
								    ConverterByteFloat CBF1= new ConverterByteFloat() { mybytes = message1};

								    int target_idx_0 = 0;
								    int target_idx_1 = 0;
								    for (int i = 0; i < real_number; i++)
								    {
									    int roi = cframe.pcd_cpoints[i].roi;
									    ConverterByteFloat cbf;
									    int idx;
									    int[] ex;
									    int[] rf;
									    PointAttributes at;
		
									    if (falcon_roi_mode && roi != 0)
									    {
										    cbf = CBF1;
										    idx = target_idx_1 << 2;
										    target_idx_1++;
										    ex = extra1;
										    rf = roiReflectance;
										    at = roiPa;
									    }
									    else
									    {
										    cbf = CBF0;
										    idx = target_idx_0 << 2;
										    target_idx_0++;
										    ex = extra0;
										    rf = reflectance_POINTs;
										    at = pa;
									    }

									    uint refl = cframe.pcd_cpoints[i].refl;
									    rf[idx >> 2] = (ushort) refl;
									    cbf.myfloats[idx] = cframe.pcd_cpoints[i].x;
									    cbf.myfloats[idx + 1] = cframe.pcd_cpoints[i].y;
									    cbf.myfloats[idx + 2] = cframe.pcd_cpoints[i].z;
									    at.byteAttributeDic["facet"][idx >> 2] = cframe.pcd_cpoints[i].facet;
									    at.intAttributeDic["intensity"][idx >> 2] = cframe.pcd_cpoints[i].intensity;
									    cbf.myfloats[idx + 3] = cframe.pcd_cpoints[i].radius;
									    ex[idx] = cframe.pcd_cpoints[i].channel;
									    ex[idx + 1] = cframe.pcd_cpoints[i].scan_id;
									    ex[idx + 2] = cframe.pcd_cpoints[i].scan_idx;
									    ex[idx + 3] = roi;
								    }

								    if (Beltarix_ts_Old == 0)
								    {
									    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
								    }
								    else
								    {
									    Beltarix_ts_Now = cframe.ts_us_start;
									    Beltarix_ts_Delta = Beltarix_ts_Now - Beltarix_ts_Old;
									    if (Beltarix_ts_Delta > 5)
									    {
										    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
										    Beltarix_ts_Delta = 0.1;
									    }
									    else
									    {
										    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
									    }
								    }

								    if (Beltarix_ts_Delta == 0)
								    {
									    Unity_ts_Now = Unity_ts_Old = DateTime.Now.Ticks;
								    }
								    else
								    {
									    Unity_ts_Now = DateTime.Now.Ticks;
									    Unity_ts_Delta = (Unity_ts_Now - Unity_ts_Old) / TimeSpan.TicksPerSecond;
									    Beltarix_Unity_Delta = Beltarix_ts_Delta - Unity_ts_Delta;

									    if (Beltarix_Unity_Delta > 0)
									    {
										    WFS = new WaitForSeconds((float) Beltarix_Unity_Delta);
										    yield return WFS;
									    }
								    }

								    if (target_idx_0 > 0)
								    {
									    //Player也能使用，给像素赋值和颜色赋值
									    //这是Pcap的文件播放器
									    pa.timestamp = cframe.ts_us_start;
									    PointCloud.Instance.LoadMeshFromWSWithTopic(message0, target_idx_0 * 16, extra0, target_idx_0 * 4, 0, 0, (int)cframe.frame_id, reflectance_POINTs,false,pa);
								    }
								    if (target_idx_1 > 0)
								    {
									    roiPa.timestamp = cframe.ts_us_start;
									    PointCloud.Instance.LoadMeshFromWSWithTopic(message1, target_idx_1 * 16, extra1, target_idx_1 * 4, 0, 1, (int)cframe.frame_id, roiReflectance,false,roiPa);
								    }
								    currentLocalFilesFrame = cframe;

								    if (!IsDraging)
								    {
									    realFrameid = Mathf.Clamp(realFrameid, 1, MaxFrameCount);
									    Debug.Log(realFrameid.ToString() + ":================================" +MaxFrameCount.ToString() );
									    Slider_DataPlayer.mainSlider.value = FrameIndex_ForRecord = realFrameid;
									    LocalDataController.Instance.Tip_PlayProgress.text = "[ " + FrameIndex_ForRecord.ToString() + " / " + MaxFrameCount.ToString() + " ]";
									    realFrameid++;
								    }
								    else
								    {
									    // A yield break ends the whole multi-file run, leaving
									    // currentApolloFileIndex on this file, so the next call
									    // resumes it.
									    yield break;
								    }
					
								    Unity_ts_Old = DateTime.Now.Ticks;

								    if (StepByStepFrame)
								    {
									    StepByStepFrame = false;
									    Player_Pause();
									    yield break;
								    }
								    message0 = null;
								    message1 = null;
								    extra0 = null;
								    extra1 = null;
							    }
							    else
							    {		
								    SkipFrameTimer--;
								    Slider_DataPlayer.mainSlider.value += 1;
								    FrameIndex_ForRecord = (int)Slider_DataPlayer.mainSlider.value;
								    LocalDataController.Instance.Tip_PlayProgress.text = "[ " + FrameIndex_ForRecord.ToString() + " / " + MaxFrameCount.ToString() + " ]";
								    realFrameid++;
							    }
						    }
						    else
						    {
							    int real_number = (int) cframe.item_number;
							    byte[] message1 = new byte[real_number * 16];
							    byte[] message0 = null;
							    reflectance_POINTs = new int[real_number];
							    int[] extra1 = new int[real_number * 4];
							    int[] extra0 = null;
							    // The roi mesh has its own attributes, indexed like its points.
							    int[] roiReflectance = null;
							    PointAttributes roiPa = null;
							    if (falcon_roi_mode)
							    {
								    message0 = new byte[real_number * 16];
								    extra0 = new int[real_number * 4];
								    roiReflectance = new int[real_number];
								    roiPa = new PointAttributes(real_number);
							    }

							    ConverterByteFloat CBF1= new ConverterByteFloat() { mybytes = message1};
							    ConverterByteFloat CBF0= new ConverterByteFloat() { mybytes = message0};
							    int target_idx_1 = 0;
							    int target_idx_0 = 0;
							    for (int i = 0; i < real_number; i++)
							    
							    {
								    int ch = cframe.pcd_cpoints[i].channel;
								    int roi = cframe.pcd_cpoints[i].roi;
								    int scan_idx = cframe.pcd_cpoints[i].scan_idx;
								    int scan_id = cframe.pcd_cpoints[i].scan_id;

								    ConverterByteFloat cbf;
								    int idx;
								    int[] ex;
								    int[] rf;
								    PointAttributes at;
								    if (falcon_roi_mode && roi != 0) //falcon sdk 内部，roi不为0 为划重点区域 为0不划
								    {
									    cbf = CBF0;
									    idx = target_idx_0 << 2;
									    target_idx_0++;
									    ex = extra0;
									    rf = roiReflectance;
									    at = roiPa;
								    }
								    else
								    {
									    cbf = CBF1;
									    idx = target_idx_1 << 2;
									    target_idx_1++;
									    ex = extra1;
									    rf = reflectance_POINTs;
									    at = pa;
								    }

								    uint refl = cframe.pcd_cpoints[i].refl;
								    float x = cframe.pcd_cpoints[i].x;
								    float y = cframe.pcd_cpoints[i].y;
								    float z = cframe.pcd_cpoints[i].z;
								    at.byteAttributeDic["facet"][idx >> 2] = cframe.pcd_cpoints[i].facet;
								    at.intAttributeDic["intensity"][idx >> 2] = cframe.pcd_cpoints[i].intensity;
								    rf[idx >> 2] = (ushort) refl;
								    cbf.myfloats[idx] = x;
								    cbf.myfloats[idx + 1] = y;
								    cbf.myfloats[idx + 2] = z;
								    ex[idx] = ch;
								    ex[idx + 1] = scan_id;
								    ex[idx + 2] = scan_idx;
								    ex[idx + 3] = roi;
							    }

							    if (Beltarix_ts_Old == 0)
							    {
								    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
							    }
							    else
							    {
								    Beltarix_ts_Now = cframe.ts_us_start;
								    Beltarix_ts_Delta = Beltarix_ts_Now - Beltarix_ts_Old;
								    if (Beltarix_ts_Delta > 5)
								    {
									    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
									    Beltarix_ts_Delta = 0.1;
								    }
								    else
								    {
									    Beltarix_ts_Now = Beltarix_ts_Old = cframe.ts_us_start;
								    }
							    }

							    if (Beltarix_ts_Delta == 0)
							    {
								    Unity_ts_Now = Unity_ts_Old = DateTime.Now.Ticks;
							    }
							    else
							    {
								    Unity_ts_Now = DateTime.Now.Ticks;
								    Unity_ts_Delta = (Unity_ts_Now - Unity_ts_Old) / TimeSpan.TicksPerSecond;
								    // Recorded gap scaled by PlaySpeed minus elapsed time, as in
								    // Readfiles.
								    Beltarix_Unity_Delta = Beltarix_ts_Delta / LocalDataController.Instance.PlaySpeed - Unity_ts_Delta;

								    if (Beltarix_Unity_Delta > 0)
								    {
									    WFS = new WaitForSeconds((float) Beltarix_Unity_Delta);
									    yield return WFS;
								    }
							    }
							    if (target_idx_1 > 0)
							    {
								    //Player也能使用，给像素赋值和颜色赋值
								    //这是Pcap的文件播放器
								    pa.timestamp = cframe.ts_us_start;
								    PointCloud.Instance.LoadMeshFromWSWithTopic(message1, target_idx_1 * 16, extra1,
									    target_idx_1 * 4, 0, 0, (int) cframe.frame_id, reflectance_POINTs,false,pa);
							    }

							    if (target_idx_0 > 0)
							    {
								    roiPa.timestamp = cframe.ts_us_start;
								    PointCloud.Instance.LoadMeshFromWSWithTopic(message0, target_idx_0 * 16, extra0,
									    target_idx_0 * 4, 0, 1, (int) cframe.frame_id, roiReflectance,false,roiPa);
							    }
							    currentLocalFilesFrame = cframe;

							    if (!StepByStepFrame)
							    {
								    if (!IsDraging)
								    {
									    // Readers that skip frames count the drawn frame's position in frame_id; the others leave it 0.
									    if (LocalDataController.Instance.PlaySpeed >= 2 && frame_id > 0)
									    {
										    realFrameid = (int) frame_id;
									    }

									    realFrameid = Mathf.Clamp(realFrameid, 1, MaxFrameCount);
									    Slider_DataPlayer.mainSlider.value = FrameIndex_ForRecord = realFrameid;
									    realFrameid++;
								    }
								    else
								    {
									    FrameIndex_ForRecord = realFrameid = (int) Slider_DataPlayer.mainSlider.value;
									    yield break;
								    }
							    }
							    else
							    {
								    Slider_DataPlayer.mainSlider.value = FrameIndex_ForRecord = realFrameid;
							    }

							    LocalDataController.Instance.Tip_PlayProgress.text = "[ " + Slider_DataPlayer.mainSlider.value.ToString() + " / " + MaxFrameCount.ToString() + " ]";
							    Unity_ts_Old = DateTime.Now.Ticks;

							    if (StepByStepFrame)
							    {
								    StepByStepFrame = false;
								    Player_Pause();
								    yield break;
							    }

							    message1 = null;
							    message0 = null;
							    extra1 = null;
							    extra0 = null;
						    }
					    }
				    
					    if (!StepByStepFrame)
						    yield return new WaitForSeconds(0.1f);
					    
					    // Clearing continued ends this file's loop, so the for loop advances to
					    // the next file.
					    continued = false;
				    }
				    else
				    {
					    // A missing file stops the whole run, not just this file.
					    continued = false;
					    yield break;
				    }
			    }
		    }
		    // After the files are played, index and frame counter go back to the start before
		    // Player_Play is called.
		    currentApolloFileIndex = 0;
		    realFrameid = 1;
		    Player_Play();
	    }
	    #endregion
    
	    //返回 流
	    public IEnumerable SwitchFrameType()
	    {
			    // The extension is the text after the last '.', lowercased. A path with no dot
			    // yields the whole path, which normally falls to the default case.
			    string[] array = FilePath.Split('.');
    
			    // Reset before each read. Readers that skip frames report the drawn frame's
			    // position in it, and Readfiles reads that back at speed 2 or more.
			    frame_id = 0;
			    switch (array[array.Length - 1].ToLower())
			    {
				    case "pcd":
					    // The pcd, csv and bag readers all start at ReadFileOffset.
					    foreach (var v in Getcframe_Pcd(FilePath, ReadFileOffset))
						    yield return v;
					    break;
				    case "csv":
					    foreach (var v in Getcframe_CSV(FilePath, ReadFileOffset))
						    yield return v;
					    break;
				    case "bag":

					    foreach (var v in Getcframe_Bag(FilePath, ReadFileOffset, false))
						    yield return v;
					    break;
				    case "inno_pc":
					    bool fileFromPCAP = false;
					    // For inno_pc the first 54 bytes decide the reader: PlayInno_PC when the
					    // header matches the listed values, Set_Spherical_CoordinateValue
					    // otherwise.
					    using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
					    {
						    byte[] bytes = new byte[54];
						    // A file shorter than 54 bytes leaves the switch, so no frame is
						    // yielded before the closing null.
						    if (fs.Read(bytes, 0, 54) < 54) break;
						    if (Draverix.Utils.Instance.Beltarix_BitConvertToUint16(bytes, 0) == 0x176A) // first
						    {
							    // Byte 38 is checked against the four listed values only when the
							    // first 16-bit value matches 0x176A; otherwise fileFromPCAP stays
							    // false.
							    short framedesc = bytes[38];
							    switch (framedesc)
							    {
								    case 5:
								    case 7:
								    case 9:
								    case 0xB:
									    fileFromPCAP = true;
									    break;
								    default:
									    fileFromPCAP = false;
									    break;
							    }
						    }
					    }
					    if (fileFromPCAP)
					    {
						    foreach (var v in PlayInno_PC(FilePath))
							    yield return v;
					    }
					    else
					    {
						    foreach (var v in Set_Spherical_CoordinateValue())
							    yield return v;
					    }
					    break;
				    case "inno_pc_xyz":
					    // The frame count starts at the frame the seek chose.
					    frame_id = (uint)Math.Max(realFrameid - 1, 0);
					    foreach (var v in Set_Rectangular_CoordinateValue())
						    yield return v;
					    break;
			    
				    case "pcap":
					    foreach (System.Object v in Set_Spherical_CoordinateValue())
					    {
						    yield return v;
					    }
					    break;
				    default:
					    // Unrecognised extensions play only if the file passes the Apollo check;
					    // otherwise nothing is yielded but the closing null.
					    if (JudgeFileIsApollo(FilePath))
					    {
						    // Called for its side effects; the returned file info is discarded
						    // here.
						    GetFileMsg_Apollo(FilePath);
						    foreach (var v in OpenApolloFileAndRead())
							    yield return v;
					    }
					    else break;

					    break;
				}
    
		    // Every case reaches this final null, which is the end-of-stream signal Readfiles
		    // breaks on.
		    yield return null;
		    //开启完毕
	    }
    }
}
