/*
 * Connects to a lidar through a native client library, rebuilds its point packets into whole
 * frames and hands each frame to the point-cloud renderer. The library's data callback copies each
 * packet, converts it to xyz form and queues it. A background task drains that queue every 33 ms,
 * groups packets by frame id, and queues a frame record plus that frame's packed xyz bytes. The
 * PlayPointCloud coroutine takes both on the main thread and loads the mesh. The same callback can
 * write raw or converted packets to a file while recording, and Update times the recording. When
 * the first library call throws, a sudo password flow copies the library to /usr/lib and installs
 * tcpdump.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;
using System.Collections.Concurrent;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Draverix;
using Debug = UnityEngine.Debug;

public class UDPClient : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a second instance in the scene would overwrite it.
    /// </summary>
    public static UDPClient Instance;

    public void SwitchNetTypeUI(bool UseWS)
    {
    }

    /// <summary>
    /// These delegate signatures match the native callbacks handed to inno_lidar_set_callbacks and
    /// inno_lidar_log_callback.
    /// </summary>
    private delegate void InnoDataPacketCallback(int lidar_handle, IntPtr context, IntPtr data);
    private delegate int InnoHosttimeCallback(int lidar_handle, IntPtr ctx);
    private delegate void InnoLogCallback(IntPtr ctx, InnoLogLevel level, string header1, string header2, string msg);
    private delegate int InnoMessageCallback(int lidar_handle, IntPtr ctx, uint from_remote, InnoMessageLevel level, InnoMessageCode code, string errorMsg);
    private delegate int InnoStatusPacketCallback(int lidar_handle, IntPtr ctx, En_InnoDataPacket pkt);

    /// <summary>
    /// Returns the handle used by every later call. The coroutine passes the parsed port both as
    /// the lidar port and as the local UDP port.
    /// </summary>
    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_open_live")]
    private static extern int inno_lidar_open_live(string name, string lidar_ip, ushort port, InnoLidarProtocol protocol, int udp_port);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_start")]
    private static extern int inno_lidar_start(int handle);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_stop")]
    private static extern int inno_lidar_stop(int handle);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_close")]
    private static extern int inno_lidar_close(int handle);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_set_reflectance_mode")]
    private static extern int inno_lidar_set_reflectance_mode(int handle, InnoReflectanceMode mode);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_set_mode")]
    private static extern int inno_lidar_set_mode(int handle, InnoLidarMode mode, InnoLidarMode mode_before_change, InnoLidarStatus status);
    
    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_get_attribute_string")]
    private static extern int inno_lidar_get_attribute_string(int handle, string attribute, string buffer, int buffer_len);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_set_attribute_string")]
    private static extern int inno_lidar_set_attribute_string(int handle, string attribute, string buffer);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_set_config_name_value")]
    private static extern int inno_lidar_set_config_name_value(int handle, string attribute, string buffer);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_get_data_packet_size")]
    private static extern int inno_lidar_get_data_packet_size(
                                InnoItemType type,
                                uint item_count,
                                InnoMultipleReturnMode mode);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_get_max_points_count")]
    private static extern int inno_lidar_get_max_points_count(InnoDataPacket pkt);

    /// <summary>
    /// Reads a packet from src and writes its xyz form into dest, within dest_size bytes. The data
    /// callback calls it with append false and a fresh 65535-byte dest for each packet.
    /// </summary>
    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_convert_to_xyz_pointcloud")]
    public static extern bool inno_lidar_convert_to_xyz_pointcloud(byte[] src, byte[] dest, int dest_size, bool append);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_get_ring_id")]
    private static extern int inno_lidar_get_ring_id(int handle, InnoLidarMode mode, uint scan_direction, uint scan_id, uint ch);

    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_log_callback")]
    private static extern void inno_lidar_log_callback(InnoLogCallback log_callback, IntPtr ctx);

    /// <summary>
    /// Fills the builder with the model text. A result of zero or more counts as success in the
    /// connect coroutine.
    /// </summary>
    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_get_model")]
    private static extern int inno_lidar_get_model(int handle, System.Text.StringBuilder buffer, int buffer_len);

    /// <summary>
    /// Returns a pointer to an ANSI string, read with Marshal.PtrToStringAnsi. It is the first call
    /// into the library, so its exception is what starts the password flow.
    /// </summary>
    [DllImport("innolidarsdkclient", EntryPoint = "inno_api_version", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr inno_api_version();
    
    /// <summary>
    /// The delegate objects are kept in fields so the garbage collector can't free them while
    /// native code still holds pointers to them.
    /// </summary>
    private InnoMessageCallback messageCallback;
    private InnoDataPacketCallback dataCallback;
    private InnoLogCallback innoLogCallback;

    /// <summary>
    /// The connect coroutine passes null for the status and host-time callbacks and a zero context.
    /// </summary>
    [DllImport("innolidarsdkclient", EntryPoint = "inno_lidar_set_callbacks", CallingConvention = CallingConvention.Cdecl)]
    private static extern int  inno_lidar_set_callbacks(
       int handle,
       InnoMessageCallback message_callback,
       InnoDataPacketCallback data_callback,
       InnoStatusPacketCallback status_callback,
       InnoHosttimeCallback get_host_time,
       IntPtr callback_context);

    /// <summary>
    /// Zero means no open handle; DisConnectLidarOpenLive only stops and closes when it is nonzero,
    /// then sets it back to zero.
    /// </summary>
    private int handle;
    /// <summary>
    /// Filled by the data callback and drained by ParseData. It is capped at 10000 packets.
    /// </summary>
    ConcurrentQueue<byte[]> pointBytesArrayQueue;
    public GameObject NetTypeSwitchBlocker;
    /// <summary>
    /// Gates queueing in the data callback and keeps ParseData's outer loop alive. Disconnect
    /// clears it first, so enqueueing stops before the queues are cleared.
    /// </summary>
    public  bool canRecvMsg = false;
    /// <summary>
    /// While true, the data callback returns at once, so packets are neither shown nor recorded.
    /// </summary>
    public bool ifPause = false;
    private StreamWriter sw_log;
    /// <summary>
    /// Holds one byte array per finished frame, 16 bytes per point. It pairs one to one, in order,
    /// with cframeQueue.
    /// </summary>
    private ConcurrentQueue<byte[]> xyzrQueue;
    public bool RecordLogMsg;
    /// <summary>
    /// The queues and callback delegates are created here, before Start and before any connect can
    /// run.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        pointBytesArrayQueue = new ConcurrentQueue<byte[]>();
        cframeQueue = new ConcurrentQueue<inno_cframe_pcd>();
        xyzrQueue = new ConcurrentQueue<byte[]>();
        GeneraDelegate();
    }
    private void Start()
    {
        // Every per-frame buffer is sized from MAXPOINTS. extra keeps four ints per point.
        pa = new PointAttributes(SysConfig.Instance.MAXPOINTS);
        tempPcdPoint = new inno_point_pcd[SysConfig.Instance.MAXPOINTS];
        reflectance_POINTs = new int[SysConfig.Instance.MAXPOINTS];
        extra= new int[SysConfig.Instance.MAXPOINTS * 4];//缓存每帧点云数据的辅助量数组
    }



    /// <summary>
    /// Wraps the three callback methods once; the same delegate objects are reused on every
    /// connect.
    /// </summary>
    private void GeneraDelegate()
    {
        messageCallback = new InnoMessageCallback(In_MessageCallback);
        dataCallback = new InnoDataPacketCallback(In_InnoDataPacketCallback);
        innoLogCallback = new InnoLogCallback(LogCallback);
    }

    private string lidar_ip;
    public string Lidar_IP {
        get {return lidar_ip; }
        set { lidar_ip = value; }

    }
    private string lidar_port;

    public string Lidar_Port {
        get { return lidar_port; }
        // Keeps only the text before the first '/'. For example "2368/udp" becomes "2368". The
        // connect coroutine parses it as UInt16, so text that isn't a number throws there and ends
        // that attempt.
        set { lidar_port = value.Split('/')[0]; }
    }


    /// <summary>
    /// Probes the library with inno_api_version. On success it starts the connect coroutine and
    /// stores the SDK version. If the probe throws and a "rootpwd" preference exists, it checks
    /// that password: a wrong one is cleared and the password prompt is shown; a right one copies
    /// the library and installs tcpdump if needed, then rethrows. Without the preference, it only
    /// shows the prompt.
    /// </summary>
    public void EnConnectInnoLidarOpenLive()
    {
        IntPtr ptr;
        try
        {
            ptr = inno_api_version();
            // With no password in memory, CheckSDKEnv returns without copying anything.
            CheckSDKEnv();
        }
        catch (Exception)
        {
            if(PlayerPrefs.HasKey("rootpwd"))
            {
               
                    Global.Instance.UserPW = PlayerPrefs.GetString("rootpwd");
                    // A wrong stored password is dropped from memory before asking again, so
                    // CheckSDKEnv can't run with it.
                    if(!CheckPasswordIsWright())
                    {
                    Global.Instance.UserPW = "";
                    Global.Instance.PW_GetUserPassword();
                    return;
                    }
                    CheckSDKEnv();
                    if (!RecordPcap.Instance.CheckPcapEnv())
                    {
                        InstallTcpDump();
                    }
                }
    
            else
            {
                Global.Instance.PW_GetUserPassword();

                return;
            }

            // Rethrows the original exception after setup, so no connect is tried on this call.
            throw;
        }
  

        // Connect only once the library answers; otherwise the password flow above runs.
        StartCoroutine(Coroution_EnConnectInnoLidarOpenLive());
        // The version is stored in the config, which is written back to disk. The "UnknownSDK"
        // placeholder in the description is replaced only while it is still present.
        string sdkVersion = Marshal.PtrToStringAnsi(ptr);

        SysConfig.Instance.SDK = sdkVersion;
        SysConfig.Instance.RewriteConfig();
        if(GlobalRef.Instance.DevelopmentInfo.descriptionText.Contains("UnknownSDK"))
        GlobalRef.Instance.DevelopmentInfo.descriptionText =  GlobalRef.Instance.DevelopmentInfo.descriptionText.Replace("UnknownSDK", SysConfig.Instance.SDK);

    }

    /// <summary>
    /// Closes any open connection, pings the IP, and opens the handle. It then starts the parse
    /// task, checks the model, registers callbacks, starts the stream and starts PlayPointCloud. A
    /// failed ping or a failed model query ends with the disconnected UI state.
    /// </summary>
    public IEnumerator Coroution_EnConnectInnoLidarOpenLive()
    {
        if (canRecvMsg)
        {
            DisConnectLidarOpenLive();

            canRecvMsg = false;
        }
        Ping PingIP = new Ping(lidar_ip);
        int PingCount= 0;//尝试查询网络次数

        // Polls every 0.1 s. At the start of the sixth pass PingCount is 5. After that wait it
        // becomes 6, which is over 5, so the ping is destroyed and the user notified; the loop
        // then ends. That is about 0.6 s at most.
        while (!PingIP.isDone&& PingCount <=5)
        {
   
          
            yield return new WaitForSeconds(0.1f);
            PingCount += 1;
            if (PingCount > 5)
            {
                PingIP.DestroyPing();
                Global.Instance.Notifications("网络连接", lidar_ip + "网络无法连接!", "Internet", lidar_ip + " Cannot connect!");
                Debug.Log("目标网络无法连接");
                DisConnectSDKServerState();
            }
           

        }
        if(PingIP.isDone) 
       
        {
            try
            {
                // Cleared so the next recording reads the type again from its first packet.
                lidarType = -1;
                handle = inno_lidar_open_live("lidar1", lidar_ip, System.UInt16.Parse(lidar_port), innoLidarProtocolType, System.UInt16.Parse(lidar_port));
                ws_script.Instance.ConnectedInfo.SetActive(true);
                ws_script.Instance.DisconnectedInfo.SetActive(false);

                // Locks the IP and port fields while connected; DisConnectSDKServerState unlocks
                // them.
                if (!GlobalRef.Instance.LiDARIPInputField.readOnly || !GlobalRef.Instance.LiDARPortInputField.readOnly)
                {
                    GlobalRef.Instance.LiDARIPInputField.readOnly = true;
                    GlobalRef.Instance.LiDARIPInputField.onFocusSelectAll = false;
                    GlobalRef.Instance.LiDARPortInputField.readOnly = true;
                    GlobalRef.Instance.LiDARPortInputField.onFocusSelectAll = false;
                }

                // Set before the parse task starts, because ParseData's loop exits at once while
                // this is false.
                canRecvMsg = true;
            }
            catch (Exception error)
            {
                Debug.LogError(error);
                yield break;
            }

            cancellationToken = tokenSource.Token;

            // The task starts before the callbacks are registered, so it is already waiting when
            // the first packets are queued.
            ParseData_Task = Task.Run(() => { ParseData(); });

            // The model text must fit in 32 characters including the terminator.
            int lidarTypeBuffer_len = 32;
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(lidarTypeBuffer_len);

            if (inno_lidar_get_model(handle, buffer, lidarTypeBuffer_len) >= 0)  //---> RESULT : buffer
             
                Debug.Log("lidarTypeBuffer: " + buffer.ToString() + " UDP connect success!");
            else
            {
                Debug.Log("Failed to get model...");
                Global.Instance.Notifications("无法获取雷达状态", "请检查输入雷达端口", "Failed to get model", "Please Check the port");
                // Close the opened handle and go no further, so the port is free for the next try.
                DisConnectLidarOpenLive();
                yield break;
            }

            // The log callback is registered only here, so the port notifications in LogCallback
            // appear only when RecordLogMsg is on. The file is named by the current time in the
            // working directory and closed in DisConnectSDKServerState.
            if (RecordLogMsg) 
            {
                var datenow = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
                sw_log = new StreamWriter(datenow + "log.txt");
                inno_lidar_log_callback(innoLogCallback, IntPtr.Zero);
            }


            inno_lidar_set_callbacks(handle,
                                      messageCallback,
                                      dataCallback,
                                      null, null,
                                      IntPtr.Zero);

            // Turns on the library's reordering of out-of-order packets before the stream starts.
            inno_lidar_set_config_name_value(handle, "LidarClient_StageClientRead/misorder_correct_enable", "1");//使能乱序排序
            // Started last, so every packet already goes to dataCallback with reordering on.
            inno_lidar_start(handle);
            Debug.Log("handle: " + handle);
            // Keep Play PointCloud Routine
            coroutine = StartCoroutine(PlayPointCloud());

           
        }
        else
        {
            DisConnectSDKServerState();
        }
    }

    /// <summary>
    /// The order matters. canRecvMsg is cleared first, which stops queueing and ParseData's loop.
    /// The method then waits for the task, stops the player coroutine and stops and closes the
    /// native handle. Only then are the queues cleared, the UI reset and any recording ended. It
    /// may run with nothing open: a null task and a zero handle are skipped.
    /// </summary>
    public void DisConnectLidarOpenLive()
    {

        canRecvMsg = false;
        tokenSource.Cancel();
        // Let the parse task end before the queues are cleared, so no frame is queued after the clear.
        if (ParseData_Task != null) Task.WaitAny(ParseData_Task);
        ParseData_Task = null;

        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        if (handle != 0)
        {
            inno_lidar_stop(handle);
            inno_lidar_close(handle);
            handle = 0;
        }
        pointBytesArrayQueue.Clear();
        xyzrQueue.Clear();
        cframeQueue.Clear();

        DisConnectSDKServerState();

    }

    /// <summary>
    /// Stops and closes the native stream before the player exits.
    /// </summary>
    void OnApplicationQuit()
    {
        DisConnectLidarOpenLive();



    }

    /// <summary>
    /// Receives library messages; it ignores all of them and returns 0.
    /// </summary>
    int In_MessageCallback(
                int lidar_handle,
                IntPtr ctx,
                uint from_remote,
                InnoMessageLevel level,
                InnoMessageCode code,
                string errorMsg)
    {
        return 0;
    }

    /// <summary>
    /// Passed to inno_lidar_open_live as the protocol.
    /// </summary>
    public InnoLidarProtocol innoLidarProtocolType = InnoLidarProtocol.INNO_LIDAR_PROTOCOL_PCS_UDP;

    [HideInInspector]
    public FileStream fs_recordData;
    [HideInInspector]
    public float fileRecordTime;
    [HideInInspector]
    public float recordDataMaxTimes;
    public RecordType recordDataType = RecordType.pcd;
    [HideInInspector]
    public string fileName;
    [HideInInspector]
    public int lidarType = -1;
    // Item type of the live stream, for the gizmo's LiDAR model (lidarType is set only while recording).
    int liveType = -1;

    /// <summary>
    /// Called by the native library for each data packet. It reads the 70-byte header, keeps
    /// packets whose first 16-bit value is 0x176A, and checks the size at offset 10. It then copies
    /// the whole packet, converts it to xyz form and queues the converted copy for ParseData. While
    /// recording, it also writes raw or converted bytes to the file.
    /// </summary>
    void In_InnoDataPacketCallback(int lidar_handle, IntPtr context, IntPtr pData)
    {
      
        if (ifPause)
        {
            return;
        }
        // Fresh arrays for each packet are needed: the queued buffer is read later by ParseData,
        // so reusing one would overwrite packets still waiting.
        byte[] frameData = new byte[65535];
        byte[] point_Bytes = new byte[65535];

        // Only the header is copied first, so the size field can be checked before the full copy.
        Marshal.Copy(pData, frameData, 0, 70);

        if (Utils.Instance.Inno_BitConvertToUint16(frameData, 0) == 0x176A)
        {
      
            datapacketSize = (int)Utils.Instance.Inno_BitConvertToUint32(frameData, 10);
            // The size must cover at least the 70-byte header and fit the 65535-byte buffer. For
            // example, a size of 40 or 70000 drops the packet.
            if (datapacketSize < 70 || datapacketSize > frameData.Length)
                return;
    
            // Received bytes are counted even when canRecvMsg is false and the packet isn't
            // queued.
            DataMonitor.Instance.Overall_FrameReceived += datapacketSize;

            Marshal.Copy(pData, frameData, 0, datapacketSize);

            inno_lidar_convert_to_xyz_pointcloud(frameData, point_Bytes, point_Bytes.Length, false);


            if (canRecvMsg)
            {
                // Past 10000 waiting packets each new packet is dropped and logged.
                if (pointBytesArrayQueue.Count < 10000)
                    pointBytesArrayQueue.Enqueue(point_Bytes);
                else
                    Debug.LogError("Maybe process jam, over 10000 packet!");
            }
      
            if (UseSDKRecord)
            {
                // The pcd, pcd_binary and csv cases write nothing in this callback.
                switch (recordDataType)
                {
                    case RecordType.pcd:
                        
                        break;
                    case RecordType.pcd_binary:
                       
                        break;
                    case RecordType.csv:
                        break;
                    case RecordType.inno_pc:
                        // The type is taken from raw byte 38 of the first recorded packet and kept
                        // until StartSDKRecord resets it.
                        if (lidarType == -1)
                            lidarType = frameData[38];

                        // These four types are written as the whole packet, header included.
                        if (lidarType == 5 || lidarType == 7 || lidarType == 9|| lidarType == 11)
                        {
                            RecordDataToLocalFile(frameData, 0, datapacketSize, "inno_pc");
                        }
                        else if (lidarType == 1)
                        {
                            //修改size
                            Array.Copy(BitConverter.GetBytes(Utils.Instance.Inno_BitConvertToUint16(frameData, 10) - 16), 0, frameData, 10, 4);
                            RecordDataToLocalFile(frameData, 0, 54, "inno_pc");

                            // The point count is a 24-bit little-endian value in bytes 39 to 41,
                            // and the point size is at 42. For example, 100 points of 10 bytes
                            // write 1000 bytes from offset 70.
                            int pointCount = frameData[41] << 16 | frameData[40] << 8 | frameData[39];
                            int pointSize = Utils.Instance.Inno_BitConvertToUint16(frameData, 42);
                            // The long cast keeps the product from overflowing int before it is
                            // compared with the room left after the header.
                            if ((long)pointSize * pointCount <= frameData.Length - 70)
                                RecordDataToLocalFile(frameData, 70, pointSize * pointCount, "inno_pc");
                        }


                        break;
                    case RecordType.inno_pc_xyz:
                        // Here the type comes from byte 38 of the converted buffer, not of the raw
                        // packet.
                        if (lidarType == -1)
                            lidarType = point_Bytes[38];

                        if (lidarType == 6 || lidarType == 8 || lidarType == 10 || lidarType == 12)
                        {
                            // The converted packet carries its own size at offset 10, which
                            // replaces the raw packet's size before the write.
                            datapacketSize = (int)Utils.Instance.Inno_BitConvertToUint32(point_Bytes, 10);
                            if (datapacketSize > 0 && datapacketSize <= point_Bytes.Length)
                                RecordDataToLocalFile(point_Bytes, 0, datapacketSize, "inno_pc_xyz");
                        }
                        else if (lidarType == 4)
                        {
                            //修改size
                            Array.Copy(BitConverter.GetBytes(Utils.Instance.Inno_BitConvertToUint16(point_Bytes, 10) - 16), 0, point_Bytes, 10, 4);
                            RecordDataToLocalFile(point_Bytes, 0, 54, "inno_pc_xyz");

                            int pointCount = point_Bytes[41] << 16 | point_Bytes[40] << 8 | point_Bytes[39];
                            int pointSize = Utils.Instance.Inno_BitConvertToUint16(point_Bytes, 42);
                            if ((long)pointSize * pointCount <= point_Bytes.Length - 70)
                                RecordDataToLocalFile(point_Bytes, 70, pointSize * pointCount, "inno_pc_xyz");
                        }

                        break;

                    default:
                        break;
                }

            }

        }


    }

    // Runs on the library's thread; one lock with EndSDKRecord, so a stop never closes the file mid-write.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    private void RecordDataToLocalFile(byte[] data, int offset, int size, string fileType)
    {
        // Shares one lock with EndSDKRecord. The first write after StartSDKRecord creates the file
        // and restarts the timer, so time is counted from the first recorded packet.
        if (UseSDKRecord)
        {
            if (fs_recordData == null)
            {

                fs_recordData = new FileStream(fileName, FileMode.Create, FileAccess.Write);

                fileRecordTime = 0f;
            }

            // Past the limit nothing is written; Update on the main thread ends the recording.
            if (fileRecordTime < recordDataMaxTimes)
            {
                fs_recordData.Write(data, offset, size);
            }

        }
    }

    /// <summary>
    /// 开启SDK录制
    /// </summary>
    public void StartSDKRecord()
    {
        // Requires an open connection. The file isn't opened here; the next packet opens it.
        // Setting recordstate to 1 makes Update count recording time.
        if (!canRecvMsg)
        {
            Global.Instance.Notifications("注意", "请先通过UDP连接网络", "Attention", "Please connect to the network through UDP first");
            return;
        }

        UseSDKRecord = true;
        lidarType = -1;
        recordstate = 1;
        fileRecordTime = 0f;
    }

    /// <summary>
    /// 结束SDK录制
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void EndSDKRecord()
    {
        // Acts only while recording. The stream is closed and nulled, so the next recording
        // creates a new file.
        if (UseSDKRecord)
        {
            UseSDKRecord = false;
            fs_recordData?.Close();
            fs_recordData = null;
            recordstate = 0;
            Debug.Log("录制已停止");
        }
    }

    /// <summary>
    /// Change Lidar State and Clear The Point Cloud  Scene Frame.
    /// </summary>
    public void DisConnectSDKServerState()
    {

        // Resets the disconnected state. It closes the log file, swaps the connected and
        // disconnected indicators, unlocks the IP and port fields, clears all meshes and ends any
        // recording. It runs after a failed ping and at the end of every disconnect.
        if (sw_log!=null)
        {
            sw_log.Close();
            sw_log = null;
        }

        ws_script.Instance.ConnectedInfo.SetActive(false);
        ws_script.Instance.DisconnectedInfo.SetActive(true);


        if (GlobalRef.Instance.LiDARIPInputField.readOnly || GlobalRef.Instance.LiDARPortInputField.readOnly)
        {
            GlobalRef.Instance.LiDARIPInputField.readOnly = false;
            GlobalRef.Instance.LiDARIPInputField.onFocusSelectAll = true;
            GlobalRef.Instance.LiDARPortInputField.readOnly = false;
            GlobalRef.Instance.LiDARPortInputField.onFocusSelectAll = true;
        }
        MeshesManager.Instance.ClearAllMeshData();
        EndSDKRecord();
    }
    public void Pause(TextMeshProUGUI textmesh)
    {
        // The label shows what the next press will do, switching between its two Chinese texts.
        ifPause = !ifPause;
        if (ifPause)
            textmesh.text = "继续播放";
        else
            textmesh.text = "暂停播放";
    }


    int StatusCallback(int lidar_handle, IntPtr ctx, En_InnoDataPacket pkt)
    {
        return 0;
    }

    int GetHostTimeCallback(int lidar_handle, IntPtr ctx)
    {
        return 0;
    }

    /// <summary>
    /// Called by the native library, and only registered when RecordLogMsg is on. Two known message
    /// texts raise a notification about a wrong or busy UDP port. Every message is appended to the
    /// log file while that file is open.
    /// </summary>
    void LogCallback(IntPtr ctx, InnoLogLevel level, string header1, string header2, string msg)
    {
        if (msg.Contains("bind_udp_port_ failed, port is"))
        {
            Debug.Log(msg);
            Global.Instance.Notifications("端口被占用", "请检查输入的UDP端口", " Port is occupied", "Please check the entered UDP port");
        }

        else if (msg.Contains("strerror: 'Bad file descriptor' recv port="))
        {
            Debug.Log(msg);
            Global.Instance.Notifications("雷达UDP端口有误", "请检查雷达输出的UDP端口", " Lidar output port error", "Please check Lidar output UDP port");

        }

        if (sw_log!=null)
        {
            sw_log.WriteLine(level.ToString() + ":" + header1 + ":" + header2 + ":" + msg);
        }
   


    }
    /// <summary>
    /// Finished frames from ParseData for PlayPointCloud, in the same order as xyzrQueue.
    /// </summary>
    ConcurrentQueue<inno_cframe_pcd> cframeQueue;

    Task ParseData_Task = null;


    CancellationToken cancellationToken;
    CancellationTokenSource tokenSource = new CancellationTokenSource();
    [HideInInspector]
    public int recordstate = 0;
    Coroutine coroutine;
    /// <summary>
    /// Runs on the main thread and waits one frame whenever no frame is queued. For each frame it
    /// copies facet and intensity into the point attributes. It fills reflectance and four extra
    /// ints per point, then loads the mesh from that frame's xyz bytes. After the first frame it
    /// picks the direction-marker mesh once, from the type of the latest packet.
    /// </summary>
    IEnumerator PlayPointCloud()
    {
        
        tempNum = 0;
        bool checktype = true;
   

        while (true)
        {

            if (cframeQueue.Count == 0)
            {
                yield return null;
                continue;
            }

            // The parse task queues a frame's points before the frame, so both are there.
            cframeQueue.TryDequeue(out item);
            xyzrQueue.TryDequeue(out message0);


            if (item.item_number > 0)
            {
                // Each iteration writes only its own index, so the parallel writes never touch the
                // same slot. item_number is capped by ParseData at MAXPOINTS, which fits these
                // arrays.
                Parallel.For(0, item.item_number, i =>
                {
                    pa.byteAttributeDic["facet"][i] = item.pcd_cpoints[i].facet;
                    pa.intAttributeDic["intensity"][i] = item.pcd_cpoints[i].intensity;
                });
                DataMonitor.Instance.Frequency_DynamicData += 1; 
                tempNum += 1;

                iNumber = (int)item.item_number;

                message1 = null;
                target_idx_0 = 0;
                for (int i = 0; i < iNumber; i++)
                {
                    // Four ints per point. For example, point 3 fills extra[12] to extra[15] with
                    // channel, scan_id, scan_idx and roi.
                    msgIdx = (target_idx_0) * 4;
                    target_idx_0++;
                    reflectance_POINTs[i] = item.pcd_cpoints[i].refl;

                    extra[msgIdx + 0] = item.pcd_cpoints[i].channel;
                    extra[msgIdx + 1] = item.pcd_cpoints[i].scan_id;
                    extra[msgIdx + 2] = item.pcd_cpoints[i].scan_idx;
                    extra[msgIdx + 3] = item.pcd_cpoints[i].roi;
                }

                // After the loop target_idx_0 equals iNumber, so this holds whenever the frame has
                // points.
                if (target_idx_0 > 0)
                {
                    pa.timestamp = item.ts_us_start;

                    // The byte count is iNumber * 16, matching the 16 xyz bytes ParseData copies
                    // for each point.
                    PointCloud.Instance.LoadMeshFromWSWithTopic(message0, iNumber * 16, extra, target_idx_0 * 4, 0, 0, (int)item.frame_id, reflectance_POINTs, true, pa);
                }

            }

            if(checktype)
            {
                // liveType comes from byte 38 of the latest parsed packet, or -1 if none arrived
                // yet. Types not listed leave the current mesh as it is.
                switch (liveType)
                {
                    case -1:
                    case 1:
                    case 4:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                        DirectionMarker.Instance.SwitchLiDARMesh(0);
                        break;
                    case 7:
                    case 8:
                        DirectionMarker.Instance.SwitchLiDARMesh(1);

                        break;
                    case 5:
                    case 6:
                        DirectionMarker.Instance.SwitchLiDARMesh(2);
                        break;
                    default:
                        break;
                }

                Debug.Log("lidarType: " + liveType);
                checktype = false;
            }


        }
    }
    long preFrameID = 0;
    ushort tempPreSubindex = 0;
    inno_cframe_pcd item;
    inno_point_pcd[] tempPcdPoint;
    uint lostPackate = 0;
    uint refs;

    byte[] message0, message1;
    int datapacketSize;
    bool UseSDKRecord = false;
    int[] reflectance_POINTs, extra0, extra1, extra;
    int tempNum, iNumber;
    int target_idx_0,msgIdx,
    channel, is_roi, scan_idx,scan_id;
    ConverterByteFloat c0, c1, c;
    float x, y, z, r;
    /// <summary>
    /// Runs on the main thread. In state 1 it adds each frame's time and shows it with two
    /// decimals. Once the limit is passed it calls StartRecordingData and returns to state 0. State
    /// 2 makes that call at once.
    /// </summary>
    void Update()
    {
        switch (recordstate)
        {

            case 1:
                fileRecordTime += Time.deltaTime;
                LidarController.Instance.FileRecordState.text = fileRecordTime.ToString("F2") + " s";
                if (fileRecordTime > recordDataMaxTimes)
                {
                    LidarController.Instance.StartRecordingData();
                    recordstate = 0;
                }
                break;
            case 2:
                LidarController.Instance.StartRecordingData();
                recordstate = 0;
                break;

        }
    }



    /// <summary>
    /// Background loop that runs while canRecvMsg is true. Every 33 ms it drains the packet queue.
    /// Packets go into the current frame until one arrives with another frame id; the finished
    /// frame and its xyz bytes are then queued. Points are decoded by the type in byte 38: types 6,
    /// 8, 10 and 12 use one layout, and type 4 with payload type 0 uses another.
    /// </summary>
    void ParseData()
    {
        byte[] message_;
        uint pointIndex = 0;

        inno_point_pcd[] POINT = new inno_point_pcd[SysConfig.Instance.MAXPOINTS];

        inno_cframe_pcd cframepcd_normal = new inno_cframe_pcd();//数据包解析正常
        // Room for 625,000 points at 16 bytes each. Decoding also stops at POINT's length,
        // MAXPOINTS.
        byte[] point_Bytes = new byte[10000000];
        int pointBytesIdx = 0;
        byte payload_type = 0;
        InnoReflectanceMode refMode = InnoReflectanceMode.INNO_REFLECTANCE_MODE_NONE;
        while (canRecvMsg)
        {
            Thread.Sleep(33);
     
            while (pointBytesArrayQueue.Count > 0)
            {
              
                if (!pointBytesArrayQueue.TryDequeue(out message_))
                {
                    return;
                }

                // Packets whose first 16-bit value isn't 0x176A are skipped.
                if (Utils.Instance.Inno_BitConvertToUint16(message_, 0) != 0x176A) continue;//检查包头
                payload_type = message_[15];
                byte pcsType = message_[38];
                // Shared with PlayPointCloud, which reads it to choose the direction-marker mesh.
                liveType = pcsType;
                // The 64-bit id is cast to uint, so only its low 32 bits are compared.
                uint frmid = (uint)Utils.Instance.Inno_BitConvertToUint64(message_, 26);
                //当前中断的包为新帧


                if (frmid != cframepcd_normal.frame_id && cframepcd_normal.frame_id != 0)
                {
                    cframepcd_normal.item_number = pointIndex;
                    cframepcd_normal.pcd_cpoints = new inno_point_pcd[pointIndex];
                    Array.Copy(POINT, cframepcd_normal.pcd_cpoints, pointIndex);
                    DataMonitor.Instance.Overall_FrameProcessed += (int)cframepcd_normal.size;
                    DataMonitor.Instance.Dynamic_FrameProcessedFlow += (int)cframepcd_normal.size;
                    // Copied to an exact-size array, because point_Bytes is reused for the next
                    // frame.
                    byte[] temppoint_Bytes = new byte[pointIndex * 16];
                    Buffer.BlockCopy(point_Bytes, 0, temppoint_Bytes, 0, temppoint_Bytes.Length);
                    xyzrQueue.Enqueue(temppoint_Bytes);

                    cframeQueue.Enqueue(cframepcd_normal);


                    //清理缓存
                    cframepcd_normal = new inno_cframe_pcd();
                    pointIndex = 0;
                    pointBytesIdx = 0;
                    // Bit 1 of byte 48 chooses reflectivity or intensity for type-4 points. It is
                    // read only when a frame ends, so during the first frame refMode stays NONE
                    // and type-4 values go to intensity.
                    refMode = ((message_[48] & 0x02) == 0x02) ? InnoReflectanceMode.INNO_REFLECTANCE_MODE_REFLECTIVITY : InnoReflectanceMode.INNO_REFLECTANCE_MODE_INTENSITY;
                }

                cframepcd_normal.frame_id = frmid;

                // 24-bit little-endian count. For example, bytes 39 to 41 of 0x10, 0x00, 0x00 give
                // 16 points.
                uint point_nums = (uint)message_[41] << 16 | (uint)message_[40] << 8 | message_[39];
                int point_size = Utils.Instance.Inno_BitConvertToUint16(message_, 42);
                // Bit 7 of byte 49 gives 0 or 1. For type 4 it adds 4 to the channel, spreading
                // two streams over channels 0 to 7.
                byte stream_id = (byte)((message_[49] >> 7) & 0x01);

                //Frame Parse: the frame's time is its first packet's, in seconds as the local players keep it
                double packet_ts_us = BitConverter.ToDouble(message_, 16);
                if (cframepcd_normal.size == 0) cframepcd_normal.ts_us_start = packet_ts_us / 1000000.0;
                // Sums each packet's 16-bit size. The total goes to the processed counters when
                // the frame is queued.
                cframepcd_normal.size += Utils.Instance.Inno_BitConvertToUint16(message_, 10);
                //Points Parse
                int head = 70;
                inno_point_pcd point;
                ushort scanInfo;
                uint lineInfo;
                uint timeOffset;


                switch (pcsType)
                {
                    case 6:
                    case 8:
                    case 10:
                    case 12:

                        // Each point needs 30 bytes: 16 xyz bytes, then the time offset, scan
                        // info, line info, reflectance, intensity, the elongation word and the
                        // ring id. Decoding stops early at the packet's end or when either buffer
                        // is full.
                        for (int i = 0; i < point_nums; i++)
                        {
                            if (head + 30 > message_.Length || pointIndex >= POINT.Length || pointBytesIdx + 16 > point_Bytes.Length)
                                break;
                            point = new inno_point_pcd();
                            Buffer.BlockCopy(message_, head, point_Bytes, pointBytesIdx, 16);
                            pointBytesIdx += 16;
                            timeOffset = Utils.Instance.Inno_BitConvertToUint16(message_, head + 16);
                            scanInfo = (ushort)(message_[head + 18] | message_[head + 19] << 8);
                            // Low 10 bits are scan_id, the next 2 are roi, the next 3 are facet,
                            // and the top bit is multi_return. For example, 0x2C05 gives scan_id
                            // 5, roi 3 and facet 2.
                            point.scan_id = (ushort)(scanInfo & 0x3FF);
                            point.roi = (byte)((scanInfo >> 10) & 0x03);
                            point.facet = (byte)((scanInfo >> 12) & 0x07);
                            point.multi_return = (byte)((message_[head + 19] >> 7) & 0x01);
                            lineInfo = (ushort)(message_[head + 20] | message_[head + 21] << 8);
                            point.scan_idx = (ushort)(lineInfo & 0x3FFF);
                            point.type = (byte)((lineInfo >> 14) & 0x03);
                            point.refl = Utils.Instance.Inno_BitConvertToUint16(message_, head + 22);
                            point.intensity = Utils.Instance.Inno_BitConvertToUint16(message_, head + 24);
                            // The 16-bit offset is divided by 1e5 and added to the packet time in
                            // seconds. For example, an offset of 250 adds 0.0025 s.
                            point.ts_us_start = packet_ts_us / 1e6 + timeOffset / 1e5;
                            // Byte 26: elongation (7 bits) and is_2nd_return; byte 27: channel, as the local player reads them.
                            lineInfo = Utils.Instance.Inno_BitConvertToUint16(message_, head + 26);
                            point.elongation = (byte)(lineInfo & 0x7F);
                            point.channel = (byte)((lineInfo >> 8) & 0x07);
                            point.is_2nd_return = (byte)((lineInfo >> 7) & 0x01);
                            point.ring_id = Utils.Instance.Inno_BitConvertToUint16(message_, head + 28);

                            point.frame_id = cframepcd_normal.frame_id;
                            POINT[pointIndex] = point;
                            pointIndex++;
                            head += point_size;
                        }
                        break;
                }

                //LiDAR.DF_2
                //The decoding of single echo mode or support single echo double streaming
                if (payload_type == 0 && pcsType == 4)
                {
                    // Each point needs 27 bytes here, with the ring id at offset 25.
                    for (int i = 0; i < point_nums; i++)
                    {
                        if (head + 27 > message_.Length || pointIndex >= POINT.Length || pointBytesIdx + 16 > point_Bytes.Length)
                            break;
                        point = new inno_point_pcd();
                        Buffer.BlockCopy(message_, head, point_Bytes, pointBytesIdx, 16);

                        pointBytesIdx += 16;

                        timeOffset = Utils.Instance.Inno_BitConvertToUint16(message_, head + 16);
                        scanInfo = (ushort)(message_[head + 18] | message_[head + 19] << 8);
                        // Here scan_id has 9 bits, roi 2 and facet 3, and multi_return is bit 1 of
                        // byte 19.
                        point.scan_id = (ushort)(scanInfo & 0x1FF);
                        point.roi = (byte)((scanInfo >> 9) & 0x03);
                        point.facet = (byte)((scanInfo >> 11) & 0x07);
                        point.multi_return = (byte)((message_[head + 19] >> 1) & 0x01);
                        // Bytes 20 to 23 as a 32-bit value: bit 0 is the second-return flag, bits
                        // 1 to 14 scan_idx, bits 15 to 23 a 9-bit value, bits 24 to 25 type, 26 to
                        // 29 elongation and 30 to 31 channel. For example, 0x40000003 gives second
                        // return 1, scan_idx 1, value 0 and channel 1 plus 4 times stream_id.
                        lineInfo = message_[head + 20] | (uint)message_[head + 21] << 8 | (message_[head + 22] | (uint)message_[head + 23] << 8) << 16;
                        point.is_2nd_return = (byte)(lineInfo & 0x01);
                        point.scan_idx = (ushort)((lineInfo >> 1) & 0x3FFF);
                        // The 9-bit value fills only one of refl and intensity; the other stays
                        // zero.
                        if (refMode == InnoReflectanceMode.INNO_REFLECTANCE_MODE_REFLECTIVITY)
                        {
                            point.refl = (ushort)((lineInfo >> 15) & 0x01FF);
                        }
                        else
                        {
                            point.intensity = (ushort)((lineInfo >> 15) & 0x01FF);
                        }

                        point.ts_us_start = packet_ts_us / 1e6 + timeOffset / 1e5;
                        point.type = (byte)((lineInfo >> 24) & 0x03);
                        point.elongation = (byte)((lineInfo >> 26) & 0x0F);
                        point.channel = (byte)(((lineInfo >> 30) & 0x03) + 4 * stream_id);
                        point.ring_id = Utils.Instance.Inno_BitConvertToUint16(message_, head + 25);
                        point.frame_id = cframepcd_normal.frame_id;
                        POINT[pointIndex] = point;
                        pointIndex++;

                        head += point_size;
                    }
                }
            }
        }
    }


    PointAttributes pa;

    /// <summary>
    /// SDK replication: copies the SDK library found beside the program to /usr/lib, where the system
    /// loader finds it; needs the root password, so without one nothing is done.
    /// </summary>
    public void CheckSDKEnv()
    {
        // Copies the library only when a matching file exists beside the program and a password is
        // in memory. bash runs sudo -S with an empty prompt and reads the password from standard
        // input; the error output is logged.
        string name = CheckSDKNameEnv(AppContext.BaseDirectory);
        if (name == "" || string.IsNullOrEmpty(Global.Instance.UserPW))
            return;
        string args = "-c \"sudo -S -p '' cp '" + Path.Combine(AppContext.BaseDirectory, name) + "' /usr/lib/\"";
        Debug.Log(CreateProcess(args, Global.Instance.UserPW).Item2);
    }


    /// <summary>
    /// Find SDK name file
    /// </summary>
    /// <param name="folderPath"></param>
    /// <returns></returns>
    string CheckSDKNameEnv(string folderPath)
    {
        // Specify the pattern to search for
        string searchPattern = "libinnolidarsdkclient.so.*";

        // Retrieve the list of files matching the search pattern
        string[] matchingFiles = Directory.GetFiles(folderPath, searchPattern).Where(file => !file.EndsWith(".meta")).ToArray();

        // Files ending in .meta are excluded. The longest full path wins, so from
        // "libinnolidarsdkclient.so.1" and "libinnolidarsdkclient.so.1.2" the latter is chosen. ""
        // means no match, which CheckSDKEnv treats as nothing to copy.
        if (matchingFiles.Length > 0)
        {
            string longestFileName = Path.GetFileName(matchingFiles.OrderByDescending(file => file.Length).First());
            Debug.Log("Longest filename: " + longestFileName);
            return longestFileName;
        }
        else
        {
            Debug.Log("No matching files found.");
            return "";
        }

    }

    /// <summary>
    /// Check  Password is right 
    /// </summary>
    /// <returns></returns>
    public bool CheckPasswordIsWright()
    {
        // Runs "sudo echo Check" with the password on standard input. It returns true only if the
        // output contains "Check", so a wrong password or a failed start gives false. It waits for
        // the process to exit.
        ProcessStartInfo processStartInfo = new ProcessStartInfo();
        processStartInfo.FileName = "/bin/bash";
        processStartInfo.Arguments = "-c \"sudo -S -p '' echo 'Check'\"";
        processStartInfo.UseShellExecute = false;
        processStartInfo.RedirectStandardInput = true;
        processStartInfo.RedirectStandardOutput = true;

        using Process process = new Process();
        process.StartInfo = processStartInfo;
        process.Start();

        try
        {
            // Disposing the writer closes standard input, so sudo doesn't wait for more input.
            using (StreamWriter writer = process.StandardInput)
            {
                if (writer.BaseStream.CanWrite)
                    writer.WriteLine(Global.Instance.UserPW);
            }
        }
        catch (IOException)
        {
            // sudo ended without reading the password (missing, or credentials cached): the output decides
        }

        string output = "";
        using (StreamReader reader = process.StandardOutput)
        {
            if (reader.BaseStream.CanRead)
                output = reader.ReadToEnd();
        }

        process.WaitForExit();
        return output.Contains("Check");
    }

    /// <summary>
    /// Confirm EnterPassword:if password is true we reopen the viewer
    /// </summary>
    /// <param name="modalWindowManager"></param>
    public void ConfirmEnterPassword(Michsky.UI.Shift.ModalWindowManager modalWindowManager)
    {


        // With a right password the modal closes, the library is copied, and tcpdump is installed
        // if CheckPcapEnv reports it missing. The user is told to restart, and the program quits
        // after three seconds. A wrong password clears the input field and keeps the modal open.
        if(CheckPasswordIsWright())
        {
            //Close modalWindowManager
            Debug.Log("Right Password");
            modalWindowManager.ModalWindowOut();
            // The password stays in memory only: it is not written to the preferences in plain text.

            CheckSDKEnv();

            if (!RecordPcap.Instance.CheckPcapEnv())
            {
                InstallTcpDump();
            }
           
            Global.Instance.Notifications("SDK复制中", "正在进行SDK复制，稍后请重新启动Metaview", "SDK Replication", "SDK replication is in progress, please restart Metaview later");

        
            StartCoroutine(QuitApplication());
        }
        else
        {
            Debug.Log("Wrong Password");
            Global.Instance.Notifications("注意:", "密码不正确,请重新输入", "Attention: ", "Password Is Not Right, Please Try Again!");
            GlobalRef.Instance.PWInputField.text = null;
        }

       

    }

    /// <summary>
    /// Quit Application
    /// </summary>
    /// <returns></returns>
    IEnumerator QuitApplication()
    {
        // Waits three seconds before quitting, while the notification stays on screen.
        yield return new WaitForSeconds(3f);
        Application.Quit();
    }

    /// <summary>
    /// Install tcpdump
    /// </summary>
    public void InstallTcpDump()
    {
        // Installs the tcpdump package bundled under StreamingAssets with sudo dpkg -i, using the
        // password in memory, and logs dpkg's error output.
        string args = "";

        string tcpdpmPath = Path.Combine(Application.streamingAssetsPath, "tcpdump/tcpdump_4.9.3-0ubuntu0.18.04.3_amd64.deb");
        args = "-c \"sudo -S -p '' dpkg -i '" + tcpdpmPath + "'\"";

        Debug.Log(CreateProcess(args, Global.Instance.UserPW).Item2 + "-----------2222--------------");

        Global.Instance.Notifications("注意:", "即将安装TcpDump,请重启MetaView", "Attention:", "Please Install TcpDump,And Restart MetaView to Use");
    }

    /// <summary>
    /// Create Process
    /// </summary>
    /// <param name="args"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    private Tuple<string, string> CreateProcess(string args = null, string input = null)    
    {
        // Runs bash with the given arguments and writes input as one line. It closes standard
        // input so the child sees the end of input, reads all output and then all error output,
        // waits for exit and returns both as a pair.
        using var process = new Process()
        {
            StartInfo = { FileName = "/bin/bash",
                          Arguments = args,
                          UseShellExecute = false ,
                          RedirectStandardInput = true,
                          RedirectStandardOutput = true,
                          RedirectStandardError = true,
                          CreateNoWindow = true}
        };
        process.Start();
        process.StandardInput.WriteLine(input);

        process.StandardInput.Close();

        string stdout = process.StandardOutput.ReadToEnd();
        string stderr = process.StandardError.ReadToEnd();

        process.WaitForExit();

        return Tuple.Create(stdout, stderr);
    }

}
