/*
 * Configures a video-stream camera against a LiDAR view and feeds its frames, corrected for lens
 * distortion with OpenCV, to the point-cloud material. UI handlers for input fields, sliders and
 * drags edit the LiDARCamera transform, field of view, frame size, frame skipping, fly-back
 * filtering and stream delay. Most of them store the value as a string in SysConfig and then call
 * RewriteConfig, and InitializeUI reads the same strings back one second after Start. Frame
 * handlers copy the player's texture into a Texture2D and an OpenCV Mat, then undistort it either
 * inline or through a background loop that hands results back through matQueue and the
 * newCameraMatCreated flag. Calibration JSON picked in a file browser replaces the camera matrix
 * and distortion coefficients, and a startup check shows a tip when a native plugin file is
 * absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Crosstales.FB;
using LitJson;
using Michsky.UI.Shift;
using OpenCVForUnity.Calib3dModule;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.UnityUtils;
using OpenCVForUnity.VideoioModule;
using TMPro;
using UMP;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Rect = OpenCVForUnity.CoreModule.Rect;

public class CamViewConfig : MonoBehaviour
{
    /// <summary>
    /// Set by Awake to the first instance; later instances leave it unchanged.
    /// </summary>
    public static CamViewConfig Instance;
    public Camera LiDARCamera;
    public UniversalMediaPlayer UMP;

    [HideInInspector] public GameObject MeshObj;
    /// <summary>
    /// CamTexture holds the latest player frame read back to the CPU; CamTextureAfter receives the
    /// undistorted result.
    /// </summary>
    private Texture2D CamTexture;
    private Texture2D CamTextureAfter;
    public MeshRenderer CameraImage;
    public MeshRenderer ImageAfter;

    private VideoCapture videoCapture;

    /// <summary>
    /// CameraMat holds the latest input frame as 8-bit three-channel data; CameraMatDst holds the
    /// undistorted frame shown on ImageAfter and on the points material.
    /// </summary>
    [HideInInspector] public Mat CameraMat;
    [HideInInspector] public Mat CameraMatDst;

    /// <summary>
    /// Passed to Calib3d.undistort; Start fills default values and UpdateInternalMatrix replaces
    /// them from a calibration file.
    /// </summary>
    [HideInInspector] public Mat camMatrix;
    [HideInInspector] public Mat distCoeffs;
    [HideInInspector] public Mat CameraMatDst2;

    private float currentValue;
    private bool isDragging;
    private TMP_InputField currentIF;
    public TMP_InputField WebCamLinkInputField;

    public TMP_InputField RelativeXPInputField;
    public TMP_InputField RelativeYPInputField;
    public TMP_InputField RelativeZPInputField;
    public TMP_InputField RelativeXRInputField;
    public TMP_InputField RelativeYRInputField;
    public TMP_InputField RelativeZRInputField;
    public TMP_InputField PixelWidthInputField;
    public TMP_InputField PixelHeightInputField;

    public SliderManager CamFOVSlider;
    public SliderManager LiDARFrameRateSlider;
    public SliderManager FiltrationFlyBackSlider;
    public SliderManager DelaySyncSlider;
    public SliderManager CamFrameSkipSlider;
    public GameObject UMPPrefeb;

    /// <summary>
    /// LiDARFrameRate scales a negative delay into PointCloudDelay; FlyBackOdevity is written only
    /// when FiltrationFlyBack is switched on.
    /// </summary>
    [HideInInspector] public int LiDARFrameRate;
    [HideInInspector] public int FlyBackOdevity;
    [HideInInspector] public int CamFrameSkipValue;
    [HideInInspector] public bool FiltrationFlyBack;
    [HideInInspector] public bool UseCamDelay;
    [HideInInspector] public float PointCloudDelay;

    public Texture2D NoSignal;

    private Mat newCameraMat;
    private Rect roi;
    /// <summary>
    /// Undistorted frames produced by UndistortLoop on a worker thread and taken one at a time by
    /// OnPlayerImageReady_Task.
    /// </summary>
    private Queue<Mat> matQueue;
    /// <summary>
    /// Handshake flag: the main thread copies a frame into CameraMat and sets it; the worker
    /// undistorts that frame and clears it, so CameraMat is only rewritten once the worker has
    /// taken the previous frame.
    /// </summary>
    private bool newCameraMatCreated;
    private int undistortedFrameCount;
    /// <summary>
    /// Counts calls of UI_ShowImageAfter; the preview toggles only after five counted calls.
    /// </summary>
    private int ShowImageAfterCounter;
    /// <summary>
    /// Pose captured in Awake and restored on every toggle of the preview.
    /// </summary>
    private Vector3 ImageAfterPosition;
    private Quaternion ImageAfterRotation;

    /// <summary>
    /// Format of CamTextureAfter; CamTexture starts as BGRA32 in Start but is then replaced by the
    /// RGBA32 readback texture.
    /// </summary>
    public TextureFormat format = TextureFormat.RGBA32;
    private Texture CamTextureRecord;
    /// <summary>
    /// Calls skipped since the last processed frame, compared with CamFrameSkipValue.
    /// </summary>
    private int RunCount;

    private bool taskFinish;
    private Task undistortTask;

    public GameObject NoOpenCVTip;
    private string OpenCVWindowsURL = "https://downloads.example/opencv/windows";
    private string OpenCVLinuxURL = "https://downloads.example/opencv/linux";

    private float test1;
    private float test2;
    private float test3;

    void Awake()
    {
        // Only the first instance registers itself and records the preview pose.
        if (Instance == null)
        {
            Instance = this;
            ImageAfterPosition = ImageAfter.transform.position;
            ImageAfterRotation = ImageAfter.transform.rotation;
        }
    }

    public string WebCamLink = "";
    public int CamWidth = 1920;
    public int CamHeight = 1080;
    public float ScaleSize = 1;
    /// <summary>
    /// Keeps UndistortLoop running; OnApplicationQuit clears it so the loop ends at its next check.
    /// </summary>
    private bool matQueueTask = true;

    private void Start()
    {
        DetectOpenCV();

        // In standalone mode a default calibration is built, so undistortion works before any file
        // is loaded; otherwise the component switches itself off.
        if (SysConfig.Instance.IsStandalone)
        {
            // The file-browser event is shared; onOpenFilesComplete drops results meant for other
            // users.
            FileBrowser.Instance.OnOpenFilesComplete += onOpenFilesComplete;
            
            CaliData = new cali_fusion();
            // A 3x3 matrix filled row by row from the nine values below by a single put at (0, 0).
            camMatrix = new Mat(3, 3, CvType.CV_32FC1);
            double[] data_Matrix =
            {
                1116.23494048, 0, 968.08647666,
                0, 1116.34023289, 562.10712574,
                0, 0, 1
            };
            double[] data_distCoeffs =
            {
                -0.37774987, 0.17465864, 0.00003012, 0.00006659, -0.04373316
            };
            roi = new Rect(659, 452, 432, 322);
            camMatrix.put(0, 0, data_Matrix);
            // The five coefficients are wrapped as a MatOfDouble for Calib3d.undistort.
            distCoeffs = new MatOfDouble(data_distCoeffs);
            CamTexture = new Texture2D(CamWidth, CamHeight, TextureFormat.BGRA32, false);
        }
        else
        {
            gameObject.SetActive(false);
        }

        // Settings are restored by a coroutine after a one-second wait; matQueue is created in
        // this same frame, before that wait ends.
        StartCoroutine(InitializeUI());
        matQueue = new Queue<Mat>();
    }

    private void Update()
    {
        // While a field is dragged, horizontal mouse movement times 0.1 is added each frame, e.g.
        // a Mouse X of 2 turns 1.500 into 1.700, and the new text is applied at once through
        // UI_UpdateInputField.
        if (isDragging && currentIF != null)
        {
            float delta = Input.GetAxis("Mouse X")* 0.1f;
            currentValue += delta;
            currentIF.text = currentValue.ToString("F3");
            UI_UpdateInputField(currentIF);
        }
    }

    private void OnApplicationQuit()
    {
        matQueueTask = false;
    }

    /// <summary>
    /// Applies one edited field, chosen by the field's GameObject name, then saves the config.
    /// Empty text is replaced by 0 and the method returns without applying or saving; unparsable
    /// numbers show a notification, but RewriteConfig still runs.
    /// </summary>
    public void UI_UpdateInputField(TMP_InputField IF)
    {

        float out_Result = 0;
        Vector3 vec = LiDARCamera.transform.position;
        Vector3 rot_vec = LiDARCamera.transform.localEulerAngles;
        if (string.IsNullOrEmpty(IF.text))
        {
            IF.text = "0";
            return;
        }

        switch (IF.name)
        {
            // Setting the link restarts playback at once with the new path.
            case "WebCamLinkInputField":
                WebCamLink = IF.text;
                UMP.Path = WebCamLink;
                UMP.Play();
                SysConfig.Instance.WebCamLink = WebCamLink;
                Global.Instance.Notifications("视频流相机配置", "rtsp流地址已更新", "Video Camera Config", "Rtsp Link Update Finish", true);
                break;

            // The X field drives the camera's Y position, negated, e.g. 0.5 sets position.y to
            // -0.5. All three field texts are saved together as X/Y/Z, the form InitializeUI
            // splits.
            case "RelativeXPInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    LiDARCamera.transform.position = new Vector3(vec.x, -out_Result, vec.z);
                    SysConfig.Instance.WebCamPosition = RelativeXPInputField.text + "/" + RelativeYPInputField.text + "/" +
                                                        RelativeZPInputField.text;
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                
                break;

            // The Y field drives the negated X position, the same swap InitializeUI applies when
            // loading.
            case "RelativeYPInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    LiDARCamera.transform.position = new Vector3(-out_Result, vec.y, vec.z);
                    SysConfig.Instance.WebCamPosition = RelativeXPInputField.text + "/" + RelativeYPInputField.text + "/" +
                                                        RelativeZPInputField.text;
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;

            // Z maps to the negated Z position, with no swap.
            case "RelativeZPInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    LiDARCamera.transform.position = new Vector3(vec.x, vec.y, -out_Result);
                    SysConfig.Instance.WebCamPosition = RelativeXPInputField.text + "/" + RelativeYPInputField.text + "/" +
                                                        RelativeZPInputField.text;
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;

            // Rotation fields set local Euler angles directly, without negation or swapping, and
            // save all three texts as X/Y/Z.
            case "RelativeXRInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    LiDARCamera.transform.localEulerAngles = new Vector3(out_Result, rot_vec.y, rot_vec.z);
                    SysConfig.Instance.WebCamRotation = RelativeXRInputField.text + "/" + RelativeYRInputField.text + "/" +
                                                        RelativeZRInputField.text;
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;

            case "RelativeYRInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    LiDARCamera.transform.localEulerAngles = new Vector3(rot_vec.x, out_Result, rot_vec.z);
                    SysConfig.Instance.WebCamRotation = RelativeXRInputField.text + "/" + RelativeYRInputField.text + "/" +
                                                        RelativeZRInputField.text;
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;

            case "RelativeZRInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    LiDARCamera.transform.localEulerAngles = new Vector3(rot_vec.x, rot_vec.y, out_Result);
                    SysConfig.Instance.WebCamRotation = RelativeXRInputField.text + "/" + RelativeYRInputField.text + "/" +
                                                        RelativeZRInputField.text;
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;

            // The parsed value is truncated to int, so 1280.9 becomes 1280; PointCloud's
            // RecalculateCamModeValue then runs with the new size.
            case "PixelWidthInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    CamWidth = (int)out_Result;
                    SysConfig.Instance.WebCamWH = CamWidth + "/" + CamHeight;
                    PointCloud.Instance.RecalculateCamModeValue();
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;

            case "PixelHeightInputField":
                if (float.TryParse(IF.text, out out_Result))
                {
                    CamHeight = (int)out_Result;
                    SysConfig.Instance.WebCamWH = CamWidth + "/" + CamHeight;
                    PointCloud.Instance.RecalculateCamModeValue();
                }
                else
                {
                    Global.Instance.Notifications("视频流相机配置", "请输入合法数字", "Video Camera Config", "Please enter a valid number", true);
                }
                break;
        }

        SysConfig.Instance.RewriteConfig();
    }

    /// <summary>
    /// Applies a slider chosen by its GameObject name and saves the config; ScaleSizeSlider only
    /// changes ScaleSize and stores nothing in SysConfig, though RewriteConfig still runs.
    /// </summary>
    public void UI_UpdateSlider(SliderManager SM)
    {
        switch (SM.name)
        {
            case "CamFOVSlider":
                LiDARCamera.fieldOfView = SM.mainSlider.value;
                SysConfig.Instance.WebCamFOV = SM.mainSlider.value.ToString();
                break;

            case "ScaleSizeSlider":
                ScaleSize = SM.mainSlider.value;
                break;

            // A positive value delays the camera: the player is rebuilt with more caching and the
            // point cloud gets no delay. Zero or below rebuilds it with base caching and delays
            // the point cloud by the value times the frame rate, e.g. -0.5 at 10 gives
            // PointCloudDelay 5.
            case "DelaySyncSlider":
                if (SM.mainSlider.value > 0)
                {
                    StartCoroutine(AddCamDelay(SM.mainSlider.value));
                    PointCloudDelay = 0;
                    UseCamDelay = true;
                }
                else
                {
                    StartCoroutine(AddCamDelay(0));
                    PointCloudDelay = SM.mainSlider.value * LiDARFrameRate * -1;
                    UseCamDelay = false;
                }

                SysConfig.Instance.DelaySync = SM.mainSlider.value.ToString();
                break;

            case "LiDARFrameRateSlider":
                LiDARFrameRate = (int)SM.mainSlider.value;
                SysConfig.Instance.LiDARFrameRate = SM.mainSlider.value.ToString();
                break;

            // 0 turns filtering off; 1 and 2 turn it on with FlyBackOdevity 1 or 0. Any other
            // value leaves both fields as they were, yet the value is still saved.
            case "FiltrationFlyBackSlider":
                switch (SM.mainSlider.value)
                {
                    case 0:
                        FiltrationFlyBack = false;
                        break;
                    case 1:
                        FiltrationFlyBack = true;
                        FlyBackOdevity = 1;
                        break;
                    case 2:
                        FiltrationFlyBack = true;
                        FlyBackOdevity = 0;
                        break;
                }

                SysConfig.Instance.FiltrationFlyBack = SM.mainSlider.value.ToString();
                break;

            case "CamFrameSkipSlider":
                CamFrameSkipValue = (int)SM.mainSlider.value;
                SysConfig.Instance.CamFrameSkipValue = SM.mainSlider.value.ToString();
                break;
        }

        SysConfig.Instance.RewriteConfig();
    }

    /// <summary>
    /// The first five calls only count; from the sixth on, each call toggles the preview and puts
    /// it back at the pose stored in Awake.
    /// </summary>
    public void UI_ShowImageAfter()
    {
        if (ShowImageAfterCounter < 5)
        {
            ShowImageAfterCounter++;
            return;
        }

        ImageAfter.gameObject.SetActive(!ImageAfter.gameObject.activeSelf);
        ImageAfter.transform.position = ImageAfterPosition;
        ImageAfter.transform.rotation = ImageAfterRotation;
    }

    /// <summary>
    /// Background-loop variant of the frame handler. It handles one call in every CamFrameSkipValue
    /// + 1, e.g. a skip of 2 ignores two calls and handles the third. The new frame goes into
    /// CameraMat only while the flag is clear, and at most one finished frame is taken from
    /// matQueue per call, so what is shown comes from an earlier frame than the one just copied.
    /// </summary>
    public void OnPlayerImageReady_Task()
    {
        if (RunCount < CamFrameSkipValue)
        {
            RunCount++;
            return;
        }
        RunCount = 0;

        // A material without a main texture ends the call and leaves the previous output in place.
        if (CameraImage.material.GetTexture("_MainTex") == null)
        {
            return;
        }

        CamTextureRecord = CameraImage.material.GetTexture("_MainTex");
        CamTexture = TextureToTexture2D(CamTextureRecord);

        // Output textures and Mats are allocated once, sized from the first frame, and reused
        // afterwards.
        if (CamTextureAfter == null || CameraMat == null)
        {
            CamTextureAfter = new Texture2D(CamTexture.width, CamTexture.height, format, false);
            CameraMat = new Mat(CamTexture.height, CamTexture.width, CvType.CV_8UC3);
            CameraMatDst = new Mat(CamTexture.height, CamTexture.width, CvType.CV_8UC3);
        }

        // The undistort loop is started with the first frame handed to it.
        undistortTask ??= Task.Run(UndistortLoop);
        if (newCameraMatCreated == false)
        {
            // Copied only while the flag is clear, that is, after the worker has taken the
            // previous frame.
            Utils.texture2DToMat(CamTexture, CameraMat);
            if (matQueue.Count > 0)
            {
                CameraMatDst = matQueue.Dequeue();
                Utils.matToTexture2D(CameraMatDst, CamTextureAfter);

                MeshesManager.Instance.pointsMaterial[0].SetTexture("_RainbowTex", CamTextureAfter);
                ImageAfter.material.mainTexture = CamTextureAfter;
                // If more than five frames remain after taking one, the backlog is dropped, so the
                // following calls show newer frames.
                if (matQueue.Count > 5)
                {
                    matQueue.Clear();
                }
            }
            // Tells the worker that CameraMat holds a new frame; set even when no result was
            // dequeued.
            newCameraMatCreated = true;
        }
    }

    /// <summary>
    /// Inline variant: with the same frame skipping, it undistorts the current frame on the calling
    /// thread and shows it on both the points material and the preview. When the player has no
    /// texture, the points material gets the NoSignal image instead.
    /// </summary>
    public void OnPlayerImageReady()
    {
        if (RunCount < CamFrameSkipValue)
        {
            RunCount++;
            return;
        }
        RunCount = 0;

        if (CameraImage.material.GetTexture("_MainTex") == null)
        {
            MeshesManager.Instance.pointsMaterial[0].SetTexture("_RainbowTex", NoSignal);
            return;
        }
        CamTextureRecord = CameraImage.material.GetTexture("_MainTex");
        CamTexture = TextureToTexture2D(CamTextureRecord);

        if (CamTextureAfter == null || CameraMat == null)
        {
            CamTextureAfter = new Texture2D(CamTexture.width, CamTexture.height, format, false);
            CameraMat = new Mat(CamTexture.height, CamTexture.width, CvType.CV_8UC3);
            CameraMatDst = new Mat(CamTexture.height, CamTexture.width, CvType.CV_8UC3);
        }

        
        Utils.texture2DToMat(CamTexture, CameraMat);
        Calib3d.undistort(CameraMat, CameraMatDst, camMatrix, distCoeffs);
        Utils.matToTexture2D(CameraMatDst, CamTextureAfter);
        MeshesManager.Instance.pointsMaterial[0].SetTexture("_RainbowTex", CamTextureAfter);
        ImageAfter.material.mainTexture = CamTextureAfter;
        
    }

    /// <summary>
    /// Reused readback target, created at the size of the first texture converted; each call
    /// returns this same object, so CamTexture refers to it after every conversion.
    /// </summary>
    Texture2D texture2D;
    private Texture2D TextureToTexture2D(Texture texture)
    {
        if (texture2D == null)
        {
            texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        }
        // ReadPixels reads from the active render target, so the source is blitted into a
        // temporary one and made active for the read. Afterwards the previous target is restored
        // and the temporary released.
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 32);
        Graphics.Blit(texture, renderTexture);

        RenderTexture.active = renderTexture;
        texture2D.ReadPixels(new UnityEngine.Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture2D.Apply();

        RenderTexture.active = currentRT;
        RenderTexture.ReleaseTemporary(renderTexture);

        return texture2D;
    }

    /// <summary>
    /// Waits one second, then copies each non-empty saved setting into both the UI and the runtime
    /// fields; entries that fail to parse are skipped.
    /// </summary>
    private IEnumerator InitializeUI()
    {
        yield return new WaitForSeconds(1f);
        List<string> values = new List<string>();
        float FloatParse = 60;
        float x = 0.0f;
        float y = 0.0f;
        float z = 0.0f;


        if (!string.IsNullOrEmpty(SysConfig.Instance.WebCamLink))
        {
            WebCamLinkInputField.text = WebCamLink = SysConfig.Instance.WebCamLink;
            UMP.Path = WebCamLink;
            UMP.Play();
        }
        if (!string.IsNullOrEmpty(SysConfig.Instance.WebCamPosition))
        {
            values = SysConfig.Instance.WebCamPosition.Split('/').ToList();
            // An empty or malformed entry reads as 0; fewer than three parts throws on indexing,
            // which ends the coroutine and skips every setting after it.
            float.TryParse(values[0], out x);
            float.TryParse(values[1], out y);
            float.TryParse(values[2], out z);
            RelativeXPInputField.text = x.ToString();
            RelativeYPInputField.text = y.ToString();
            RelativeZPInputField.text = z.ToString();
            // Stored X/Y/Z become position (-Y, -X, -Z), the same swap the per-field handlers use,
            // e.g. "1/2/3" places the camera at (-2, -1, -3).
            LiDARCamera.transform.position = new Vector3(-y, -x, -z);

            values.Clear();
        }
        if (!string.IsNullOrEmpty(SysConfig.Instance.WebCamRotation))
        {
            values = SysConfig.Instance.WebCamRotation.Split('/').ToList();
            float.TryParse(values[0], out x);
            float.TryParse(values[1], out y);
            float.TryParse(values[2], out z);
            RelativeXRInputField.text = x.ToString();
            RelativeYRInputField.text = y.ToString();
            RelativeZRInputField.text = z.ToString();
            LiDARCamera.transform.localEulerAngles = new Vector3(x, y, z);

            values.Clear();
        }
        if (!string.IsNullOrEmpty(SysConfig.Instance.WebCamFOV))
        {
            if (float.TryParse(SysConfig.Instance.WebCamFOV, out FloatParse))
            {
                LiDARCamera.fieldOfView = CamFOVSlider.mainSlider.value = FloatParse;
            }
        }

        // A width or height is applied only when it parses; the field shows the stored text, while
        // the int value is truncated.
        if (!string.IsNullOrEmpty(SysConfig.Instance.WebCamWH))
        {
            values = SysConfig.Instance.WebCamWH.Split('/').ToList();
            if (float.TryParse(values[0], out FloatParse))
            {
                PixelWidthInputField.text = values[0];
                CamWidth = (int)FloatParse;
            }
            if (float.TryParse(values[1], out FloatParse))
            {
                PixelHeightInputField.text = values[1];
                CamHeight = (int)FloatParse;
            }

            values.Clear();
        }

        // The frame rate is restored before the delay below, because a negative delay is scaled by
        // LiDARFrameRate.
        if (!string.IsNullOrEmpty(SysConfig.Instance.LiDARFrameRate))
        {
            if (float.TryParse(SysConfig.Instance.LiDARFrameRate, out FloatParse))
            {
                LiDARFrameRateSlider.mainSlider.value = FloatParse;
                LiDARFrameRate = (int)FloatParse;
            }
        }

        if (!string.IsNullOrEmpty(SysConfig.Instance.FiltrationFlyBack))
        {
            if (float.TryParse(SysConfig.Instance.FiltrationFlyBack, out FloatParse))
            {
                FiltrationFlyBackSlider.mainSlider.value = FloatParse;
                switch (FloatParse)
                {
                    case 0:
                        FiltrationFlyBack = false;
                        break;
                    case 1:
                        FiltrationFlyBack = true;
                        FlyBackOdevity = 1;
                        break;
                    case 2:
                        FiltrationFlyBack = true;
                        FlyBackOdevity = 0;
                        break;
                }
            }
        }

        if (!string.IsNullOrEmpty(SysConfig.Instance.DelaySync))
        {
            if (float.TryParse(SysConfig.Instance.DelaySync, out FloatParse))
            {
                DelaySyncSlider.mainSlider.value = FloatParse;
                if (FloatParse > 0)
                {
                    StartCoroutine(AddCamDelay(FloatParse));
                    PointCloudDelay = 0;
                    UseCamDelay = true;
                }
                else
                {
                    StartCoroutine(AddCamDelay(0));
                    PointCloudDelay = FloatParse * LiDARFrameRate * -1;
                    UseCamDelay = false;
                }
            }
        }

        if (!string.IsNullOrEmpty(SysConfig.Instance.CamFrameSkipValue))
        {
            if (float.TryParse(SysConfig.Instance.CamFrameSkipValue, out FloatParse))
            {
                CamFrameSkipSlider.mainSlider.value = FloatParse;
                CamFrameSkipValue = (int)FloatParse;
            }
        }
        // Runs once after loading, whichever settings were present.
        PointCloud.Instance.RecalculateCamModeValue();
    }

    /// <summary>
    /// Replaces the media player to change its caching. The old player is released and destroyed,
    /// and a new one is made from UMPPrefeb under this object, pointed at WebCamLink and
    /// CameraImage, given caching 200 + time × 1000 (0.5 gives 700), then shown and played. The UMP
    /// field is swapped, so later calls reach the new player.
    /// </summary>
    private IEnumerator AddCamDelay(float time)
    {
        UMP.Release();
        Destroy(UMP.gameObject);

        yield return new WaitForSeconds(0.1f);

        GameObject UMP_New = Instantiate(UMPPrefeb, transform);
        UMP_New.name = "UMP_" + time;
        UMP = UMP_New.GetComponent<UniversalMediaPlayer>();

        UMP.Path = WebCamLink;
        UMP.RenderingObjects = new[] { CameraImage.gameObject };

        UMP.Change_desktopNetworkCaching((int)(200 + time * 1000));

        yield return new WaitForSeconds(0.1f);
        UMP.gameObject.SetActive(true);

        UMP.Play();
    }

    /// <summary>
    /// float.Parse throws on text that is not a number, in which case dragging does not start.
    /// </summary>
    public void OnBeginDrag(TMP_InputField IF)
    {
        currentValue = float.Parse(IF.text);
        currentIF = IF;
        isDragging = true;
    }

    public void OnEndDrag()
    {
        isDragging = false;
        currentIF = null;
    }

    /// <summary>
    /// Opens the picker without waiting for it and marks the internal calibration as the pending
    /// user; onOpenFilesComplete routes the chosen path by that mark.
    /// </summary>
    public void UI_SelectInternalFile()
    {
        var extensions = new[] { new ExtensionFilter("Calidata File", "json") };
        FileBrowser.Instance.OpenSingleFileAsync("Open file",
            "", "", extensions);
        LocalDataController.Instance.CurrentFileUser = LocalDataController.FileUser.CamInternalCalibration;
    }

    /// <summary>
    /// Loads calibration JSON from CaliDataPath and rebuilds camMatrix as 64-bit floats, sized from
    /// the jagged array (outer length as rows, the first row's length as columns), plus distCoeffs.
    /// A missing file only logs an error and keeps the current matrices; an empty cameraMatrix
    /// throws on matrix[0].
    /// </summary>
    private void UpdateInternalMatrix()
    {
        string filePath = CaliDataPath;

        if (File.Exists(filePath))
        {
            string fileContent = File.ReadAllText(filePath);

            CaliData = ProJsonToObject(fileContent);
            
            var matrix = CaliData.cameraMatrix;
            int rows = matrix.Length;
            int cols = matrix[0].Length;

            camMatrix = new Mat(rows, cols, CvType.CV_64FC1);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    camMatrix.put(i, j, new double[] { matrix[i][j] });
                }
            }

            distCoeffs = new MatOfDouble(CaliData.distCoeffs);
        }
        else
        {
            Debug.LogError("File not found: " + filePath);
        }
    }

    public void UI_SelectExternalFile()
    {
        var extensions = new[] { new ExtensionFilter("Calidata File", "json") };
        FileBrowser.Instance.OpenSingleFileAsync("Open file",
            "", "", extensions);
        LocalDataController.Instance.CurrentFileUser = LocalDataController.FileUser.CamExternalCalibration;
    }

    /// <summary>
    /// Only replaces CaliData; camMatrix and distCoeffs keep their current values.
    /// </summary>
    private void UpdateExternalMatrix()
    {
        string filePath = CaliDataPath;

        if (File.Exists(filePath))
        {
            string fileContent = File.ReadAllText(filePath);
            CaliData = ProJsonToObject(fileContent);
        }
        else
        {
            Debug.LogError("File not found: " + filePath);
        }
    }

    /// <summary>
    /// LitJson maps JSON members onto these fields by name.
    /// </summary>
    [Serializable][HideInInspector]
    public class cali_fusion
    {
        public double[][] cameraMatrix;
        public double[] distCoeffs;
    
        public double[] rvecs;
        public double[] tvecs;
        public double[][] imgPoints;
        public double[][] objPoints;
    }

    [HideInInspector] public cali_fusion CaliData;
    string CaliDataPath;
    public TextMeshProUGUI CaliDataName;

    /// <summary>
    /// Parse errors from JsonMapper propagate to the caller.
    /// </summary>
    private cali_fusion ProJsonToObject(string jsonStr)
    {
        return JsonMapper.ToObject<cali_fusion>(jsonStr);
    }

    void onOpenFilesComplete(bool selected, string singleFile, string[] files)
    {
        // The file browser event is shared; a cancel and other users' results are ignored here.
        if (!selected || LocalDataController.Instance.CurrentFileUser != LocalDataController.FileUser.CamInternalCalibration
            && LocalDataController.Instance.CurrentFileUser != LocalDataController.FileUser.CamExternalCalibration)
        {
            return;
        }

        // The path is kept for the Update*Matrix methods, which read it, and its file name is
        // shown in the label.
        CaliDataPath = singleFile;

        CaliDataName.text = Path.GetFileName(CaliDataPath);
        if (LocalDataController.Instance.CurrentFileUser == LocalDataController.FileUser.CamInternalCalibration)
        {
            UpdateInternalMatrix();
        }
        else
        {
            UpdateExternalMatrix();
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread from the first call of OnPlayerImageReady_Task until
    /// matQueueTask is cleared.
    /// </summary>
    void UndistortLoop()
    {
        while (matQueueTask)
        {
            // Works only in colour mode 4 and only when the player callback has supplied a fresh
            // frame; it waits a millisecond between checks.
            if (CameraMat != null && Global.Instance.ColorMode == 4 && newCameraMatCreated)
            {
                // A fresh Mat per result, so queued frames stay separate from CameraMat, which the
                // main thread overwrites.
                Mat undistorted = new Mat(CameraMat.rows(), CameraMat.cols(), CvType.CV_8UC3);
                Calib3d.undistort(CameraMat, undistorted, camMatrix, distCoeffs);

                matQueue.Enqueue(undistorted);
                newCameraMatCreated = false;
                undistortedFrameCount++;
            }
            System.Threading.Thread.Sleep(1);
        }
    }

    void UndistortCurrent()
    {
        Calib3d.undistort(CameraMat, CameraMatDst, camMatrix, distCoeffs);
    }

    void OnTaskFinished(Task task)
    {
        taskFinish = true;
        undistortTask = null;
    }

    /// <summary>
    /// Opens the stored Linux download address in the system browser.
    /// </summary>
    public void NoOpenCV_Download()
    {
        Application.OpenURL(OpenCVLinuxURL);
    }

    public void NoOpenCV_OpenFolder()
    {
        // Opens the application's plugins folder in the system file browser.
        FileBrowser.ShowFolder(Application.dataPath + "/Plugins/");
    }

    /// <summary>
    /// Requests quit, then launches the executable named after the product with an .x86_64 suffix
    /// from the current working directory.
    /// </summary>
    public void NoOpenCV_Restart()
    {
        string productName = Application.productName;
        string currentDirectory = Directory.GetCurrentDirectory();
        
        Application.Quit();
        System.Diagnostics.Process.Start(currentDirectory + "/" + productName + ".x86_64");
    }

    /// <summary>
    /// Shows NoOpenCVTip when a specific native library file is absent from the x86_64 plugins
    /// folder and hides it otherwise; the result is only logged.
    /// </summary>
    void DetectOpenCV()
    {
        string NativeDir = "";

        NativeDir = Application.dataPath + "/Plugins/x86_64/UniversalMediaPlayer.so";
        
        if (File.Exists(NativeDir))
        {
            NoOpenCVTip.SetActive(false);
            Debug.Log("OpenCV Exist " + NativeDir);
        }
        else
        {
            NoOpenCVTip.SetActive(true);
            Debug.Log("OpenCV Null " + NativeDir);
        }
    }
}
