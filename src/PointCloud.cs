/*
 * Turns point frames that arrive as raw bytes into mesh data for pooled point-mesh instances, and
 * colours each point by the current render and colour modes. A frame enters through one of the
 * LoadMeshFromWSWithTopic overloads. These unpack the bytes into the shared points buffer, take a
 * mesh instance from MeshesManager for the topic, attach the per-point extra array and then run
 * UpdateMesh. UpdateMesh writes positions and either UVs or colours for each point, optionally
 * filters, updates monitoring counters and slow-motion capture, and finally hands the points to
 * the mesh or to the visual-enhancement drawers, chosen by topic. Fields such as numPoints, ppc,
 * CurrentFramePMI and colorModeValue carry one frame's state between these calls, so a frame must
 * be loaded before either UpdateMesh path reads them. The UI handlers flip channel, ROI, facet and
 * axis flags that the colouring cases read on the next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using StringIntMap = System.Collections.Generic.Dictionary<string, int>;
using StringByteArrayMap = System.Collections.Generic.Dictionary<string, byte[]>;
using StringIntArrayMap = System.Collections.Generic.Dictionary<string, int[]>;
using Converter = Draverix.ConverterByteFloat;

/// <summary>
/// The first instance to wake registers itself as Instance, and other managers reach this component
/// through it.
/// </summary>
public class PointCloud : MonoBehaviour {
    /// <summary>
    /// Defaults to 655350 points, but Start replaces it with the configured value. Because it is
    /// static, every instance sees the replacement.
    /// </summary>
    public static int MAX_POINTS = 65535 * 10;

    Vector3 minValue;
    // pointCloud - array of floats are transformed to a vector of points
    [HideInInspector]
    public float[] points;
    /// <summary>
    /// Set by LoadPointsFromMemory to the byte length divided by 16, so each point takes four
    /// 4-byte floats. UpdateMesh copies it into ppc.
    /// </summary>
    private int numPoints;  // Number of points in the cloud
    private int numPointGroups;
    private int idx;
    float lastTime;
    /// <summary>
    /// scanline and count persist between frames and are used only by colour mode 9. Because they
    /// are never reset per frame, a frame whose first point has the same scanline as the previous
    /// frame's last point continues that count.
    /// </summary>
    int scanline = 0;
    int count = 0;

    [HideInInspector]
    public bool dataFromLocalFile;
    /// <summary>
    /// Counts loaded frames up to 15. From then on every frame hides all bounding boxes and texts,
    /// since nothing shown here lowers it again.
    /// </summary>
    public int BBOXHideCounter;

    private float distanceMult;
    /// <summary>
    /// Point count of the frame last passed to UpdateMesh. The slow-motion UpdateMesh overload and
    /// the DetailsPanel count reuse it.
    /// </summary>
    private int ppc;
    private bool useDistance;
    private int p;

    private float size;
    private int intensity;
    private int intIntensity;
    private float s;
    private float dis;
    private int PointCountAfterFilter;
    public static PointCloud Instance { get; private set; }
    /// <summary>
    /// Later instances leave Instance pointing at the first one and stay alive without being
    /// reachable through it.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Clears Instance only when the registered object is the one being destroyed, so destroying a
    /// second copy keeps the first reachable.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }



    /// <summary>
    /// Reinterprets the frame bytes as floats by assigning them to ConverterByteFloat and reading
    /// its float view back. LoadPointsFromMemory copies from the result.
    /// </summary>
    static private float[] Convert(byte[] input)
    {
        Converter converter = new Converter();
        converter.mybytes = input;
        return converter.myfloats;
    }
 
    // Start is called before the first frame update
    void Start() {
        // The points buffer holds four floats per point, so its size follows MAX_POINTS. The
        // twelve channel flags start enabled, matching the icon names Channel0Icon to
        // Channel11Icon that ChannelDebug handles.
        MAX_POINTS = SysConfig.Instance.MAXPOINTS;
        points = new float[MAX_POINTS * 4];
        Channel_X = new bool[12];
        for (int i = 0; i < Channel_X.Length; i++)
        {
            Channel_X[i] = true;
        }
    }
    /// <summary>
    /// One flag per channel, indexed by the channel number found in slot 0 of each point's extra
    /// data in render mode 3. Values outside 0 to 11 would index past it.
    /// </summary>
    [HideInInspector]
    public bool[] Channel_X = new bool[12];
    [HideInInspector]
    public bool ROI0 = true;
    [HideInInspector]
    public bool ROI1 = true;
    [HideInInspector]
    public bool ROI2 = true;
    [HideInInspector]

    public bool ROI3 = true;
    [HideInInspector]

    public bool Facet0 = true;
    [HideInInspector]

    public bool Facet1 = true;
    [HideInInspector]

    public bool Facet2 = true;
    [HideInInspector]

    public bool Facet3 = true;
    [HideInInspector]

    public bool Facet4 = true;
    /// <summary>
    /// ROIDebug and FacetDebug compare an icon's current colour with these to decide whether the
    /// toggle is on. The icon colour itself therefore holds the on/off state.
    /// </summary>
    public Color Color_CustomRed = new Color(1, 0.2f, 0, 1);
    public Color Color_CustomBlue = new Color(0, 0.2f, 1, 1);
    public Color Color_Shift = new Color(0.387f, 0.773f, 1f, 1f);
    /// <summary>
    /// Indexed in parallel with Channel_X by ChannelDebug and render mode 3. It needs an entry for
    /// every channel number that appears in the data.
    /// </summary>
    public List<Color> ChannelColor_X = new List<Color>();

    bool test = true;
    float distanceStartSize = 1.02f;
    public float RepeatDistance = 300;
    float colorDistanceDivider = 255;
    /// <summary>
    /// Intensities wrap modulo this value in PMIUpdate and are then scaled by its inverse into the
    /// UV y channel. With 256, a raw value of 300 becomes 44 and maps to 44/256, about 0.172.
    /// </summary>
    public int IntensityUpperLimit = 256;
    Vector2 DefaultUV2 = new Vector2(1, 0);
    private float PI = Mathf.PI;
    // Update is called once per frame
    void Update() {

    }
    [HideInInspector]
    public PointsMeshInstance CurrentFramePMI;

    /// <summary>
    /// Distance values are not read here. Only whether the array is non-null reaches UpdateMesh,
    /// through the overload that builds a fresh PointAttributes sized to numPoints.
    /// LoadPointsFromMemory must run before the instance is filled, because UpdateMesh reads
    /// numPoints and the points buffer it sets.
    /// </summary>
    public void LoadMeshFromWSWithTopic(byte[] frame, int length,int[] extra,int extra_len, int topic, int type, int FrameIndex,int[] reflectance, float[] distance)
    {
        // Once the counter reaches 15, every later frame takes the else branch.
        if (BBOXHideCounter < 15)
        {
            BBOXHideCounter++;
        }
        else
        {
            BoundingBoxesManager.Instance.HideAllData();
            TextsManager.Instance.HideAllData();
        }
        LoadPointsFromMemory(frame, length);
        // All later writes in this frame go to the instance returned for this topic and type. A
        // null extra array is stored with length 0 so colouring cases can test it for null.
        CurrentFramePMI = MeshesManager.Instance.GetFreeFrameInstanceOrigin(topic,type);
      
        if (extra == null)
        {
            CurrentFramePMI.extra = null;
            CurrentFramePMI.extra_len = 0;
        }
        else
        {
            CurrentFramePMI.extra = extra;
            CurrentFramePMI.extra_len = extra_len;
        }

        UpdateMesh(topic, FrameIndex,reflectance,distance);
        
        // The instance is marked active only after UpdateMesh has written its data.
        CurrentFramePMI.active = true;
       
        // ppc was set inside UpdateMesh, so the panel shows this frame's count.
        DetailsPanel.Instance.UpdatePointCount(ppc);
    }
    /// <summary>
    /// Same steps as the other overload, but the caller supplies the point attributes directly.
    /// UpdateMesh reads intensity, facet and timestamp from them.
    /// </summary>
    public void LoadMeshFromWSWithTopic(byte[] frame, int length, int[] extra, int extra_len, int topic, int type, int FrameIndex, int[] reflectance,bool HasDistance, Draverix.PointAttributes pat = null)
    {
        if (BBOXHideCounter < 15)
        {
            BBOXHideCounter++;
        }
        else
        {
            BoundingBoxesManager.Instance.HideAllData();
            TextsManager.Instance.HideAllData();
        }
        LoadPointsFromMemory(frame, length);
        CurrentFramePMI = MeshesManager.Instance.GetFreeFrameInstanceOrigin(topic, type);

        if (extra == null)
        {
            CurrentFramePMI.extra = null;
            CurrentFramePMI.extra_len = 0;
        }
        else
        {
            CurrentFramePMI.extra = extra;
            CurrentFramePMI.extra_len = extra_len;
        }

        UpdateMesh(topic, FrameIndex, reflectance, HasDistance,pat);

        CurrentFramePMI.active = true;

        DetailsPanel.Instance.UpdatePointCount(ppc);
    }
    /// <summary>
    /// Precomputes the factors that colour mode 4 uses to turn screen positions into video UVs.
    /// Nothing else here updates them, so this must run before that mode and again after the screen
    /// or camera size changes. For a 1920x1080 screen and a 1280x720 camera, FixedScreenWidth is
    /// 1080 and FixedScreenHeight is 607.5. v1v2v3_1 is then 1.0 and v1v2v3_2 about -1.080, so the
    /// screen centre (960, 540) maps to UV (0.5, 0.5).
    /// </summary>
    public void RecalculateCamModeValue()
    {
        ScreenWidth = UnityEngine.Screen.width;
        ScreenHeight = UnityEngine.Screen.height;
        HalfScreenWidth = ScreenWidth / 2.0f;
        HalfScreenHeight = ScreenHeight / 2.0f;
        cameraAspect = (float)CamViewConfig.Instance.CamWidth /
                CamViewConfig.Instance.CamHeight;
        screenAspect = ScreenWidth / ScreenHeight;
        FixedScreenWidth = ScreenWidth / screenAspect;
        FixedScreenHeight = FixedScreenWidth / cameraAspect;
        // The rates compare the actual screen against a 1920 by 1080 reference, so both are 1 at
        // that resolution.
        WidthRate = 1920.0f / ScreenWidth;
        HeightRate = 1080.0f / ScreenHeight;
        v2v3_1 = HeightRate / FixedScreenWidth;
        v2v3_2 = WidthRate / FixedScreenHeight;
        v1v2v3_1 = 0.5f + HalfScreenHeight * HeightRate / FixedScreenWidth;
        v1v2v3_2 = 0.5f - HalfScreenWidth * WidthRate / FixedScreenHeight;
    }
    private float ScreenWidth;
    private float ScreenHeight;
    private float HalfScreenWidth;
    private float HalfScreenHeight;
    private float cameraAspect;
    private float screenAspect;
    private float FixedScreenWidth;
    private float FixedScreenHeight;
    private float WidthRate;
    private float HeightRate;
    private float v2v3_1;
    private float v2v3_2;
    private float v1v2v3_1;
    private float v1v2v3_2;
    public float TestValue = 0f;
    /// <summary>
    /// Copies point i from the interleaved buffer into the instance and negates y on the way. The
    /// intensity comes from colorModeValue, which UpdateMesh must have set to an array of at least
    /// ppc entries.
    /// </summary>
    public void PMIUpdate(int i)
    {
        CurrentFramePMI.points[i].x = points[i * 4];
        CurrentFramePMI.points[i].y = -points[i * 4 + 1];
        CurrentFramePMI.points[i].z = points[i * 4 + 2];
        CurrentFramePMI.Finalintensities[i] = colorModeValue[i] % IntensityUpperLimit;
        // With distance scale on, a frame's extra array must hold 4 * ppc values; a frame without
        // one reads as ROI 0.
        if (Global.Instance.ActiveDistanceScale)
        {
            CurrentFramePMI.uv3s[i].x = CurrentFramePMI.extra != null ? CurrentFramePMI.extra[4 * i + 3] : 0;
        }
    }
    /// <summary>
    /// Positions only, for modes that set colours or UVs themselves and need no intensity.
    /// </summary>
    public void PMIUpdateWithoutIntensity(int i)
    {
        CurrentFramePMI.points[i].x = points[i * 4];
        CurrentFramePMI.points[i].y = -points[i * 4 + 1];
        CurrentFramePMI.points[i].z = points[i * 4 + 2];
        if (Global.Instance.ActiveDistanceScale)
        {
            CurrentFramePMI.uv3s[i].x = CurrentFramePMI.extra != null ? CurrentFramePMI.extra[4 * i + 3] : 0;
        }
    }
    /// <summary>
    /// Maps a per-point value onto the shared gradient as (extra - StartPoint) / DistanceRange. For
    /// example, start 0, range 64 and value 16 give 0.25. A zero range is replaced by 1 so the
    /// division stays defined.
    /// </summary>
    public void PMIUpdateWithoutIntensity(int i, int extra, float StartPoint, float DistanceRange)
    {
        CurrentFramePMI.points[i].x = points[i * 4];
        CurrentFramePMI.points[i].y = -points[i * 4 + 1];
        CurrentFramePMI.points[i].z = points[i * 4 + 2];
        if (Global.Instance.ActiveDistanceScale)
        {
            CurrentFramePMI.uv3s[i].x = CurrentFramePMI.extra != null ? CurrentFramePMI.extra[4 * i + 3] : 0;
        }
        if (DistanceRange == 0)
            DistanceRange = 1;
        CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((extra - StartPoint) / DistanceRange);
    }
    GameObject centerPointObj;
    GameObject endPointObj;
    public PointsMeshInstance tempPointsMeshInstance;
    public GameObject ChannelGroupA;
    public GameObject ChannelGroupB;
    public GameObject ChannelGroupC;

    public Image AxisXIcon;
    public Image AxisYIcon;
    public Image AxisZIcon;

    private int AxisDebugMode = 0;
    /// <summary>
    /// Restores uv2 from a copy of DefaultUV2s, so later per-point edits such as slow-motion fading
    /// don't alter the defaults. It then pushes the array to the GPU while keeping the mesh
    /// readable.
    /// </summary>
    public void ResetUV2(PointsMeshInstance PMI)
    {
        PMI.uv2s = (Vector2[])PMI.DefaultUV2s.Clone();
        PMI._mesh.uv2 = PMI.uv2s;
        PMI._mesh.UploadMeshData(false);
    }

    /// <summary>
    /// Fills the current instance for one frame. The render mode chooses the data source and, in
    /// render modes 0 to 2, the colour mode chooses between intensity UVs, type colours and camera
    /// UVs. The topic decides where the points go afterwards. pa must be non-null, because its
    /// intensity, facet and timestamp entries are read.
    /// </summary>
    public void UpdateMesh(int topic, int FrameIndex, int[] reflectance, bool HaveDistance = false, Draverix.PointAttributes pa = null)
    {
        // Topics 2 to 100 are static, 200 and 201 are ground, 202 is a track line and 203 is a
        // point group. Any other topic takes the dynamic path.
        bool IsStatic = topic >= 2 && topic <= 100;
        bool IsGround = topic == 200 || topic == 201;
        bool IsTrackLine = topic == 202;
        bool IsPointGroup = topic == 203;
        ppc = numPoints;
        float inverseIntensityLimit = 1.0f / IntensityUpperLimit;
        useDistance = Global.Instance.RenderMode == 2;
        p = 0;
        CurrentFramePMI.FrameIndex = FrameIndex;
        CurrentFramePMI.intensities = pa.intAttributeDic["intensity"];
        CurrentFramePMI.reflectances = reflectance;
        int hUval;
        // Render mode 1 colours by intensity, the others by reflectance (render mode 2 reads it in
        // colour mode 3). colorModeValue refers to the caller's array rather than a copy.
        if(Global.Instance.RenderMode != 1)
        {
            
            colorModeValue = reflectance;
        }
        else if(Global.Instance.RenderMode == 1)
        {
            colorModeValue = pa.intAttributeDic["intensity"];
        }
        
        // The universal-value range from DebugMode is the default. Render modes 4, 5, 9 and 10
        // overwrite range and start with their own limits in their non-universal paths.
        float range = DebugMode.Instance.MaxUniversalValue - DebugMode.Instance.MinUniversalValue;
        float start = DebugMode.Instance.MinUniversalValue;
        switch (Global.Instance.RenderMode)
        {
            case 0:
            case 1:
            case 2:
                switch (Global.Instance.ColorMode)
                {
                    case 0:
                    case 1:
                    case 2:
                        // useDistance is true only in render mode 2, so there the loop copies
                        // positions and leaves the UVs as they were.
                        if (useDistance)
                        {
                            for (int i = 0; i < ppc; ++i)
                            {
                                PMIUpdateWithoutIntensity(i);
                            }

                        }
                        else
                        {
                            for (int i = 0; i < ppc; ++i)
                            {
                                PMIUpdate(i);
                                // Static topics also scale by BackGroundColorIntensity. For
                                // example, intensity 128 with a factor of 0.5 and a limit of 256
                                // gives UV y 0.25.
                                if (IsStatic)
                                {
                                    CurrentFramePMI.uvs[i].y = CurrentFramePMI.Finalintensities[i] * Global.Instance.BackGroundColorIntensity * inverseIntensityLimit;
                                }
                                else
                                {
                                    CurrentFramePMI.uvs[i].y = CurrentFramePMI.Finalintensities[i] * inverseIntensityLimit;
                                }
                            }
                        }

                        break;
                    // Wrapped intensities below 16 pick an entry from TypeColorImages, and
                    // anything from 16 up is drawn black.
                    case 3:
                        for (int i = 0; i < ppc; ++i)
                        {
                            PMIUpdate(i);
                            if (CurrentFramePMI.Finalintensities[i] < 16)
                                CurrentFramePMI.colors[i] = ColorManager.Instance.TypeColorImages[(int)CurrentFramePMI.Finalintensities[i]].color;
                            else
                                CurrentFramePMI.colors[i] = Color.black;
                        }
                        break;
                    // Projects each point through FusionCamera. Screen y goes into UV x and screen
                    // x into UV y, using the factors from RecalculateCamModeValue. CamViewConfig
                    // is notified once, after the loop.
                    case 4:
                        for (int i = 0; i < ppc; ++i)
                        {
                            CurrentFramePMI.points[i].x = points[i * 4];
                            CurrentFramePMI.points[i].y = -points[i * 4 + 1];
                            CurrentFramePMI.points[i].z = points[i * 4 + 2];
                            var c = GlobalRef.Instance.FusionCamera.WorldToScreenPoint(CurrentFramePMI.points[i]);
                            CurrentFramePMI.uvs[i].x = v1v2v3_1 - c.y * v2v3_1;
                            CurrentFramePMI.uvs[i].y = v1v2v3_2 + c.x * v2v3_2;
                        }
                        CamViewConfig.Instance.OnPlayerImageReady_Task();
                        break;

                }
                break;
            // Uses slot 0 of each point's four extra values. With universal values it becomes a
            // gradient position; otherwise it is a channel number that selects a colour, or black
            // when that channel is switched off.
            case 3:
                if (DebugMode.Instance.UseUniversalValue && CurrentFramePMI.extra != null)
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        hUval = CurrentFramePMI.extra[i * 4];
                        PMIUpdateWithoutIntensity(i, hUval, start, range);
                    }
                }
                else
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        PMIUpdateWithoutIntensity(i);

                        if (CurrentFramePMI.extra != null)
                        {
                            hUval = CurrentFramePMI.extra[i * 4];
                            CurrentFramePMI.colors[i] = Channel_X[hUval] ? ChannelColor_X[hUval] : Color.black;
                        }
                        else
                        {
                            CurrentFramePMI.colors[i] = Color.black;
                        }
                    }
                }
                break;
            // Slot 1 holds the scanline value, coloured against the universal range or against the
            // scanline range.
            case 4:
                if (DebugMode.Instance.UseUniversalValue && CurrentFramePMI.extra != null)
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        hUval = CurrentFramePMI.extra[i * 4 + 1];
                        PMIUpdateWithoutIntensity(i, hUval, start, range);

                    }
                }
                else
                {
                    range = DebugMode.Instance.MaxScanlineValue - DebugMode.Instance.MinScanlineValue;
                    start = DebugMode.Instance.MinScanlineValue;
                    for (int i = 0; i < ppc; ++i)
                    {
                        PMIUpdateWithoutIntensity(i);

                        if (CurrentFramePMI.extra != null)
                        {
                            CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((CurrentFramePMI.extra[i * 4 + 1] - start) / range);
                        }
                        else
                        {
                            CurrentFramePMI.colors[i] = Color.black;
                        }
                    }
                }

                break;
            // Slot 2 holds the index value, coloured against the universal range or against the
            // index range.
            case 5:
                if (DebugMode.Instance.UseUniversalValue && CurrentFramePMI.extra != null)
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        hUval = CurrentFramePMI.extra[i * 4 + 2];
                        PMIUpdateWithoutIntensity(i, hUval, start, range);
                    }
                }
                else
                {
                    range = DebugMode.Instance.MaxIndexValue - DebugMode.Instance.MinIndexValue;
                    start = DebugMode.Instance.MinIndexValue;
                    for (int i = 0; i < ppc; ++i)
                    {
                        PMIUpdateWithoutIntensity(i);
                        if (CurrentFramePMI.extra != null)
                        {
                            CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((CurrentFramePMI.extra[i * 4 + 2] - start) / range);
                        }
                        else
                        {
                            CurrentFramePMI.colors[i] = Color.black;
                        }
                    }
                }
                break;
            // Slot 3 holds the ROI number. Values 0 to 3 get a colour gated by the matching ROI
            // flag, and any other value leaves that point's colour as the instance already held
            // it.
            case 6:
                if (DebugMode.Instance.UseUniversalValue && CurrentFramePMI.extra != null)
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        hUval = CurrentFramePMI.extra[i * 4 + 3];
                        PMIUpdateWithoutIntensity(i, hUval, start, range);
                    }
                }
                else
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        PMIUpdateWithoutIntensity(i);
                        if (CurrentFramePMI.extra != null)
                        {
                            if (CurrentFramePMI.extra[i * 4 + 3] == 0)
                            {
                                CurrentFramePMI.colors[i] = ROI0 ? Color.green : Color.black;
                            }
                            else if (CurrentFramePMI.extra[i * 4 + 3] == 1)
                            {
                                CurrentFramePMI.colors[i] = ROI1 ? Color.blue : Color.black;
                            }
                            else if (CurrentFramePMI.extra[i * 4 + 3] == 2)
                            {
                                CurrentFramePMI.colors[i] = ROI2 ? Color.yellow : Color.black;
                            }
                            else if (CurrentFramePMI.extra[i * 4 + 3] == 3)
                            {
                                CurrentFramePMI.colors[i] = ROI3 ? Color.red : Color.black;
                            }
                        }
                        else
                        {
                            CurrentFramePMI.colors[i] = Color.black;
                        }
                    }
                }
                break;
            // Reads the per-point facet byte from pa. Facets 0 to 4 get a colour gated by their
            // Facet flag, and other values keep the instance's previous colour.
            case 7:
                if (DebugMode.Instance.UseUniversalValue)
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        hUval = pa.byteAttributeDic["facet"][i];
                        PMIUpdateWithoutIntensity(i, hUval, start, range);
                    }
                }
                else
                {
                    for (int i = 0; i < ppc; ++i)
                    {
                        PMIUpdateWithoutIntensity(i);

                        if (pa.byteAttributeDic["facet"] != null)
                        {
                            if (pa.byteAttributeDic["facet"][i] == 0)
                            {
                                CurrentFramePMI.colors[i] = Facet0 ? Color.green : Color.black;
                            }
                            else if (pa.byteAttributeDic["facet"][i] == 1)
                            {
                                CurrentFramePMI.colors[i] = Facet1 ? Color.blue : Color.black;
                            }
                            else if (pa.byteAttributeDic["facet"][i] == 2)
                            {
                                CurrentFramePMI.colors[i] = Facet2 ? Color.yellow : Color.black;
                            }
                            else if (pa.byteAttributeDic["facet"][i] == 3)
                            {
                                CurrentFramePMI.colors[i] = Facet3 ? Color.red : Color.black;
                            }
                            else if (pa.byteAttributeDic["facet"][i] == 4)
                            {
                                CurrentFramePMI.colors[i] = Facet4 ? Color.cyan : Color.black;
                            }
                        }
                        else
                        {
                            CurrentFramePMI.colors[i] = Color.black;
                        }
                    }
                }
                break;
            // Colours points by their order within the frame. Point 0 maps to 0, and the last
            // point maps just below 1.
            case 8:
                for (int i = 0; i < ppc; ++i)
                {
                    PMIUpdateWithoutIntensity(i);
                    CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate(i / (float)ppc);
                }
                break;
            // Colours each point by how many points before it share its scanline. Starting from a
            // stored scanline of 0, values 5, 5, 5, 6 give counts 0, 1, 2, 0.
            case 9:
                range = DebugMode.Instance.MaxScanlineSequenceValue - DebugMode.Instance.MinScanlineSequenceValue;
                start = DebugMode.Instance.MinScanlineSequenceValue;
                for (int i = 0; i < ppc; ++i)
                {
                    PMIUpdateWithoutIntensity(i);
                    if (CurrentFramePMI.extra != null)
                    {
                        if (scanline != CurrentFramePMI.extra[i * 4 + 1])
                        {
                            count = 0;
                        }
                        else
                        {
                            count++;
                        }
                        scanline = CurrentFramePMI.extra[i * 4 + 1];
                        CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((count - start) / range);
                    }
                    else
                    {
                        CurrentFramePMI.colors[i] = Color.black;
                    }
                }
                break;
            // AxisDebugMode 0 colours by -y, which undoes the negation and recovers the incoming
            // y. Modes 1 and 2 use the mesh x and z.
            case 10:
                range = DebugMode.Instance.MaxAxisDistanceValue - DebugMode.Instance.MinAxisDistanceValue;
                start = DebugMode.Instance.MinAxisDistanceValue;
                for (int i = 0; i < ppc; ++i)
                {
                    PMIUpdateWithoutIntensity(i);
                    switch (AxisDebugMode)
                    {
                        case 0:
                            CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((-CurrentFramePMI.points[i].y - start) / range);
                            break;
                        case 1:

                            CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((CurrentFramePMI.points[i].x - start) / range);
                            break;
                        case 2:

                            CurrentFramePMI.colors[i] = Global.Instance.UniversalColorSpace.Evaluate((CurrentFramePMI.points[i].z - start) / range);
                            break;
                    }
                }
                break;
        }
        // The filter works on the filled instance and returns a count, which is kept in
        // PointCountAfterFilter. ppc keeps the unfiltered count.
        if (PointCloudFilter.Instance.EnableFilter)
        {
            PointCountAfterFilter = PointCloudFilter.Instance.Startfilter(CurrentFramePMI, ppc);
        }
        else {
            PointCountAfterFilter = ppc;
        }
        // The counters grow only while the data monitor or performance page is open.
        if (DataMonitor.Instance.IsDataMonitorPage || PointCloudPerformance.Instance.IsPerformancePage)
        {
            if (IsStatic)
            {
                DataMonitor.Instance.Static_FrameProcessedCount += ppc;
            }
            else
            {
                DataMonitor.Instance.Dynamic_FrameProcessedCount += ppc;
            }
            DataMonitor.Instance.Overall_PointsCount += ppc;
        }
        // Capture is one-shot: the request flag is cleared right after the frame is stored.
        if (SuperSlowMotion.Instance.NeedCapture)
        {
            SuperSlowMotion.Instance.StoreCurrentFrame(ppc, FrameIndex);
            SuperSlowMotion.Instance.NeedCapture = false;
        }
       
            // Live data is routed by topic. Data from a local file always goes to the regular mesh
            // and shows both dynamic and static instances.
            if (!dataFromLocalFile)
            {
                if (IsStatic)
                {
                    CurrentFramePMI.SetPoints(ppc);
                    CurrentFramePMI.isStaticPointMeshInstance = true;
                }
                else if (IsGround)
                {
                    // Road mode 0 draws topic 201 as a point group. Modes 1 and 2 copy the topic
                    // 200 points into a list and draw them as ground.
                    if (VisualEnhancement.Instance.EnableRoadEnhancement == true)
                    {
                        switch (VisualEnhancement.Instance.RoadRenderMode)
                        {
                            case 0:
                                if (topic == 201)
                                {
                                    VisualEnhancement.Instance.DrawPointGroud(CurrentFramePMI.points, CurrentFramePMI.uvs, CurrentFramePMI.colors, ppc);
                                }
                                break;
                            case 1:
                                if (topic == 200)
                                {
                                    List<Vector3> cloud = new List<Vector3>();
                                    for (int i = 0; i < ppc; i++)
                                    {
                                        cloud.Add(new Vector3(CurrentFramePMI.points[i].x, CurrentFramePMI.points[i].y, CurrentFramePMI.points[i].z));
                                    }
                                    VisualEnhancement.Instance.DrawGroud(cloud);
                                }
                                break;
                            case 2:
                                if (topic == 200)
                                {
                                    List<Vector3> cloud = new List<Vector3>();
                                    for (int i = 0; i < ppc; i++)
                                    {
                                        cloud.Add(new Vector3(CurrentFramePMI.points[i].x, CurrentFramePMI.points[i].y, CurrentFramePMI.points[i].z));
                                    }
                                    VisualEnhancement.Instance.DrawGroud(cloud);
                                }
                                break;
                        }
                    }

                }
                else if (IsTrackLine)
                {
                    VisualEnhancement.Instance.DrawRoadLine(CurrentFramePMI.points, CurrentFramePMI.colors, ppc);
                }
                else if (IsPointGroup)
                {
                    VisualEnhancement.Instance.DrawPointGroud(CurrentFramePMI.points, CurrentFramePMI.uvs,CurrentFramePMI.colors, ppc);
                }
                else
                {
                    // With enhancement off, the points go into the mesh and the car objects are
                    // hidden. With it on, the instance is only kept in tempPointsMeshInstance
                    // while the dynamic meshes are hidden and the car objects shown.
                    if (VisualEnhancement.Instance.EnableVisualEnhancement == false)
                    {
                        CurrentFramePMI.SetPoints(ppc);
                        CurrentFramePMI.isStaticPointMeshInstance = false;
                        InitializeCarsMesh.Instance.carGrandParent.gameObject.SetActive(false);

                        MeshesManager.Instance.ShowOrHideDynamicMeshInstance(true);

                    }
                    else {
                        tempPointsMeshInstance = CurrentFramePMI;
                        InitializeCarsMesh.Instance.carGrandParent.gameObject.SetActive(true);
                        MeshesManager.Instance.ShowOrHideDynamicMeshInstance(false);
                    }
                   


                }               
            }
            else
            {
                CurrentFramePMI.SetPoints(ppc);
                CurrentFramePMI.isStaticPointMeshInstance = false;
                InitializeCarsMesh.Instance.carGrandParent.gameObject.SetActive(false);

                MeshesManager.Instance.ShowOrHideDynamicMeshInstance(true);
               MeshesManager.Instance.ShowOrHideStaticMeshInstance(true);
               
            }


     
        // The frame index is widened to ulong for the panel.
        DetailsPanel.Instance.UpdateTimestamp(pa.timestamp);
        DetailsPanel.Instance.UpdateFrameIndex(((ulong)FrameIndex));
    }
    /// <summary>
    /// Indexed by point in PMIUpdate, so it must hold at least ppc entries for any mode that calls
    /// it.
    /// </summary>
    private int[] colorModeValue;
    public void UpdateMesh(int topic, int FrameIndex, int[] reflectance)
    {
    }
    /// <summary>
    /// A non-null distance array becomes HaveDistance true, and the attributes are a fresh
    /// PointAttributes sized to the loaded point count.
    /// </summary>
    public void UpdateMesh(int topic, int FrameIndex, int[] reflectance, float[] distance)
    {
        UpdateMesh(topic, FrameIndex, reflectance, distance != null, new Draverix.PointAttributes(numPoints));
    }
    /// <summary>
    /// Rewrites uv2 x for the last loaded frame relative to a playback index, using l = 200 + 18 *
    /// SlowMotionUpdateLength. With a length of 10 (l = 380) and index 1000 in phantom mode, points
    /// below 620 get 0.75. Points from 620 to 1000 ramp from 0.75 down to -0.25, and later points
    /// get 1. Outside phantom mode, points before the index get 0 and the rest 0.75.
    /// </summary>
    public void UpdateMesh(int CurrentSlowMotionIndex) {
        p = 0;
        useDistance = Global.Instance.RenderMode == 2;
        int l = 200 + 18 * SuperSlowMotion.Instance.SlowMotionUpdateLength;
        for (int i = 0; i < ppc; ++i)
        {
            if (SuperSlowMotion.Instance.PhantomMode)
            {
                if (i < CurrentSlowMotionIndex - l)
                {
                    CurrentFramePMI.uv2s[i].x = 0.75f;
                }
                else if (i >= CurrentSlowMotionIndex - l && (i <= CurrentSlowMotionIndex))
                {
                    CurrentFramePMI.uv2s[i].x = 0.75f - (i - (CurrentSlowMotionIndex - l)) / (float)l;
                }
                else
                {
                    CurrentFramePMI.uv2s[i].x = 1f;
                }
            }
            else
            {
                if (i < CurrentSlowMotionIndex)
                {

                    CurrentFramePMI.uv2s[i].x = 0f;
                }
                else
                {
                    CurrentFramePMI.uv2s[i].x = 0.75f;
                }


            }

            CurrentFramePMI.uv2s[i].y = 0;
        }
         // The flag is set before SetPoints so the instance picks up the rewritten uv2 values.
         CurrentFramePMI.UpdateUV2 = true;   
        CurrentFramePMI.SetPoints(ppc);
    }

    /// <summary>
    /// Integer division drops a trailing partial point, so 100 bytes give 6 points and copy 96
    /// bytes. The buffer must hold numPoints * 4 floats, which caps a frame at MAX_POINTS points.
    /// </summary>
    private void LoadPointsFromMemory(byte[] frame, int length)
    {
        numPoints = length / 16;

        System.Buffer.BlockCopy(Convert(frame), 0, points, 0, numPoints * 16);
    }
    /// <summary>
    /// Turns a unit direction into spherical UVs. x is the azimuth from atan2, shifted by a quarter
    /// turn, divided by a full turn and moved by a fixed offset. y is acos(z) / PI, so z = 1 gives
    /// 0 and z = -1 gives 1.
    /// </summary>
    private Vector2 toUV(in Vector3 n)
    {
        Vector2 result;
        result.x = Mathf.Atan2(-n.x, n.y);
        result.x = ((float)((result.x + PI / 2.0) / (PI * 2.0) + PI * 0.0796388888888889));
        result.y = Mathf.Acos(n.z) / PI;
        return result;
    }
    private Vector3 toPolar(in Vector2 uv)
    {
        float x1 = (float)(2.0 * PI * uv.x + -PI / 2.0);
        float x2 = PI * uv.y;
        Vector3 result;
        result.x = Mathf.Acos(x1) * Mathf.Asin(x2);
        result.y = Mathf.Asin(x1) * Mathf.Asin(x2);
        result.z = Mathf.Acos(x2);
        return result;
    }
    /// <summary>
    /// The icon name picks the channel, and a name not listed falls back to channel 0. If the icon
    /// already shows the channel's colour the channel turns off and the icon greys; otherwise the
    /// channel turns on and its colour returns.
    /// </summary>
    public void ChannelDebug(Image ID)
    {

        int hID=0;
        switch (ID.name)
        {
            case "Channel0Icon":
                hID = 0;
                break;
            case "Channel1Icon":
                hID = 1;
                break;
            case "Channel2Icon":
                hID = 2;
                break;
            case "Channel3Icon":
                hID = 3;
                break;
            case "Channel4Icon":
                hID = 4;
                break;
            case "Channel5Icon":
                hID = 5;
                break;
            case "Channel6Icon":
                hID = 6;
                break;
            case "Channel7Icon":
                hID = 7;
                break;
            case "Channel8Icon":
                hID = 8;
                break;
            case "Channel9Icon":
                hID = 9;
                break;
            case "Channel10Icon":
                hID = 10;
                break;
            case "Channel11Icon":
                hID = 11;
                break;
        }
        Channel_X[hID] = ID.color == ChannelColor_X[hID] ? false : true;
        ID.color = Channel_X[hID] ? ChannelColor_X[hID] : Color.grey;
    }

    /// <summary>
    /// Rotates the visible group A to B to C and back to A. With A active the index is 0, so only B
    /// is shown; with none active the index is 2, so A is shown.
    /// </summary>
    public void ChangeChannelGroup()
    {
        int index = ChannelGroupA.activeSelf ? 0 : ChannelGroupB.activeSelf ? 1 : 2;
        ChannelGroupA.SetActive(index == 2); ChannelGroupB.SetActive(index == 0); ChannelGroupC.SetActive(index == 1);
    }

    /// <summary>
    /// Toggles by comparing the icon's current colour with that ROI's on-colour. A matching colour
    /// switches the ROI off and greys the icon; any other colour switches it on.
    /// </summary>
    public void ROIDebug(Image ID)
    {
        switch (ID.name)
        {
            case "ROI0Icon":
                if (ID.color == Color.green)
                {
                    ID.color = Color.grey;
                    ROI0 = false;
                }
                else
                {
                    ID.color = Color.green;
                    ROI0 = true;
                }
                break;
            case "ROI1Icon":
                if (ID.color == Color_CustomBlue)
                {
                    ID.color = Color.grey;
                    ROI1 = false;
                }
                else
                {
                    ID.color = Color_CustomBlue;
                    ROI1 = true;
                }
                break;
            case "ROI2Icon":
                if (ID.color == Color.yellow)
                {
                    ID.color = Color.grey;
                    ROI2 = false;
                }
                else
                {
                    ID.color = Color.yellow;
                    ROI2 = true;
                }
                break;
            case "ROI3Icon":
                if (ID.color == Color_CustomRed)
                {
                    ID.color = Color.grey;
                    ROI3 = false;
                }
                else
                {
                    ID.color = Color_CustomRed;
                    ROI3 = true;
                }
                break;
        }
    }

    /// <summary>
    /// Same toggle pattern as ROIDebug for the five facet flags read by render mode 7.
    /// </summary>
    public void FacetDebug(Image ID)
    {
        switch (ID.name)
        {
            case "Facet0Icon":
                if (ID.color == Color.green)
                {
                    ID.color = Color.grey;
                    Facet0 = false;
                }
                else
                {
                    ID.color = Color.green;
                    Facet0 = true;
                }
                break;
            case "Facet1Icon":
                if (ID.color == Color_CustomBlue)
                {
                    ID.color = Color.grey;
                    Facet1 = false;
                }
                else
                {
                    ID.color = Color_CustomBlue;
                    Facet1 = true;
                }
                break;
            case "Facet2Icon":
                if (ID.color == Color.yellow)
                {
                    ID.color = Color.grey;
                    Facet2 = false;
                }
                else
                {
                    ID.color = Color.yellow;
                    Facet2 = true;
                }
                break;
            case "Facet3Icon":
                if (ID.color == Color_CustomRed)
                {
                    ID.color = Color.grey;
                    Facet3 = false;
                }
                else
                {
                    ID.color = Color_CustomRed;
                    Facet3 = true;
                }
                break;
            case "Facet4Icon":
                if (ID.color == Color.cyan)
                {
                    ID.color = Color.grey;
                    Facet4 = false;
                }
                else
                {
                    ID.color = Color.cyan;
                    Facet4 = true;
                }
                break;
        }
    }

    /// <summary>
    /// Highlights the chosen icon with Color_Shift, greys the other two and stores the axis choice
    /// that render mode 10 reads.
    /// </summary>
    public void AxisDebug(Image ID)
    {
        switch (ID.name)
        {
            case "AxisXIcon":
                AxisXIcon.color = Color_Shift;
                AxisYIcon.color = Color.grey;
                AxisZIcon.color = Color.grey;
                AxisDebugMode = 0;
                break;
            case "AxisYIcon":
                AxisXIcon.color = Color.grey;
                AxisYIcon.color = Color_Shift;
                AxisZIcon.color = Color.grey;
                AxisDebugMode = 1;
                break;
            case "AxisZIcon":
                AxisXIcon.color = Color.grey;
                AxisYIcon.color = Color.grey;
                AxisZIcon.color = Color_Shift;
                AxisDebugMode = 2;
                break;
        }
    }
    /// <summary>
    /// Maps a world point to a UV in a map image. It moves the point into camera space with a
    /// yaw-only rotation, turns its horizontal and vertical angles into fractions of the field of
    /// view, then shifts the result by the map centre.
    /// </summary>
    private Vector2 GetVideoUV(Vector3 point, float camFOV, Vector3 camPos, Vector3 camEuler, float camWidth, float camHeight, float mapWidth, float mapHeight, Vector2 mapCenter)
    {
        // 将点的坐标从世界坐标系转换到相机坐标系
        Vector3 camSpacePoint = point - camPos;
        float angleY = camEuler.y * Mathf.Deg2Rad;
        camSpacePoint = new Vector3(camSpacePoint.x * Mathf.Cos(angleY) + camSpacePoint.z * Mathf.Sin(angleY), camSpacePoint.y, camSpacePoint.z * Mathf.Cos(angleY) - camSpacePoint.x * Mathf.Sin(angleY));

        // 计算视口比例
        float camAspectRatio = camWidth / camHeight;

        // 将摄影机的FOV从度转换成弧度
        float verticalFOV = camFOV * Mathf.Deg2Rad;
        // Derives the horizontal field of view from the vertical one through the tangent. A
        // vertical 60 degrees at 16:9 gives about 91.5 degrees.
        float horizontalFOV = 2.0f * Mathf.Atan(Mathf.Tan(verticalFOV / 2.0f) * camAspectRatio);

        // 计算点在摄影机视角内的方向
        float horizontalAngle = Mathf.Atan(camSpacePoint.x / camSpacePoint.z);
        float verticalAngle = Mathf.Atan(camSpacePoint.y / camSpacePoint.z);

        // 将方向转换成UV坐标
        float u = Mathf.Clamp01((horizontalAngle + horizontalFOV / 2.0f) / horizontalFOV);
        // Both fractions are clamped, so points outside the field of view land on the nearest
        // edge.
        float v = Mathf.Clamp01((verticalAngle + verticalFOV / 2.0f) / verticalFOV);

        // 根据地图的宽高、长宽比和中心点计算UV坐标
        float offestX = mapWidth * (0.5f - mapCenter.x);
        float offestY = mapHeight * (0.5f - mapCenter.y);
        var x = u * mapWidth + offestX;
        var y = (1 - v) * mapHeight + offestY;
        float u_normalized = x / mapWidth;
        float v_normalized = y / mapHeight;

        return new Vector2(u_normalized, v_normalized);

    }

}
