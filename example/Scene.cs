using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the scene the way the Unity scene holds it: one GameObject per component of the program,
/// an object named after every serialized reference field that is empty, the cameras, the gizmo parts
/// and the fence objects. Used by the start program and by the tests.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The program's components, in the order their objects wake (settings first).
    /// </summary>
    public static readonly string[] Components =
    {
        "SysConfig", "MultiLanguage", "Global", "GlobalRef", "ws_script", "DataMonitor", "DebugMode", "ColorManager",
        "PointCloudFilter", "PointCloudPerformance", "SuperSlowMotion", "VisualEnhancement", "InitializeCarsMesh",
        "FitPlane", "BoundingBoxesManager", "TextsManager", "DetailsPanel", "PanelState", "DilateQuantification",
        "RecordPcap", "LidarController", "LocalDataController", "LocalDataConverterUIController",
        "lordalio.LocalDataPlayer", "PointCloud", "MeshesManager", "UDPClient", "CamViewConfig", "MouseRViz",
        "DirectionMarker", "ElectronicFenceGenerator", "MetaviewTutorials",
    };

    static readonly Assembly Program = typeof(PointCloud).Assembly;
    static readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Points the data paths at the data folder (METAVIEW_DATA, else the repository's StreamingAssets)
    /// and builds a fresh scene.
    /// </summary>
    public static void Build(string dataFolder = null)
    {
        PlayerLoopStandIn.Reset();
        // A fresh dialog, without the handlers of the last scene's objects.
        Crosstales.FB.FileBrowser.Instance = new Crosstales.FB.FileBrowser();
        Objects.Clear();
        dataFolder ??= Environment.GetEnvironmentVariable("METAVIEW_DATA") ?? FindStreamingAssets();
        Application.dataPath = Path.GetDirectoryName(dataFolder);
        Application.streamingAssetsPath = dataFolder;

        var mainCamera = Make("Main Camera", null);
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        var roots = new List<GameObject> { mainCamera };
        var behaviours = new List<MonoBehaviour>();
        foreach (string name in Components)
        {
            Type type = Program.GetType(name, true);
            var go = Make(type.Name, null);
            behaviours.Add((MonoBehaviour)go.AddComponent(type));
            roots.Add(go);
        }
        BuildGizmo(Get("DirectionMarker"));
        BuildFence();
        foreach (var behaviour in behaviours)
        {
            Fill(behaviour);
        }
        CameraView(Get("CamViewConfig").GetComponent<CamViewConfig>());
        Drawing();
        Events(Of<CamViewConfig>());
        foreach (var go in roots)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Inspector values of the drawing parts: the 12 channel colours, the 16 point-type swatches, the
    /// debug icons (named as PointCloud's toggles expect) in their starting colours, channel group A
    /// shown, the slider ranges (point size 0..20, decay in tenths of a second) and the camera image's
    /// material.
    /// </summary>
    static void Drawing()
    {
        var cloud = Of<PointCloud>();
        Color[] marks = { Color.green, cloud.Color_CustomBlue, Color.yellow, cloud.Color_CustomRed, Color.cyan };
        for (int i = 0; i < 12; i++)
        {
            cloud.ChannelColor_X.Add(Hue(i / 12f));
            Make("Channel" + i + "Icon", cloud.transform).AddComponent<UnityEngine.UI.Image>().color = cloud.ChannelColor_X[i];
            if (i < 5) Make("Facet" + i + "Icon", cloud.transform).AddComponent<UnityEngine.UI.Image>().color = marks[i];
            if (i < 4) Make("ROI" + i + "Icon", cloud.transform).AddComponent<UnityEngine.UI.Image>().color = marks[i];
        }
        var types = Of<ColorManager>();
        for (int i = 0; i < 16; i++)
        {
            types.TypeColorImages.Add(Make("TypeColor" + i, types.transform).AddComponent<UnityEngine.UI.Image>());
            types.TypeColorImages[i].color = Hue(i / 16f);
        }
        cloud.AxisXIcon.color = cloud.Color_Shift;
        cloud.AxisYIcon.color = cloud.AxisZIcon.color = Color.grey;
        cloud.ChannelGroupB.SetActive(false);
        cloud.ChannelGroupC.SetActive(false);
        var refs = Of<GlobalRef>();
        refs.PixelSizeSlider.mainSlider.maxValue = 20;
        refs.DynamicPointsDecaySlider.mainSlider.maxValue = 20;
        refs.StaticPointsDecaySlider.mainSlider.maxValue = 200;
        Of<CamViewConfig>().CameraImage.sharedMaterial = new Material(Shader.Find("Standard"));
    }

    /// <summary>
    /// The events wired in the Inspector: the IP and port fields hand their text to UDPClient, the camera
    /// fields and sliders call CamViewConfig's handlers and the NROI and distance scale sliders (1 is no
    /// scaling) MeshesManager's. The colour-mode-4 projection uses the camera the settings move.
    /// </summary>
    static void Events(CamViewConfig view)
    {
        var refs = Of<GlobalRef>();
        var udp = Of<UDPClient>();
        refs.FusionCamera = view.LiDARCamera;
        refs.LiDARIPInputField.onEndEdit.AddListener(v => udp.Lidar_IP = v);
        refs.LiDARPortInputField.onEndEdit.AddListener(v => udp.Lidar_Port = v);
        foreach (var field in new[] { view.WebCamLinkInputField, view.RelativeXPInputField, view.RelativeYPInputField, view.RelativeZPInputField,
            view.RelativeXRInputField, view.RelativeYRInputField, view.RelativeZRInputField, view.PixelWidthInputField, view.PixelHeightInputField })
        {
            field.onEndEdit.AddListener(_ => view.UI_UpdateInputField(field));
        }
        foreach (var slider in new[] { view.CamFOVSlider, view.LiDARFrameRateSlider, view.FiltrationFlyBackSlider, view.DelaySyncSlider, view.CamFrameSkipSlider })
        {
            slider.mainSlider.onValueChanged.AddListener(_ => view.UI_UpdateSlider(slider));
        }
        var meshes = Of<MeshesManager>();
        foreach (var (name, handler) in new (string, Action<Michsky.UI.Shift.SliderManager>)[] { ("NROIScaleSlider", meshes.SetNROIScale), ("DistanceScaleSlider", meshes.SetDistanceScale) })
        {
            var slider = Make(name, meshes.transform).AddComponent<Michsky.UI.Shift.SliderManager>();
            (slider.mainSlider.maxValue, slider.mainSlider.value) = (2, 1);
            slider.mainSlider.onValueChanged.AddListener(_ => handler(slider));
        }
    }

    /// <summary>
    /// The fully saturated colour of hue h in [0, 1): red, yellow, green, cyan, blue, magenta.
    /// </summary>
    static Color Hue(float h)
    {
        return new Color(Mathf.Clamp01(Mathf.Abs(h * 6 - 3) - 1), Mathf.Clamp01(2 - Mathf.Abs(h * 6 - 2)), Mathf.Clamp01(2 - Mathf.Abs(h * 6 - 4)));
    }

    /// <summary>
    /// The scene object of that name (a component's object, or one made for a field).
    /// </summary>
    public static GameObject Get(string name)
    {
        return Objects.TryGetValue(name, out var go) ? go : GameObject.Find(name);
    }

    /// <summary>
    /// The component of a program type, e.g. Scene.Of&lt;PointCloud&gt;().
    /// </summary>
    public static T Of<T>() where T : Component
    {
        return Get(typeof(T).Name).GetComponent<T>();
    }

    static GameObject Make(string name, Transform parent)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        else
        {
            go.SetActive(false);
        }
        if (!Objects.ContainsKey(name))
        {
            Objects[name] = go;
        }
        return go;
    }

    /// <summary>
    /// Every empty serialized reference field gets an object named after the field: a component of the
    /// field's type (the program's own singleton where there is one), a GameObject, a material or a sprite.
    /// </summary>
    static void Fill(MonoBehaviour behaviour)
    {
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (var field in behaviour.GetType().GetFields(flags))
        {
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
            {
                continue;
            }
            if (field.GetValue(behaviour) is UnityEngine.Object existing && existing)
            {
                continue;
            }
            object value = Create(field.FieldType, field.Name, behaviour.transform);
            if (value != null)
            {
                field.SetValue(behaviour, value);
            }
        }
    }

    static object Create(Type type, string name, Transform parent)
    {
        if (type == typeof(GameObject))
        {
            var made = Get(name) ?? Make(name, parent);
            if (name == "UMPPrefeb")
            {
                made.AddComponent<UMP.UniversalMediaPlayer>();
            }
            return made;
        }
        if (type == typeof(Material))
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }
        if (type == typeof(Sprite))
        {
            return new Sprite { name = name };
        }
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
        {
            if (type.Assembly == Program && Objects.TryGetValue(type.Name, out var single))
            {
                return single.GetComponent(type);
            }
            var go = Get(name) ?? Make(name, parent);
            return go.GetComponent(type) ?? go.AddComponent(type);
        }
        return null;
    }

    /// <summary>
    /// The camera view's Inspector values: the preview quad's material (CameraImage's is set in Drawing),
    /// the player drawing on CameraImage, the no-signal image, the sliders' ranges (FOV degrees, LiDAR fps,
    /// fly-back mode, delay seconds, skipped frames).
    /// </summary>
    static void CameraView(CamViewConfig view)
    {
        view.NoSignal = new Texture2D(2, 2) { name = "NoSignal" };
        view.ImageAfter.material = new Material(Shader.Find("Standard"));
        view.UMP.RenderingObjects = new[] { view.CameraImage.gameObject };
        foreach (var (slider, min, max, whole) in new[] { (view.CamFOVSlider, 1, 179, false), (view.LiDARFrameRateSlider, 1, 30, true),
            (view.FiltrationFlyBackSlider, 0, 2, true), (view.DelaySyncSlider, -2, 2, false), (view.CamFrameSkipSlider, 0, 10, true) })
        {
            (slider.mainSlider.minValue, slider.mainSlider.maxValue, slider.mainSlider.wholeNumbers) = (min, max, whole);
        }
    }

    /// <summary>
    /// The orientation gizmo: the marker camera, three axis parts and three LiDAR models (each model's
    /// collider object is named LiDAR_Main, as the hover test expects), on the DirectionMarker layer.
    /// </summary>
    static void BuildGizmo(GameObject marker)
    {
        int layer = LayerMask.NameToLayer("DirectionMarker");
        var marks = marker.GetComponent<DirectionMarker>();
        // The marker camera rides on the main camera, so the gizmo follows the view.
        var cameraObject = Make("MarkerCamera", Get("Main Camera").transform);
        marks.MarkerCamera = cameraObject.AddComponent<Camera>();
        (marks.AxisUp, marks.AxisRight, marks.AxisFront, marks.AxisHover) = (Color.green, Color.red, Color.blue, Color.yellow);
        (marks.LiDAR_Main_Origin, marks.LiDAR_Main_Hover) = (Color.grey, Color.yellow);
        cameraObject.SetActive(true);
        marker.transform.SetParent(cameraObject.transform, false);
        marker.transform.localPosition = new Vector3(0, -0.18f, 0.36f);
        marker.transform.localScale = Vector3.one * 0.1f;
        marks.AxisUpMesh = Part("AxisUp", marker.transform, new Vector3(0, 1, 0), layer);
        marks.AxisRightMesh = Part("AxisRight", marker.transform, new Vector3(1, 0, 0), layer);
        marks.AxisFrontMesh = Part("AxisFront", marker.transform, new Vector3(0, 0, 1), layer);
        marks.LiDAR_Falcon = Part("LiDAR_Main", Make("LiDAR_Falcon", marker.transform).transform, Vector3.zero, layer);
        marks.LiDAR_Robin_W = Part("LiDAR_Main", Make("LiDAR_Robin_W", marker.transform).transform, Vector3.zero, layer);
        marks.LiDAR_Robin_E = Part("LiDAR_Main", Make("LiDAR_Robin_E", marker.transform).transform, Vector3.zero, layer);
        marks.LiDAR_Main = marks.LiDAR_Falcon;
        marks.LiDAR_Robin_W.transform.parent.gameObject.SetActive(false);
        marks.LiDAR_Robin_E.transform.parent.gameObject.SetActive(false);
    }

    static MeshRenderer Part(string name, Transform parent, Vector3 at, int layer)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        go.layer = layer;
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
        return renderer;
    }

    /// <summary>
    /// One electronic fence: a drawer with its wireframe and four corner points, each with a wall.
    /// </summary>
    static void BuildFence()
    {
        var fence = Make("ElectronicFence", null);
        var drawerObject = Make("FenceDrawer", fence.transform);
        var drawer = drawerObject.AddComponent<ElectronicFenceDrawer>();
        drawerObject.AddComponent<WireframeShader>().enabled = false;
        drawer.material = new Material(Shader.Find("Standard"));
        drawer.vertices = new List<Transform>();
        Vector3[] corners = { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) };
        for (int i = 0; i < corners.Length; i++)
        {
            var point = Make("FencePoint" + i, drawerObject.transform);
            point.transform.localPosition = corners[i];
            var wall = Make("Wall" + i, point.transform);
            Make("WallFace" + i, wall.transform);
            point.AddComponent<EFWallBehaviour>();
            drawer.vertices.Add(point.transform);
        }
        for (int i = 0; i < corners.Length; i++)
        {
            drawer.vertices[i].GetComponent<EFWallBehaviour>().NextPoint = drawer.vertices[(i + 1) % corners.Length];
        }
        fence.SetActive(true);
    }

    static string FindStreamingAssets()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string candidate = Path.Combine(dir.FullName, "StreamingAssets");
            if (Directory.Exists(candidate))
            {
                return candidate;
            }
        }
        return Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
    }
}
