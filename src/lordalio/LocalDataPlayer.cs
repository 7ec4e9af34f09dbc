/*
 * Drives playback of local point-cloud recordings and reads the size, start time and frame count
 * of pcd, csv, inno_pc, pcap, ROS bag and Apollo record files. The button and slider handlers
 * either set the target frame in realFrameid or step one frame from FrameIndex_ForRecord, and then
 * call Player_Play. Player_Play clears the pacing timers in RePlay, stops every coroutine on this
 * component and starts one reader coroutine, chosen by LocalDataController's playing-files type.
 * Player_Pause stops those coroutines again and restores the play icon, and both methods keep
 * DilateQuantification's PauseStore in step with Pause. The handlers share state through fields
 * such as Pause, IsDraging, MaxFrameCount, FilePath and the expanded file list, and Awake
 * publishes the first player as the static Instance.
 */
using System.IO;
using System.IO.Compression;
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Michsky.UI.Shift;
using Draverix;

namespace lordalio
{
    public partial class LocalDataPlayer : MonoBehaviour
    {
        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string FilePath;
        /* 角度量化 */
        /// <summary>
        /// 点间角度量化
        /// </summary>
        public double cpoint_angel_unit_c_32;

        /// <summary>
        /// 量化角度模式开启ROI的开关
        /// </summary>
        public bool falcon_roi_mode;
        /// <summary>
        /// looped convert和循环播放转换，需要循环读取文件的次数
        /// </summary>
        public int filecyclecount;
        /// <summary>
        /// 量化角度模式开启ROI范围索引输入
        /// </summary>
        public int cframindex;
        /// <summary>
        /// 量化角度模式开启ROI范围数字输入
        /// </summary>
        public int cframdelay;
        /// <summary>
        /// looped convert和循环播放转换控制
        /// </summary>
        [HideInInspector] public bool continued;

        ///<summary>
        /// 单实例
        /// </summary>
        public static LocalDataPlayer Instance;
        /// <summary>
        /// 播放器进度条
        /// </summary>
        public SliderManager Slider_DataPlayer;
        /// <summary>
        /// 是否正在进度条被拖动
        /// </summary>
        private bool IsDraging;
        /// <summary>
        /// 是否单步逐帧播放
        /// </summary>
        private bool StepByStepFrame;
        /// <summary>
        /// 是否上一帧
        /// </summary>
        private bool IsPrevious;
        /// <summary>
        /// 播放器暂停
        /// </summary>
        [HideInInspector] public bool Pause = true;//暂停

        ///<summary>
        /// 读取文件偏移量
        /// </summary>
        public long ReadFileOffset;//读取文件偏移量
        ///<summary>
        /// 播放指定的帧索引
        /// </summary>
        [HideInInspector] public int realFrameid;
        ///<summary>
        /// 某帧的开头为一个帧的结束
        /// </summary>
        [HideInInspector] public int firstFrameid;
        ///<summary>
        /// 要记录的帧的数量
        /// </summary>
        [HideInInspector] public int FrameIndex_ForRecord;
        ///<summary>
        /// 选中文件的帧总数
        /// </summary>
        [HideInInspector] public int MaxFrameCount;
        ///<summary>
        /// 选中文件的话题中的帧数
        /// </summary>
        [HideInInspector] public int MaxFrameCount_bagtopic;

        /// <summary>
        /// 读取文件间隔
        /// </summary>
        [HideInInspector] public float SkipFrameTimer;

        /// <summary>
        /// 声明个读取文件协程
        /// </summary>
        public Coroutine ReadFile;

        /// <summary>
        /// txt,pcd,csv等点云数据是否是多个文件
        /// </summary>
        public bool replayMutiplePcdFiles;

        /// <summary>
        /// 输出点云帧个数，调试数据丢包
        /// </summary>
        private int testCount;

        public float pcapReadPercent;

        /// <summary>
        /// 首帧帧ID，适用于：inno_pc,或带innoChannel通道的pcap文件，主要用于播放指定的帧
        /// </summary>
        public ulong firstFrameID_Pcap;

        public float bagReadPercent;

        /// <summary>
        /// 带有相机图像数据的PCD文件，图像数据队列
        /// </summary>
        public Queue<byte[]> picByteArrQueue;

        /// <summary>
        /// 是否应该移除队列中的indexImage
        /// </summary>
        bool shouldRemovePic;

        /// <summary>
        /// Holds the frame last shown. OutputSinglePCD exports only when this is an
        /// inno_cframe_pcd; when it is null or any other type, the export silently does nothing.
        /// </summary>
        private object currentLocalFilesFrame;

        private void Awake()
        {

            // Only the first player to wake becomes Instance. A later one leaves Instance
            // unchanged but still gets its own Update calls and UI handlers.
            if (Instance == null)
            {
                Instance = this;
            }
        }
        private void Start()
        {
            // Both point buffers hold SysConfig's MAXPOINTS entries. They are created here, before
            // DoByCommandLine can schedule any playback.
            inno_cpoints = new inno_cpoint[SysConfig.Instance.MAXPOINTS];
            pcd_cpoints_pcap_innopc_bag = new inno_point_pcd[SysConfig.Instance.MAXPOINTS];
            DoByCommandLine();
        }

        /// <summary>
        /// Selects and plays the files named on the command line.
        /// </summary>
        void DoByCommandLine()
        {
            // The first argument is the program itself.
            string[] files = Environment.GetCommandLineArgs().Skip(1).Where(File.Exists).ToArray();
            // Arguments that are not existing files are dropped, so with none left nothing is
            // selected and the player waits for the UI. With several, the first becomes the
            // selected file and all of them, as full paths, form the list.
            if (files.Length > 0)
            {
                LocalDataController.Instance.CurrentFileUser = LocalDataController.FileUser.LocalPointCloudFile;
                LocalDataController.Instance.OnOpenFilesComplete(true, Path.GetFullPath(files[0]), files.Select(Path.GetFullPath).ToArray());
                StartCoroutine(PlayAfterStart());
            }
            // Plays in the first frame, once every component (the point cloud too) has started.
            IEnumerator PlayAfterStart()
            {
                yield return null;
                Player_PlayPause();
            }
        }

        /// <summary>
        /// Accumulates Unity delta time. When it reaches one second, both it and Frame go back to 0
        /// and the time over the second is dropped, so 1.02 s restarts at 0 rather than 0.02.
        /// </summary>
        float secondTimer;
        private void Update()
        {
            secondTimer += Time.deltaTime;
            if (secondTimer >= 1)
            {
                secondTimer = 0f;
                Frame = 0;
            }

        }
        private void OnApplicationQuit()
        {
        }

        /// <summary>
        /// 播放/暂停
        /// </summary>
        public void Player_PlayPause()
        {
            // For every type except a record set, the slider range, MaxFrameCount and FilePath are
            // refreshed from the current selection. The slider then runs from 1 to that file's
            // frame count, so a new choice takes effect on the next press.
            if (LocalDataController.Instance.currentPlayingFilesType != PlayingFilesType.multiRecord)
            {
                Slider_DataPlayer.mainSlider.maxValue = MaxFrameCount = LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFrameCount;
                FilePath = LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFileFullPath;
                Slider_DataPlayer.mainSlider.minValue = 1;
            }
            // A record set toggles even while MaxFrameCount is 0. Any other type with no frames
            // only shows a notice and leaves Pause as it was.
            if (MaxFrameCount > 0 || LocalDataController.Instance.currentPlayingFilesType == PlayingFilesType.multiRecord)
            {
                // The toggle comes first and its new value picks the action: a paused player
                // starts playing and a playing one pauses.
                Pause = !Pause;
                if (Pause)
                {
                    Player_Pause();
                }
                else
                {
                    Player_Play();
                }
            }
            else
            {
                // Only the two preset languages have a message; under any other language nothing
                // is shown.
                switch (MultiLanguage.Instance.CurrentLanguage)
                {
                    case MultiLanguage.PresetLanguage.Chinese:
                        Global.Instance.Notifications("本地数据播放器", "请选择一个本地点云数据文件", true);
                        break;

                    case MultiLanguage.PresetLanguage.English:
                        Global.Instance.Notifications("Local data player", "Please select a local point cloud data file", true);
                        break;
                }
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        public void Player_Play()
        {
            //关闭在线雷达数据绘制
            Global.Instance.LocalData_CloseOnlineBeforeLocalPlay();
            //表示本地数据播放
            PointCloud.Instance.dataFromLocalFile = true;
            //将Global.Instance.IsOnlineData置为false
            Global.Instance.IsOnlineData = false;
            // The button shows the pause icon while playing. Pause and continued are set before
            // any reader coroutine below is started.
            LocalDataController.Instance.PlayPause.sprite = LocalDataController.Instance.Pause;
            Pause = false;
            continued = true;
            //针对多文件进行播放的情况下的设定
            if (LocalDataController.Instance.currentPlayingFilesType == PlayingFilesType.multiPcd)
            {
                // Several separate point-cloud files: the pacing state is cleared and every
                // coroutine is stopped before a new reader over the file list starts.
                RePlay();
                /* 读取完成置false */
                IsPrevious = false;
                //停止所有协程后再启动读取文件
                StopAllCoroutines();
                // The selection is one ';'-separated list of names, and the loop stops before the
                // last item. So 'a.pcd;b.pcd;' splits into three items: the first two become full
                // paths in the selected directory and the empty third is left as it is.
                mutipleFiles = LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFileFullPath.Split(';');
                for (int i = 0; i < mutipleFiles.Length - 1; i++)
                {
                    mutipleFiles[i] = Path.Combine(LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFilePath.text, mutipleFiles[i]);
                }
                // This handle goes to multiPcdReader, not ReadFile. Player_Pause checks both
                // handles to decide whether to stop coroutines.
                multiPcdReader = StartCoroutine(Readfile_MultiPcd_(mutipleFiles));
                Debug.Log("+++++++++++++++++++++++");
            }
            else if (LocalDataController.Instance.currentPlayingFilesType == PlayingFilesType.multiRecord)
            {
                //停止所有协程后再启动读取文件
                StopAllCoroutines();
                RePlay();
                // A record set builds the same list, and FilePath is reassigned on every pass. It
                // ends as the entry at currentApolloFileIndex, already joined to the directory
                // when that index lies before the last item. A one-item list runs no pass and
                // leaves FilePath unchanged.
                mutipleFiles = LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFileFullPath.Split(';');
                for (int i = 0; i < mutipleFiles.Length - 1; i++)
                {
                    mutipleFiles[i] = Path.Combine(LocalDataController.Instance.selectedPointCloudFileDetails.PointCloudFilePath.text, mutipleFiles[i]);
                    FilePath = mutipleFiles[currentApolloFileIndex];
                }
                // Frame counting and the read offset start again from 0 on every record-set play,
                // before the start frame is chosen.
                frame_id = 0;
                ReadFileOffset = 0;
                ChioseStartFrameByType();
                ReadFile = StartCoroutine(Readfiles_MultiRecord());

                /* 读取完成置false */
                IsPrevious = false;
            }
            else
            {
                //根据条件设置realframeID
                ChioseStartFrameByType();
                //停止所有协程后再启动读取文件
                StopAllCoroutines();
                RePlay();
                // Single-file types choose the start frame before coroutines are stopped. The
                // reader handle goes to ReadFile so that Player_Pause can find it.
                ReadFile = StartCoroutine(Readfiles());
                /* 读取完成置false */
                IsPrevious = false;
            }
            // PauseStore follows the player state: false here, and true again in Player_Pause.
            DilateQuantification.Instance.PauseStore = false;
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void Player_Pause()
        {
            // The button shows the play icon again while paused.
            LocalDataController.Instance.PlayPause.sprite = LocalDataController.Instance.Play;
            Pause = true;
            // Coroutines are stopped only when a reader (ReadFile, or multiPcdReader for several files) was
            // started. StopAllCoroutines also ends the slider-button coroutine.
            if (ReadFile != null || multiPcdReader != null)
            {
                StopAllCoroutines();
            }
            else
            {
                Debug.Log("There is no ReadFile or ReadFile coroutine finished");
            }
            DilateQuantification.Instance.PauseStore = true;
        }

        /// <summary>
        /// Clears the pacing state and the last frame id before a reader starts, so the first frame is
        /// shown at once and not taken for a gap.
        /// realFrameid is kept: the slider handlers set it just before.
        /// </summary>
        void RePlay()
        {
            Beltarix_ts_Old = Beltarix_ts_Now = Beltarix_ts_Delta = Beltarix_Unity_Delta = 0;
            Unity_ts_Old = Unity_ts_Now = Unity_ts_Delta = 0;
            preFrameID = 0;
        }
        private int[] reflectance_POINTs;
        /// <summary>
        /// The expanded file list built by Player_Play. For several PCD files, OutputSinglePCD
        /// indexes it by frame number, with frame 1 being the first entry.
        /// </summary>
        string[] mutipleFiles;
        List<inno_cframe_pcd> innopc_cframeList = new List<inno_cframe_pcd>();
        uint item_number_pcap;
        /// <summary>
        /// 逐帧获取inno_pc_tools的reflectance类型数组中数据时的帧ID
        /// </summary>
        public int galrania_conn_img_id;
        public int preGalrania_conn_img_id;
        public int playSpeed;
        /// <summary>
        /// OpenApolloFileAndRead advances this once per message on the chosen channel. Player_Play
        /// clears it before each record-set play.
        /// </summary>
        public uint frame_id;
        string first3_char;
        long pointCount;
        Draverix.Connection[] connectionArray;
        int innovusion_conn_id;
        string frame_IDName;
        string frame_IDName_pic;
        inno_cframe_pcd innocframepcd;
        int arrayLength;
        int width, height;
        uint frame_id_pic;
        Texture2D texture;

        byte[] headerLenArray;
        bag_header bag_header;
        Connect_header connect_Header;
        byte[] connectHeaderLenArray;
        byte[] field_lenArray;
        byte[] field_name_valueArray;
        uint field_len;
        message_header message_header;
        byte[] message_header_lenArray;
        Connect_data connectdata;
        byte[] conn_data_lenArray = new byte[4];
        uint alreadyLen;
        /// <summary>
        /// Bag message indexes of the first chunk, and the last message's data (kept by Utils).
        /// </summary>
        Dictionary<int, uint> message_data_index = new Dictionary<int, uint>();
        /// <summary>
        /// Evaluated on every access, so it always gives whatever buffer Utils holds at that
        /// moment.
        /// </summary>
        byte[] Message_Data_array => Draverix.Utils.Instance.Message_Data;
        chunk_info[] chun_info_Array;
        byte[] lenArray;
        byte[] message_lenArrayx;
        int messageLen;
        indexDataHeader[] indexDataheaderArray;
        int chunk_info_dataCount;
        chunk_info_data[] chunkInfoDataArray;
        chunk_info_data tempchunkdata;
        Chunk chunk;
        byte[] chunk_header_lenArray;
        long fs_pos;
        indexDataHeader indexDataheader;
        byte[] index_data_lenArray;
        byte[] indexDataTimeArray;
        int timeOffset_len;
        indexDataData[] indexDataDataArray;
        ulong time1;
        ulong destimalTime;
        byte[] stdMsg_header_LenArray;
        uint stdMsg_header_len;
        stdMsgs_Header stdmsg_header;
        byte[] stdmsg_Array;
        byte[] stdmsg_frameidArray;
        byte[] img_format_lenArr;
        int img_format_len;
        byte[] img_formatArr = new byte[0];
        string pic_format;
        byte[] imgByteLenArr;
        int imgByteLen;
        byte[] imgByteArr;
        StdMsgs stdMsgs;
        byte[] indexDataData_array = new byte[12];
        stdMsgsPointField[] stdMsgsPointFields;
        byte[] name_len_array;
        byte[] name_array;
        byte[] offset_len_array;
        byte[] datatype_len_array;
        byte[] datatype_len_count;
        byte[] is_bigendian_array;
        byte[] point_step_array;
        byte[] row_step_array;
        byte[] data_dense_array;
        byte data1;
        byte data2;
        byte data3;
        byte[] field_xyz;
        int indexNumber;
        stdMsgPoint stdMsgPoint;
        bool has_is_2nd_return;
        inno_point_pcd inno_point_pcd;
        bool has_flags;
        /// <summary>
        /// pcap的时间偏移量
        /// </summary>
        byte[] time_offset_Array = new byte[12];
        /// <summary>
        /// Two buffers of 65535 bytes each, the same size as data_pcap.
        /// </summary>
        List<byte[]> usefullDataArrList = new List<byte[]> { new byte[65535], new byte[65535] };

        int lineID_1;
        int lineID_2;
        /// <summary>
        /// 定义变量存储点的index
        /// </summary>
        int lineID;
        /// <summary>
        /// 定义变量存储点的line
        /// </summary>
        int line;

        private int Frame;

        private inno_cpoint[] inno_cpoints;

        /// <summary>
        /// PCD便于渲染的数据一帧
        /// </summary>
        private inno_point_pcd[] pcd_cpoints_pcap_innopc_bag;

        /// <summary>
        /// 文件流是否能读取，暂时不用
        /// </summary>
        bool canRead;

        long allLength;

        ushort pcapTotalLength;

        /* 上次unity帧检测时间ms */
        private double Unity_ts_Old;

        /* 当次unity帧检测时间ms */
        private double Unity_ts_Now;

        /* unity帧检测时间差ms */
        private double Unity_ts_Delta;


        /* 上一个inno动点开始时间-ms */
        private double Beltarix_ts_Old;
        /* 当前inno动点开始时间-ms */
        private double Beltarix_ts_Now;

        /* inno动点点云时间差ms */
        private double Beltarix_ts_Delta;

        /* 当次(unity和inno时间差)-(每帧动态延时时间)ms */
        private double Beltarix_Unity_Delta;


        InnoDataPacket innodatapacket;
        InnoCommonVersion innocommonversion;
        InnoCommonHeader innocommonheader;

        int realCount;
        byte[] tempByteArr_pcap;
        int anotherRealCount;
        bool isaHead;
        int innoDataPacketCount;
        int allByteCount;
        long alreadyReadLength;
        string protocol;
        bool isFirstInnoDataPacket;

        int caplen;
        /// <summary>
        /// The fixed 24-byte pcap global header. GetFileMsg_Pcap takes snaplen from offset 16 and
        /// the link type from offset 20.
        /// </summary>
        byte[] pcapHeader_24 = new byte[24];
        /// <summary>
        /// Each pcap packet record starts with this 16-byte header, whose bytes 8 to 11 give the
        /// captured length.
        /// </summary>
        byte[] packetHeader_16Bytes = new byte[16];
        int len_16;
        int LANMsg_len;
        byte BeltarixItemType;
        int snaplen;
        int linkType;

        uint itemNunber;
        ushort item_size;
        uint size;
        /// <summary>
        /// Holds one captured packet. GetFileMsg_Pcap stops scanning when a packet's captured
        /// length is negative or larger than this buffer.
        /// </summary>
        byte[] data_pcap = new byte[65535];

        ulong frameID_pcap;
        ulong preFrameID_pcap;

        byte[] tempBytes;
        int index;
        bool isVLAN;

        private WaitForSeconds WFS;

        private Coroutine multiPcdReader;

        /// <summary>
        /// Cleared by the slider handlers. While it is set, a click or button press first moves the
        /// slider back to 1.
        /// </summary>
        private bool IsPCDorCSV = false;

        public string[] line3ContentArray;

        /// <summary>
        /// 用于输出的一帧点云数据
        /// </summary>
        public inno_point_pcd[] pcdPointArray;

        private DateTime beforeDT;

        private PointAttributes pa;
        /// <summary>
        /// Apollo数据播放播放的文件序号，只用于数据是多个文件的记录格式,比如有3个文件
        /// </summary>
        public int currentApolloFileIndex;

        private string preFilePath;

        /// <summary>
        /// Frame counts of the point-cloud channels, index for index with msgChannelNameList.
        /// </summary>
        public int[] apolloChannelFrameCountArr;

        private long preFrameID;
        /// <summary>
        /// Apollo框
        /// </summary>
        private List<ApolloBBOX> ApolloBBOXs;
        /// <summary>
        /// 是否显示box检测框
        /// </summary>
        bool ShowBoxFrame;
        /// <summary>
        /// apollo希望选择播放的通道
        /// </summary>
        [HideInInspector] public string selectChannelName_PointCloud;
        [HideInInspector] public string selectChannelName_Box;
        /// <summary>
        /// 从选择的包数据文件中查找到的通道点云名列表
        /// </summary>
        [HideInInspector] public List<string> msgChannelNameList;
        /// <summary>
        /// Filled by GetFileMsg_Apollo with the channels whose type is
        /// apollo.perception.PerceptionObstacles.
        /// </summary>
        [HideInInspector] public List<string> msgChannelName_BoxList;
        [HideInInspector] public bool apolloIsFirstTimePlay;

        public int testData;
        /// <summary>
        /// Paired with Function_ClickSliderButtonDown, which pauses playback. After 0.1 s this
        /// reads the slider and plays from that frame; with no frames, or while a drag is in
        /// progress, nothing happens.
        /// </summary>
        private IEnumerator ClickSliderButtonUp()
        {
            if (MaxFrameCount > 0 && !IsDraging)
            {
                yield return new WaitForSeconds(0.1f);
                realFrameid = (int)Slider_DataPlayer.mainSlider.value;
                Player_Play();
                UnityEngine.Debug.Log("ClickSlider " + realFrameid.ToString());
            }
        }
        /// <summary>
        /// 开始拖动
        /// </summary>
        public void Function_StartDragSlider()
        {
            Debug.Log("StartDragSlider " + realFrameid.ToString());
            if (MaxFrameCount > 0)
            {
                // Pause and IsDraging are set before Player_Pause runs. While IsDraging stays
                // true, the click and button handlers are ignored until Function_EndDragSlider
                // clears it.
                Pause = true;
                IsDraging = true;
                Player_Pause();
            }
            else
            {
                switch (MultiLanguage.Instance.CurrentLanguage)
                {
                    case MultiLanguage.PresetLanguage.Chinese:
                        Global.Instance.Notifications("本地数据播放器", "请选择一个本地点云数据文件", true);
                        break;

                    case MultiLanguage.PresetLanguage.English:
                        Global.Instance.Notifications("Local data player", "Please select a local point cloud data file", true);
                        break;
                }
            }
        }

        /// <summary>
        /// 拖动中
        /// </summary>
        public void Function_InDragSlider()
        {
            if (MaxFrameCount > 0)
            {
                // During a drag only realFrameid and the label change, e.g. "[ 37 / 120 ]". No
                // frame is read until the drag ends.
                realFrameid = (int)Slider_DataPlayer.mainSlider.value;
                LocalDataController.Instance.Tip_PlayProgress.text = "[ " + realFrameid.ToString() + " / " + MaxFrameCount.ToString() + " ]";
            }
            else
            {
                // With no file loaded, the knob is held at 1.
                Slider_DataPlayer.mainSlider.value = 1;
            }

        }
        /// <summary>
        /// 结束拖动
        /// </summary>
        public void Function_EndDragSlider()
        {
            if (MaxFrameCount > 0)
            {
                continued = true;
                if (Instance.IsPCDorCSV)
                {
                    // Unlike the click handlers, this clears IsPCDorCSV without moving the slider,
                    // so the replay starts from the frame where the knob was dropped.
                    Instance.IsPCDorCSV = false;
                }
                realFrameid = (int)Slider_DataPlayer.mainSlider.value;
                // The drag ends before the replay starts, or the new reader would stop after its
                // first frame as if the drag went on.
                IsDraging = false;
                Player_Play();
                UnityEngine.Debug.Log("EndDragSlider " + realFrameid.ToString());
            }
        }
        /// <summary>
        /// 点击滚动条
        /// </summary>
        public void Function_ClickSlider()
        {
            // Ignored during a drag. Otherwise it pauses, then replays from the clicked value, or
            // from 1 when IsPCDorCSV was set.
            if (MaxFrameCount > 0 && !IsDraging)
            {
                Player_Pause();
                IsDraging = false;
                continued = true;
                if (Instance.IsPCDorCSV)
                {
                    Slider_DataPlayer.mainSlider.value = 1;
                    Instance.IsPCDorCSV = false;
                }
                realFrameid = (int)Slider_DataPlayer.mainSlider.value;
                Player_Play();
                UnityEngine.Debug.Log("ClickSlider " + realFrameid.ToString());
            }
        }

        /// <summary>
        /// 点击滚动条按钮
        /// </summary>
        public void Function_ClickSliderButtonDown()
        {
            // Same checks and reset as Function_ClickSlider, but nothing plays here.
            // Function_ClickSliderButtonUp resumes after a short wait.
            if (MaxFrameCount > 0 && !IsDraging)
            {
                Player_Pause();
                IsDraging = false;
                continued = true;
                if (Instance.IsPCDorCSV)
                {
                    Slider_DataPlayer.mainSlider.value = 1;
                    Instance.IsPCDorCSV = false;
                }
                UnityEngine.Debug.Log("ClickSlider " + realFrameid.ToString());
            }
        }

        public void Function_ClickSliderButtonUp()
        {
            StartCoroutine(ClickSliderButtonUp());
        }
        /// <summary>
        /// 停止播放
        /// </summary>
        public void Player_StopPlay()
        {
            if (MaxFrameCount > 0)
            {
                // Stop moves back to frame 1 (of a record set's first file) and clears the meshes, but keeps the file selected.
                Slider_DataPlayer.mainSlider.value = realFrameid = FrameIndex_ForRecord = 1;
                currentApolloFileIndex = 0;
                Player_Pause();
                // The label is reset to frame 1 of MaxFrameCount, e.g. "[ 1 / 120 ]".
                LocalDataController.Instance.Tip_PlayProgress.text = "[ " + 1 + " / " + MaxFrameCount.ToString() + " ]";
                MeshesManager.Instance.ClearAllMeshData();
            }
        }

        /// <summary>
        /// 上一帧
        /// </summary>
        public void Player_PreviousFrame()
        {
            if (MaxFrameCount > 0)
            {
                // Stepping goes from the frame shown and is clamped to 1 to MaxFrameCount, so at
                // frame 1 pressing previous stays on 1.
                realFrameid = FrameIndex_ForRecord - 1;
                realFrameid = Mathf.Clamp(realFrameid, 1, MaxFrameCount);
                // StepByStepFrame is set before Player_Play, but IsPrevious is set after it. Every
                // branch of Player_Play sets IsPrevious to false, so a value set earlier would be
                // lost.
                Pause = false;
                StepByStepFrame = true;
                Player_Play();
                IsPrevious = true;
                LocalDataController.Instance.Player_ResetPlaySpeed();
                continued = true;
            }
        }

        /// <summary>
        /// 下一帧
        /// </summary>
        public void Player_NextFrame()
        {
            if (MaxFrameCount > 0)
            {
                // Steps forward from the frame shown and clamps the result, so at frame 120 of 120
                // pressing next stays on 120.
                realFrameid = FrameIndex_ForRecord + 1;
                realFrameid = Mathf.Clamp(realFrameid, 1, MaxFrameCount);
                Pause = false;
                StepByStepFrame = true;
                IsPrevious = false;
                Player_Play();
                LocalDataController.Instance.Player_ResetPlaySpeed();
                continued = true;
            }
        }
        /// <summary>
        /// 输出单帧pcd文件
        /// </summary>
        public void Player_OutputSinglePCD()
        {
            // Without a file nothing happens. Otherwise playback is paused first, and
            // FrameIndex_ForRecord is passed as the frame number.
            if (!string.IsNullOrWhiteSpace(FilePath))
            {
                Player_Pause();
                OutputSinglePCD(FilePath, (uint)FrameIndex_ForRecord);
            }
        }

        /// <summary>
        /// Writes the frame being shown (frame frameIndex of the file at path) as an ascii PCD file
        /// beside it, named after it and the frame, e.g. data_3.pcd; the PCD player reads it back.
        /// </summary>
        public void OutputSinglePCD(string path, uint frameIndex)
        {
            if (!(currentLocalFilesFrame is inno_cframe_pcd cframe)) return;
            // With several files, path is their list; the frame came from file frameIndex.
            if (LocalDataController.Instance.currentPlayingFilesType == PlayingFilesType.multiPcd) path = mutipleFiles[frameIndex - 1];
            pcdPointArray = cframe.pcd_cpoints;
            // The new file goes next to its source, and any existing file of that name is
            // overwritten.
            string file = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_" + frameIndex + ".pcd");
            using (var writer = new StreamWriter(file))
            {
                // The header declares seven fields per point and an unorganized cloud: WIDTH and
                // POINTS both equal the array length, and HEIGHT is 1.
                writer.Write("# .PCD v0.7\nVERSION 0.7\nFIELDS x y z intensity reflectance frame_id timestamp\nSIZE 4 4 4 2 2 4 8\nTYPE F F F U U U F\nCOUNT 1 1 1 1 1 1 1\n");
                writer.Write($"WIDTH {pcdPointArray.Length}\nHEIGHT 1\nVIEWPOINT 0 0 0 1 0 0 0\nPOINTS {pcdPointArray.Length}\nDATA ascii\n");
                // Every array element becomes one text line, so a frame of 3 points writes 3 data
                // lines after the header.
                foreach (var p in pcdPointArray)
                {
                    // Invariant formatting keeps '.' as the decimal mark whatever the system
                    // locale. The frame's id and start time are repeated on every line.
                    writer.Write(FormattableString.Invariant($"{p.x} {p.y} {p.z} {p.intensity} {p.refl} {cframe.frame_id} {cframe.ts_us_start}\n"));
                }
            }
            Global.Instance.Notifications("导出PCD", file, "Export PCD", file);
        }
        /// <summary>
        /// 获取文件总帧数
        /// </summary>
        /// <returns></returns>
        public int GetMaxFrameCount()
        {
            // The format is the last '.'-separated part of the path, so 'run.01.bag' gives 'bag'.
            // A path with no '.' yields the whole path, which matches no format.
            var format = FilePath.Split('.')[^1];
            if (format == "bag")
            {
                // Only a bag file shows the topic selector and gets its frames recounted; other
                // formats keep the MaxFrameCount already set.
                MonoSingleton<LocalDataConverterUIController>.Instance.bagTopicSelector.gameObject.SetActive(true);
                MaxFrameCount =
                    GetFrameCount_BAG(FilePath, false);
                Slider_DataPlayer.mainSlider.maxValue = MaxFrameCount;
            }

            // The position goes back to 0, which is below the slider's minimum of 1, and the
            // frame-skip timer is reset.
            realFrameid = FrameIndex_ForRecord = 0;

            Slider_DataPlayer.mainSlider.minValue = 1;

            //重置跳帧间隔
            SkipFrameTimer = 0;

            return MaxFrameCount;
        }

        /// <summary>
        /// 获取文件PCD相关信息
        /// </summary>
        ///<param name=format>字符串格式</param>
        ///<param name=FilePath>文件路径</param>
        ///<returns>本地文件信息结构</returns>
        public LocalFileMsg GetLocalFileMsg(string format, string FilePath)
        {
            // inno_pc and inno_pc_xyz share one reader. Any other format name is tried as an
            // Apollo record by checking its header.
            switch (format)
            {
                case "pcd":
                    return GetFilesMsg_PCD(FilePath);
                case "csv":
                    return GetFileMsg_CSV(FilePath);
                case "inno_pc":
                    return GetFilesMsg_innopc_innopcxyz(FilePath);
                case "pcap":
                    return GetFileMsg_Pcap(FilePath);
                case "bag":
                    return GetFileMsg_BAG(FilePath, false);
                case "inno_pc_xyz":
                    return GetFilesMsg_innopc_innopcxyz(FilePath);
                default:
                    if (JudgeFileIsApollo(FilePath)) return GetFileMsg_Apollo(FilePath);
                    break;
            }
            // Formats that nothing recognizes end here with a notice and the default LocalFileMsg.
            Global.Instance.Notifications("警告：", "未支持的点云文件", "Attention:", "Unsupported file!", true);
            return default;
        }

        /// <summary>
        /// Size, start time (whole seconds) and frame count of a PCD file.
        /// </summary>
        public LocalFileMsg GetFilesMsg_PCD(string openfile)
        {
            return FileMsgOfFrames(openfile, Getcframe_Pcd(openfile, 0));
        }

        /// <summary>
        /// Size, start time (whole seconds) and frame count of a CSV file.
        /// </summary>
        public LocalFileMsg GetFileMsg_CSV(string openfile)
        {
            return FileMsgOfFrames(openfile, Getcframe_CSV(openfile, 0));
        }

        /// <summary>
        /// The file's size, its first frame's time and the number of frames read from it.
        /// </summary>
        LocalFileMsg FileMsgOfFrames(string openfile, IEnumerable<inno_cframe_pcd> frames)
        {
            LocalFileMsg msg = new LocalFileMsg { fullPath = openfile, size = new FileInfo(openfile).Length };
            foreach (var cframe in frames)
            {
                // The post-increment makes the test true only for the first frame, so the time
                // comes from frame 1 while every frame is counted. Getting the count enumerates
                // the whole sequence, and the time is cut to a whole number.
                if (msg.frames++ == 0) msg.timesStamp = (ulong)cframe.ts_us_start;
            }
            return msg;
        }

        /// <summary>
        /// Details of a ROS bag: size, earliest message time (whole seconds), point-cloud frames.
        /// A file that is not a bag gives no frames.
        /// </summary>
        public LocalFileMsg GetFileMsg_BAG(string openfile, bool flag)
        {
            LocalFileMsg msg = new LocalFileMsg();
            msg.fullPath = openfile;
            using (FileStream fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                msg.size = fs.Length;
                Draverix.bag_header header = new Draverix.bag_header();
                // Bagheader returns 0 when the header was read. Only then is the start time taken;
                // otherwise it stays unset.
                if (Draverix.Utils.Instance.Bagheader(fs, ref header) == 0)
                {
                    msg.timesStamp = header.start_time;
                }
            }
            // Counting the frames opens the file again on its own.
            msg.frames = GetFrameCount_BAG(openfile, flag);
            return msg;
        }

        /// <summary>
        /// Number of messages on the topics the bag reader plays (from the bag's index); 0 for a file
        /// that is not a bag.
        /// </summary>
        public int GetFrameCount_BAG(string openfile, bool flag)
        {
            int frames = 0;
            using (FileStream fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                Draverix.bag_header header = new Draverix.bag_header();
                // Any non-zero result from the header read means the file is not a bag, giving 0
                // frames.
                if (Draverix.Utils.Instance.Bagheader(fs, ref header) != 0) return 0;
                foreach (Draverix.Connection conn in Draverix.Utils.Instance.GetConnectiorArray())
                {
                    // Counted topics are /lslidar_point_cloud exactly, or any topic starting with
                    // /in, /Pc or /pc. For example, /pc_front adds its messages and /camera adds
                    // none.
                    if (conn.topic == "/lslidar_point_cloud" || conn.topic.StartsWith("/in") || conn.topic.StartsWith("/Pc") || conn.topic.StartsWith("/pc"))
                        frames += conn.count;
                }
            }
            return frames;
        }

        /// <summary>
        /// Whether the file starts with an Apollo record header.
        /// </summary>
        public bool JudgeFileIsApollo(string openfile)
        {
            using (FileStream fs = File.OpenRead(openfile))
            {
                // Only the success flag is used; the header values are discarded.
                return ApolloRecord.ReadHeader(fs, out _, out _);
            }
        }

        /// <summary>
        /// Lists the record's point-cloud and box channels with their frame counts; keeps the chosen
        /// point-cloud channel if the file has it, else chooses the first that carries frames.
        /// </summary>
        public LocalFileMsg GetFileMsg_Apollo(string openfile)
        {
            var channels = ApolloRecord.ReadChannels(openfile, out ulong beginTime);
            msgChannelNameList = new List<string>();
            msgChannelName_BoxList = new List<string>();
            var counts = new List<int>();
            // Channels are split by type. Point-cloud names and their counts are added together,
            // so the two lists share indexes.
            foreach (var c in channels)
            {
                if (c.type == ApolloRecord.PointCloudType)
                {
                    msgChannelNameList.Add(c.name);
                    counts.Add(c.count);
                }
                else if (c.type == "apollo.perception.PerceptionObstacles") msgChannelName_BoxList.Add(c.name);
            }
            apolloChannelFrameCountArr = counts.ToArray();
            // A channel chosen earlier is kept when this file has it. Otherwise the first channel
            // with at least one message is chosen; if there is none, the choice is null and the
            // file reports 0 frames.
            int chosen = msgChannelNameList.IndexOf(selectChannelName_PointCloud);
            if (chosen < 0)
            {
                chosen = counts.FindIndex(n => n > 0);
                selectChannelName_PointCloud = chosen < 0 ? null : msgChannelNameList[chosen];
            }
            // The begin time is divided by 1e9 with integer division, so 2,500,000,000 becomes 2.
            return new LocalFileMsg { fullPath = openfile, size = new FileInfo(openfile).Length, timesStamp = beginTime / 1000000000, frames = chosen < 0 ? 0 : counts[chosen] };
        }

        /// <summary>
        /// Frames of the record FilePath on the chosen channel, from frame ReadFileOffset on;
        /// at play speed 2 and more only every PlaySpeed-th frame.
        /// </summary>
        public IEnumerable OpenApolloFileAndRead()
        {
            // Lazy: each message is read only when the caller asks for the next frame. frame_id
            // keeps counting from whatever value it had before the call.
            foreach (var (time, content) in ApolloRecord.ReadMessages(FilePath, selectChannelName_PointCloud))
            {
                frame_id++;
                // frame_id is advanced before the checks, so the first message is frame 1. Frames
                // below ReadFileOffset are skipped, and at speed 3 only frames 3, 6, 9 and so on
                // are kept; points are parsed only for kept frames.
                if (frame_id < ReadFileOffset || (LocalDataController.Instance.PlaySpeed >= 2f && frame_id % LocalDataController.Instance.PlaySpeed != 0)) continue;
                inno_point_pcd[] points = ApolloRecord.ReadPoints(content);
                yield return new inno_cframe_pcd { frame_id = frame_id, item_number = (uint)points.Length, pcd_cpoints = points, ts_us_start = time / 1e9 };
            }
        }
        /// <summary>
        /// Walks the file as records, each a 54-byte header followed by a body. It takes the time
        /// and frame id of the first record and the frame id of the last whole record.
        /// </summary>
        public LocalFileMsg GetFilesMsg_innopc_innopcxyz(string openfile)
        {
            LocalFileMsg msg = new LocalFileMsg();
            msg.fullPath = openfile;
            int headerLen = 54;
            using (FileStream fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                msg.size = fs.Length;
                // The magic is read little-endian from header bytes 0 and 1; it is the same 5994
                // that the pcap search looks for.
                ushort magic = 5994;

                ulong packetFrameId;
                ulong timeEnd;

                byte[] tempHeaderBytes = new byte[headerLen];
                bool findTime1st = true;
                ulong firstId = 0;
                ulong lastId = 0;
                // The walk stops at a short header, a header without the magic, or a record length
                // that cannot fit.
                while (fs.Read(tempHeaderBytes, 0, headerLen) >= headerLen)
                {
                    if (BitConverter.ToUInt16(tempHeaderBytes, 0) != magic)
                    {
                        break;
                    }

                    //点云数据包的每列数据长度
                    uint columnLen = (uint)(tempHeaderBytes[10] | tempHeaderBytes[11] << 8 | tempHeaderBytes[12] << 16 | tempHeaderBytes[13] << 24);
                    // The first test is checked first, so columnLen - headerLen is only computed
                    // when it cannot wrap below zero. A body longer than the rest of the file ends
                    // the walk.
                    if (columnLen < headerLen || columnLen - headerLen > fs.Length - fs.Position)
                    {
                        break;
                    }
                    byte[] tempBytesPoints = new byte[columnLen];
                    //进入点云数据包
                    fs.Read(tempBytesPoints, 0, (int)columnLen - headerLen);
                    //点云数据包的帧ID
                    packetFrameId = (uint)(tempHeaderBytes[16 + 10] | tempHeaderBytes[17 + 10] << 8 | tempHeaderBytes[18 + 10] << 16 | tempHeaderBytes[19 + 10] << 24)
                                | ((ulong)(tempHeaderBytes[20 + 10] | tempHeaderBytes[21 + 10] << 8) << 32) | ((ulong)(tempHeaderBytes[22 + 10] | tempHeaderBytes[23 + 10] << 8) << 48);
                    // The frame id just built is a 64-bit little-endian value from bytes 26 to 33:
                    // 32 bits, then two 16-bit parts shifted by 32 and by 48.
                    if (findTime1st)
                    {
                        // The double at offset 16 is cast to a whole number before dividing by
                        // 1,000,000, so 2,500,000.7 gives 2.
                        msg.timesStamp = (ulong)BitConverter.ToDouble(tempHeaderBytes, 16) / 1000000;
                        Debug.Log("inno_pc或者inno_pc_xyz的时间：" + msg.timesStamp);
                        // A file of one record has one frame.
                        firstId = lastId = packetFrameId;
                        findTime1st = false;
                    }
                    else
                    {
                        lastId = packetFrameId;
                    }
                }
                // This is an inclusive count: frame IDs 10 to 19 give 10.
                msg.frames = (int)(lastId - firstId + 1);
                // With no valid record, both ids stay 0 and the count is still 1.
                return msg;
            }
        }

        /// <summary>
        /// Reads the pcap global header and scans forward for the first valid data packet, which
        /// gives the start time and first frame id. It then searches back from the end of the file
        /// for the last frame id, and reports frames as the inclusive difference.
        /// </summary>
        public LocalFileMsg GetFileMsg_Pcap(string openfile)
        {
            ResetPcap_GetBytesAttribute();
            LocalFileMsg msg = new LocalFileMsg();
            msg.fullPath = openfile;

            bool findTime1st = true;
            ulong firstId = 0;
            ulong lastId = 0;

            using (FileStream fs = new FileStream(openfile, FileMode.Open, FileAccess.Read))
            {
                // The file size is also kept in allLength.
                msg.size = allLength = fs.Length;
                fs.Read(pcapHeader_24, 0, 24);//Pcap的头部
                snaplen = Utils.Instance.Inno_BitConvertToint32(pcapHeader_24, 16);
                linkType = Utils.Instance.Inno_BitConvertToint32(pcapHeader_24, 20);
                len_16 = 0;
                //获取时间戳和帧ID
                int vlanHeadNum = 0;
                // Link type 1 is Ethernet: a 14-byte header, then IP and UDP. With a 20-byte IP
                // header the payload starts at byte 42, or at 46 behind one VLAN tag.
                if (linkType == 1)
                {
                    //查找第一帧，此时并没有读取全部字节
                    while (findTime1st)
                    {
                        // The search ends at end of file, or at a captured length that does not
                        // fit data_pcap. In that case the start time and first id are left unset.
                        len_16 = fs.Read(packetHeader_16Bytes, 0, 16);//每帧Pcap的头部
                        if (len_16 < 16)
                        {
                            break;
                        }
                        caplen = Utils.Instance.Inno_BitConvertToint32(packetHeader_16Bytes, 8);
                        if (caplen < 0 || caplen > data_pcap.Length)
                        {
                            break;
                        }
                        // Packets under 60 bytes are read only to move past them.
                        if (caplen < 60)
                        {
                            fs.Read(data_pcap, 0, caplen);
                        }
                        else
                        {
                            fs.Read(data_pcap, 0, caplen);//读取整个Pcap数据的字节
                            //UDP是否正确：12:0800 ip协议，23:ip协议号一般为17的UDP协议 (27 behind a VLAN tag)
                            if (data_pcap[(data_pcap[12] == 129 && data_pcap[13] == 0) || (data_pcap[12] == 136 && data_pcap[13] == 168) ? 27 : 23] == 17)
                            {
                                isVLAN = (data_pcap[12] == 129 && data_pcap[13] == 0) || (data_pcap[12] == 136 && data_pcap[13] == 168);
                                if (!isVLAN)
                                {
                                    // The little-endian magic at payload offset 0 must equal 5994
                                    // for the packet to be considered.
                                    innocommonversion.magic_number = (ushort)(data_pcap[42] | data_pcap[43] << 8);
                                    if (innocommonversion.magic_number != 6251 && innocommonversion.magic_number == 5994)
                                    {
                                        //因为不作UDP数据最后的分片操作，这里不能确定是什么数据格式，所以从定义可能出现的数据类型
                                        switch (data_pcap[80])
                                        {
                                            case 0x06:
                                                continue;
                                            case 0x08:
                                                continue;
                                            case 0x0a:
                                                continue;
                                            case 0x01:
                                                {

                                                    // Shifting the 32-bit value at bytes 80 to 83 right
                                                    // by 8 keeps bytes 81 to 83. The packet is accepted
                                                    // only if the length at 52 to 55 (payload offset 10,
                                                    // like the inno_pc record length) equals 54 plus
                                                    // that value times the count at 84 and 85; for
                                                    // example, 100 and 8 give 854.
                                                    var column_packet_p = (uint)(data_pcap[80] | data_pcap[81] << 8 | data_pcap[82] << 16 | data_pcap[83] << 24) >> 8;
                                                    var nCols_p = (ushort)(data_pcap[84] | data_pcap[85] << 8);
                                                    var UDPLength_p = data_pcap[52] | data_pcap[53] << 8 | data_pcap[54] << 16 | data_pcap[55] << 24;
                                                    if (UDPLength_p == (54 + column_packet_p * nCols_p) && column_packet_p != 0)
                                                    {
                                                        // The frame id is taken at payload offset 26 and the
                                                        // time at 16, as in inno_pc records. The time is
                                                        // truncated the same way before dividing.
                                                        firstId = Utils.Instance.Inno_BitConvertToUint64(data_pcap, 68);
                                                        msg.timesStamp = (ulong)BitConverter.ToDouble(data_pcap, 58) / 1000000;
                                                        Debug.Log("pcap的时间：" + msg.timesStamp);
                                                        findTime1st = false;
                                                    }
                                                }
                                                continue;
                                            case 0x05:
                                            case 0x07:
                                            case 0x09:
                                            case 0x0b:
                                                {
                                                    var column_packet_p = (uint)(data_pcap[80] | data_pcap[81] << 8 | data_pcap[82] << 16 | data_pcap[83] << 24) >> 8;
                                                    var nCols_p = (ushort)(data_pcap[84] | data_pcap[85] << 8);
                                                    var UDPLength_p = data_pcap[52] | data_pcap[53] << 8 | data_pcap[54] << 16 | data_pcap[55] << 24;
                                                    // The other kinds use 70 in place of 54 in the same
                                                    // length check.
                                                    if (UDPLength_p == (70 + column_packet_p * nCols_p) && column_packet_p != 0)
                                                    {
                                                        firstId = Utils.Instance.Inno_BitConvertToUint64(data_pcap, 68);
                                                        msg.timesStamp = (ulong)BitConverter.ToDouble(data_pcap, 58) / 1000000;
                                                        Debug.Log("pcap的时间：" + msg.timesStamp);
                                                        findTime1st = false;
                                                    }
                                                }
                                                continue;
                                            default:
                                                continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // With a VLAN tag every payload offset moves by 4: magic at
                                    // 46, kind at 84, length at 56, frame id at 72 and time at 62.
                                    innocommonversion.magic_number = (ushort)(data_pcap[46] | data_pcap[47] << 8);
                                    if (innocommonversion.magic_number != 6251 && innocommonversion.magic_number == 5994)
                                    {
                                        //因为不作UDP数据最后的分片操作，这里不能确定是什么数据格式，所以从定义可能出现的数据类型
                                        switch (data_pcap[84])
                                        {
                                            case 0x06:
                                                continue;
                                            case 0x08:
                                                continue;
                                            case 0x0a:
                                                continue;
                                            case 0x01:
                                                {

                                                    var column_packet_p = (uint)(data_pcap[84] | data_pcap[85] << 8 | data_pcap[86] << 16 | data_pcap[87] << 24) >> 8;
                                                    var nCols_p = (ushort)(data_pcap[88] | data_pcap[89] << 8);

                                                    var UDPLength_p = data_pcap[56] | data_pcap[57] << 8 | data_pcap[58] << 16 | data_pcap[59] << 24;
                                                    if (UDPLength_p == (54 + column_packet_p * nCols_p) && column_packet_p != 0)
                                                    {
                                                        firstId = Utils.Instance.Inno_BitConvertToUint64(data_pcap, 72);
                                                        msg.timesStamp = (ulong)BitConverter.ToDouble(data_pcap, 62) / 1000000;
                                                        Debug.Log("pcap的时间：" + msg.timesStamp);
                                                        findTime1st = false;
                                                    }
                                                }
                                                continue;
                                            case 0x05:
                                            case 0x07:
                                            case 0x09:
                                            case 0x0b:
                                                {

                                                    var column_packet_p = (uint)(data_pcap[84] | data_pcap[85] << 8 | data_pcap[86] << 16 | data_pcap[87] << 24) >> 8;
                                                    var nCols_p = (ushort)(data_pcap[88] | data_pcap[89] << 8);
                                                    var UDPLength_p = data_pcap[56] | data_pcap[57] << 8 | data_pcap[58] << 16 | data_pcap[59] << 24;
                                                    if (UDPLength_p == (70 + column_packet_p * nCols_p) && column_packet_p != 0)
                                                    {
                                                        firstId = Utils.Instance.Inno_BitConvertToUint64(data_pcap, 72);
                                                        msg.timesStamp = (ulong)BitConverter.ToDouble(data_pcap, 62) / 1000000;
                                                        Debug.Log("pcap的时间：" + msg.timesStamp);
                                                        findTime1st = false;
                                                    }
                                                }
                                                continue;
                                            default:
                                                continue;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else if (linkType == 113)
                {
                    //查找第一帧pcap文件，此时没有读取整个数据，所以读取的字节数向能不够
                    while (findTime1st)
                    {
                        len_16 = fs.Read(packetHeader_16Bytes, 0, 16);//16byte的Pcap数据头
                        if (len_16 < 16)
                        {
                            break;
                        }
                        caplen = Utils.Instance.Inno_BitConvertToint32(packetHeader_16Bytes, 8);
                        if (caplen < 0 || caplen > data_pcap.Length)
                        {
                            break;
                        }
                        if (caplen < 60)
                        {
                            fs.Read(data_pcap, 0, caplen);
                        }
                        else
                        {
                            //读取整个数据包
                            fs.Read(data_pcap, 0, caplen);//整个UDP数据
                            //UDP是否正确
                            if (data_pcap[14] == 0x08 && data_pcap[15] == 0x00)
                            {
                                // Untagged IPv4: the protocol byte at 25 must be 0x11, UDP, or the
                                // packet is skipped.
                                vlanHeadNum = 0;
                                if (data_pcap[25] != 0x11)
                                {
                                    continue;
                                }
                            }
                            //数据格式判断(可能出现的UDP数据包格式)
                            else if (data_pcap[14] == 0x81 && data_pcap[15] == 0x00)
                            {
                                // A VLAN tag shifts every later offset by 4, so the protocol byte
                                // moves to 29.
                                vlanHeadNum = 4;
                                if (data_pcap[29] != 0x11)
                                {
                                    continue;
                                }
                            }
                            // The magic is at 44 plus the tag shift. The kind, lengths, frame id
                            // (payload offset 26) and time (offset 16) follow the same layout as
                            // on Ethernet.
                            innocommonversion.magic_number = (ushort)(data_pcap[44 + vlanHeadNum] | data_pcap[45 + vlanHeadNum] << 8);
                            if (innocommonversion.magic_number != 6251 && innocommonversion.magic_number == 5994)
                            {
                                //因为不作UDP数据最后的分片操作，这里不能确定是什么数据格式，所以从定义可能出现的数据类型
                                switch (data_pcap[82 + vlanHeadNum])
                                {
                                    case 0x06:
                                        continue;
                                    case 0x08:
                                        continue;
                                    case 0x0a:
                                        continue;
                                    case 0x01:
                                        {
                                            var column_packet_p = (uint)(data_pcap[82 + vlanHeadNum] | data_pcap[83 + vlanHeadNum] << 8 | data_pcap[84 + vlanHeadNum] << 16 | data_pcap[85 + vlanHeadNum] << 24) >> 8;
                                            var nCols_p = (ushort)(data_pcap[86 + vlanHeadNum] | data_pcap[87 + vlanHeadNum] << 8);
                                            var UDPLength_p = data_pcap[54 + vlanHeadNum] | data_pcap[55 + vlanHeadNum] << 8 | data_pcap[56 + vlanHeadNum] << 16 | data_pcap[57 + vlanHeadNum] << 24;
                                            if (UDPLength_p == (54 + column_packet_p * nCols_p) && column_packet_p != 0)
                                            {
                                                firstId = Utils.Instance.Inno_BitConvertToUint64(data_pcap, 44 + vlanHeadNum + 26);
                                                msg.timesStamp = (ulong)BitConverter.ToDouble(data_pcap, 44 + vlanHeadNum + 16) / 1000000;
                                                Debug.Log("pcap的时间：" + msg.timesStamp);
                                                findTime1st = false;
                                            }
                                        }
                                        continue;
                                    case 0x05:
                                    case 0x07:
                                    case 0x09:
                                    case 0x0b:
                                        {
                                            var column_packet_p = (uint)(data_pcap[82 + vlanHeadNum] | data_pcap[83 + vlanHeadNum] << 8 | data_pcap[84 + vlanHeadNum] << 16 | data_pcap[85 + vlanHeadNum] << 24) >> 8;
                                            var nCols_p = (ushort)(data_pcap[86 + vlanHeadNum] | data_pcap[87 + vlanHeadNum] << 8);
                                            var UDPLength_p = data_pcap[54 + vlanHeadNum] | data_pcap[55 + vlanHeadNum] << 8 | data_pcap[56 + vlanHeadNum] << 16 | data_pcap[57 + vlanHeadNum] << 24;
                                            if (UDPLength_p == (70 + column_packet_p * nCols_p) && column_packet_p != 0)
                                            {
                                                firstId = Utils.Instance.Inno_BitConvertToUint64(data_pcap, 44 + vlanHeadNum + 26);
                                                msg.timesStamp = (ulong)BitConverter.ToDouble(data_pcap, 44 + vlanHeadNum + 16) / 1000000;
                                                Debug.Log("pcap的时间：" + msg.timesStamp);
                                                findTime1st = false;
                                            }
                                        }
                                        continue;
                                    default:
                                        continue;
                                }

                            }
                        }

                    }
                }

                // The first id is kept in a public field and is also the base of the count below.
                firstFrameID_Pcap = firstId;
                //只获取最后一帧
                int offset = 1;
                bool findTime2nd = true;
                // Windows step back 20000 bytes at a time while their start is still inside the
                // file, so a 50000-byte file is searched with offsets 1, 2 and 3.
                while (findTime2nd && 20000L * (offset - 1) < fs.Length)
                {
                    // Each pass steps back one more 20000-byte window from the end (never before the
                    // file start). With offset 1 it reads the last 20000 bytes, and with offset 2 the
                    // 20000 bytes that end 20000 bytes before the end. The search goes backwards so
                    // that only the final packet header is needed.
                    fs.Seek(-Math.Min(20000L * offset, fs.Length), SeekOrigin.End);
                    // For that 50000-byte file, offset 3 asks for 60000 bytes back, is held to
                    // 50000, and so reads the first 20000 bytes again. A file under 20000 bytes
                    // fills only part of the buffer, and the rest stays zero.
                    byte[] data = new byte[20000];
                    fs.Read(data, 0, 20000);
                    //用于查找最后一帧，从后往前遍历寻找数据包标志
                    for (int i = data.Length - 38; i >= 1; i--)
                    {
                        // The bytes 0x6a then 0x17 are 5994 in little-endian order, the same magic
                        // as above, so a packet header begins at i - 1.
                        if (data[i] == 0x17 && data[i - 1] == 0x6a)
                        {
                            // The two bytes after the magic must be 2 then 1, or 1 then 2.
                            if ((data[i + 1] == 0x02 && data[i + 2] == 0x01) || (data[i + 1] == 0x01 && data[i + 2] == 0x02))
                            {
                                // i + 37 is header byte 38, the same kind byte read at payload
                                // offset 38 above. Kinds 6, 8 and 0x0a only leave the switch, and
                                // the search goes on to earlier bytes.
                                switch (data[i + 37])
                                {
                                    case 0x06:
                                        break;
                                    case 0x08:
                                        break;
                                    case 0x0a:
                                        break;
                                    case 0x01:
                                    case 0x05:
                                    case 0x07:
                                    case 0x09:
                                    case 0x0b:
                                        //文件末尾最后一帧的帧号
                                        lastId = (uint)(data[26 + i - 1] | data[27 + i - 1] << 8 | data[28 + i - 1] << 16 | data[29 + i - 1] << 24)
                                            | ((ulong)(data[30 + i - 1] | data[31 + i - 1] << 8) << 32) | ((ulong)(data[32 + i - 1] | data[33 + i - 1] << 8) << 48);

                                        // The last frame id sits at header offset 26, like the
                                        // first. With ids 500 and 619 the count is 120.
                                        msg.frames = (int)(lastId - firstFrameID_Pcap + 1);
                                        return msg;
                                }
                            }
                        }
                    }
                    offset++;
                }
                // When no header is found in any window, frames is never set.
                return msg;
            }
        }

    }
}
