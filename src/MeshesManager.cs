/*
 * Keeps pools of point-cloud mesh instances, one list per type index, and handles the point-size,
 * decay-window and shader settings that govern how they are drawn. Instances are handed out by the
 * two GetFreeFrameInstance methods, which reuse any instance older than the decay window for its
 * index and create new ones otherwise. Update then hides expired instances each frame unless super
 * slow motion is on. Screen-rectangle selection follows one path: each stored point is rotated by
 * localRotation * InnoRotation, dropped if it lies behind the camera, projected with
 * WorldToScreenPoint and tested against the rectangle. The results feed the on-screen text, the
 * CSV buffer that SaveCSV writes, point highlighting, or plane fitting, and the paging methods
 * share selectedDataList with startLine and endLine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using TMPro;
using System;
using Michsky.UI.Shift;
public class MeshesManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Awake; OnDestroy clears it only when that same
    /// instance is destroyed.
    /// </summary>
    public static MeshesManager Instance { get; private set; }

    /// <summary>
    /// Sets the length of pcSize and pcTextureIdx when they are initialised, and the number of
    /// materials Awake creates.
    /// </summary>
    public static int MAX_PC_TYPE = 2;
    /// <summary>
    /// Upper bound that SetPCSize clamps point sizes to.
    /// </summary>
    public static int MAX_PC_SIZE = 20;
    /// <summary>
    /// Used when no size is stored in PlayerPrefs and when SetPCSize receives -10.
    /// </summary>
    public static int DEFAULT_PC_SIZE = 3;
    public Material PureColorMaterial;
    /// <summary>
    /// Decay window in seconds for type indices outside 2..100, clamped to 0..2. It stays 0 until
    /// ChangeFrameDecay sets it.
    /// </summary>
    private float frame_decay_second_Dynamic;
    /// <summary>
    /// Decay window in seconds for type indices 2..100, clamped to 0..20.
    /// </summary>
    private float frame_decay_second_Static;
    /// <summary>
    /// Assigned as _LerpTex on each material Awake creates.
    /// </summary>
    public Texture2D LerpTex;
    /// <summary>
    /// Index i holds the material whose _PointSize follows pcSize[i].
    /// </summary>
    public List<Material> pointsMaterial = new List<Material>();
    /// <summary>
    /// The outer index is the type index; slots can be null until a type is first requested. Inner
    /// lists are pools that are only added to, reused or deactivated, never shrunk by this class.
    /// </summary>
    List<List<PointsMeshInstance>> PointsMeshInstances = new List<List<PointsMeshInstance>>();

    public float[] pcSize = new float[MAX_PC_TYPE];
    public int[] pcTextureIdx = new int[MAX_PC_TYPE];

    private Camera cam;

    /// <summary>
    /// Applied before localRotation. Every selection method uses the product localRotation *
    /// InnoRotation so that stored points line up with how they are displayed.
    /// </summary>
    Quaternion InnoRotation = Quaternion.Euler(0, 0, 90);
    [HideInInspector]
    public Quaternion localRotation = Quaternion.Euler(0, 0, 0);

    /// <summary>
    /// Scratch vectors shared by the selection methods instead of locals.
    /// </summary>
    private Vector3 v, camDir, camToPosDir, screenPos;

    /// <summary>
    /// Padded text rows built by FindPointsInRect_Cor. The paging methods show the inclusive slice
    /// startLine..endLine, MaxShowLine rows at a time.
    /// </summary>
    List<string> selectedDataList = new List<string>();
    private int startLine;
    private int endLine;
    private int MaxShowLine = 16;
    /// <summary>
    /// Filled by GetFirstPointsInRect with the position, reflectance and frame index of the chosen
    /// point.
    /// </summary>
    public SinglePointInformation SinglePointInformations = new SinglePointInformation();
    /// <summary>
    /// CSV rows without header. Both rectangle-selection methods clear it at their start and then
    /// fill it; SaveCSV writes it out and clears it.
    /// </summary>
    List<string> CSVRecorder = new List<string>();
    /// <summary>
    /// Scrollbar for the selection list, read by UI_DragSlider.
    /// </summary>
    public SliderManager PSSlider;

    public GameObject NextPage;
    public GameObject LastPage;

    /// <summary>
    /// World-space corners of the last RANSAC selection rectangle.
    /// </summary>
    private Vector3 t1, t2;

    private string CSVFilePath;

    public Transform PivotTransform
    {
        get
        {

            // Returns the transform of the first instance of type index 0, or null when no such
            // instance or GameObject exists.
            if (PointsMeshInstances.Count > 0 && PointsMeshInstances[0] != null && PointsMeshInstances[0].Count > 0 && PointsMeshInstances[0][0].gameObject != null)
            {
                return PointsMeshInstances[0][0].gameObject.transform;
            }
            return null;
        }
    }
    /// <summary>
    /// Awake creates the per-type materials before calling SetPCSize, because SetPCSize writes into
    /// pointsMaterial[i].
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // The pool is still empty and the dynamic window is still 0, so the cap check 0 <= 0
        // passes and one instance is created for index 0. This gives PivotTransform something to
        // return.
        GetFreeFrameInstanceOrigin(0, 0);
        for (int i = 0; i < MAX_PC_TYPE; i++)
        {
            Shader shader = Shader.Find("Custom/PointCloud_GL_R_D");
            if (shader == null)
            {
                Debug.Log("no shader1");
            }
            Material material = new Material(shader);
            material.SetTexture("_LerpTex", LerpTex);
            Global.Instance.PCMaterials.Add(material);
            if (material == null)
            {
                Debug.Log("no material");
            }
            // Adds a slot first and then assigns it, so that material i lands at index i.
            pointsMaterial.Add(null);
            pointsMaterial[i] = material;
            Debug.Log("load shader done");
            pcTextureIdx[i] = 0;
            // Restores the saved size for this type. SetPCSize also reads GlobalRef.Instance and
            // VisualEnhancement.Instance, so both must already be set when this Awake runs.
            SetPCSize(i, PlayerPrefs.GetFloat("PCSize_" + i, DEFAULT_PC_SIZE));
        }
    }

    /// <summary>
    /// Clears the singleton only if this object owns it, so destroying a second copy leaves the
    /// first one registered.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    void Start()
    {
        // Cached for FindPointsInRect and FindPointsInRect_Cor. The other selection methods take
        // their camera as a parameter.
        cam = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        // In super slow motion, instance visibility is left as it is instead of being aged out
        // each frame.
        if (!SuperSlowMotion.Instance.IsSuperSlowMotionMode)
            DisableNotActiveInstances();
    }
    /// <summary>
    /// Empties the geometry of every pooled mesh but keeps the instances and their pools, then
    /// clears the bounding-box and text managers.
    /// </summary>
    public void ClearAllMeshData()
    {
        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j]._mesh != null)
                    {
                        PointsMeshInstances[i][j]._mesh.Clear();
                    }
                }
            }
        }

        Debug.Log("Clear all mesh data done");
        BoundingBoxesManager.Instance.ClearAllData();
        TextsManager.Instance.ClearAllData();
    }


    /// <summary>
    /// Ignores type indices outside 0..MAX_PC_TYPE-1. For example, a value of 25 is clamped to 20
    /// and then pushed to the size slider, the material, the VisualEnhancement material and
    /// PlayerPrefs.
    /// </summary>
    public void SetPCSize(int idx, float value)
    {
        if (idx < 0 || idx >= MAX_PC_TYPE)
            return;
        // -10 acts as a request to reset to the default size of 3.
        if (value == -10)
        {
            value = DEFAULT_PC_SIZE;
        }
        value = Mathf.Clamp(value, 0, MAX_PC_SIZE);
        GlobalRef.Instance.PixelSizeSlider.mainSlider.value = value;
        pcSize[idx] = value;
        pointsMaterial[idx].SetFloat("_PointSize", pcSize[idx]);
        VisualEnhancement.Instance.PointMat.SetFloat("_PointSize", pcSize[idx]);
        PlayerPrefs.SetFloat("PCSize_" + idx, value);
    }

    /// <summary>
    /// Copies the slider value into _NROIScale on every point material.
    /// </summary>
    public void SetNROIScale(SliderManager SM)
    {
        for (int i = 0; i < MAX_PC_TYPE; i++)
        {
            pointsMaterial[i].SetFloat("_NROIScale", SM.mainSlider.value);
        }
    }
    /// <summary>
    /// A slider value of 1 turns distance scaling off. The shader gets value - 1, so 1 becomes 0
    /// and 1.5 becomes 0.5.
    /// </summary>
    public void SetDistanceScale(SliderManager SM)
    {
        Global.Instance.ActiveDistanceScale = SM.mainSlider.value == 1 ? false : true;
        for (int i = 0; i < MAX_PC_TYPE; i++)
        {
            pointsMaterial[i].SetFloat("_DistanceScale", SM.mainSlider.value - 1);
        }
    }

    /// <summary>
    /// Steps the size by diff and leaves clamping to SetPCSize. For example, 3 with diff -1 becomes
    /// 2, and 20 with diff +1 stays 20.
    /// </summary>
    public void ChangePCSize(int idx, int diff)
    {
        if (idx < 0 || idx >= MAX_PC_TYPE)
            return;
        float pcValue = pcSize[idx];
        pcValue += diff;
        SetPCSize(idx, pcValue);
    }

    /// <summary>
    /// For each type, the newest active instance is kept and other instances older than the window
    /// are marked inactive, but only during normal playback. Each GameObject is then synced to its
    /// active flag. For example, with a 0.5 s window at time 10.0, instances created at 9.3, 9.6
    /// and 9.8 give a threshold of 9.5, so only the one from 9.3 is switched off. If all had been
    /// older, the 9.8 one would still stay visible.
    /// </summary>
    public void DisableNotActiveInstances()
    {
        bool IsNormalPlaying = GlobalRef.Instance.WebSocket_Default.IsNormalPlaying();
        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            float decay_thresh = get_decay_thresh(i);
            if (PointsMeshInstances[i] != null)
            {
                int maxInstanceIdx = -1;
                // Starting at 0 means an instance whose creationTime is 0 is never picked as the
                // newest.
                float maxInstanceCreateTime = 0;

                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].gameObject != null && PointsMeshInstances[i][j].active && PointsMeshInstances[i][j].creationTime > maxInstanceCreateTime)
                    {
                        maxInstanceIdx = j;
                        maxInstanceCreateTime = PointsMeshInstances[i][j].creationTime;
                    }
                }

                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].gameObject != null)
                    {
                        if (PointsMeshInstances[i][j].creationTime < decay_thresh && j != maxInstanceIdx && IsNormalPlaying)
                        {
                            PointsMeshInstances[i][j].active = false;
                        }
                        // SetActive is only called when the flag and the GameObject disagree, so
                        // instances already in the right state are untouched.
                        if (PointsMeshInstances[i][j].active != PointsMeshInstances[i][j].gameObject.activeSelf)
                        {
                            PointsMeshInstances[i][j].gameObject.SetActive(PointsMeshInstances[i][j].active);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a topic to a type index, then returns the first pooled instance of that type that has
    /// expired, or creates a new one. Unlike GetFreeFrameInstanceOrigin, this method puts no cap on
    /// pool size.
    /// </summary>
    public PointsMeshInstance GetFreeFrameInstance(int topic, int type)
    {
        int PCTypeIdx = -1;
        if (topic == 200)
        {
            PCTypeIdx = 2; //front obj
        }
        else if (topic == 201)
        {
            PCTypeIdx = 3; //front lidar
        }
        else if (topic == 202)
        {
            PCTypeIdx = 4; //top obj
        }
        else if (topic == 203)
        {
            PCTypeIdx = 5; //top lidar
        }
        else if (topic >= 2 && topic <= 100)
        {
            //front single
            PCTypeIdx = 0; //cyan
        }
        else
        {
            PCTypeIdx = 1; //yellow
        }
        // Checks age of the mesh at index 0, if zero, it is empty and no other objects exist. If old, re-use instead of instatiation
        float decay_thresh = get_decay_thresh(PCTypeIdx);

        // Pads the outer list with nulls up to the requested index. For example, a count of 1 and
        // index 4 adds four null slots for indices 1 to 4.
        if (PCTypeIdx >= PointsMeshInstances.Count)
        {
            for (int i = PointsMeshInstances.Count; i < (PCTypeIdx + 1); i++)
            {
                PointsMeshInstances.Add(null);
            }
        }
        if (PointsMeshInstances[PCTypeIdx] == null)
        {
            PointsMeshInstances[PCTypeIdx] = new List<PointsMeshInstance>();
        }
        // First fit in list order. The instance is returned with its old data still in place.
        for (int i = 0; i < PointsMeshInstances[PCTypeIdx].Count; i++)
        {
            if (PointsMeshInstances[PCTypeIdx][i].creationTime < decay_thresh)
            {
                return PointsMeshInstances[PCTypeIdx][i];
            }
        }

        // Start is called here, before the new instance joins the pool.
        PointsMeshInstance mesh = new PointsMeshInstance(type);

        mesh.Start();
        PointsMeshInstances[PCTypeIdx].Add(mesh);
        return mesh;
    }
    /// <summary>
    /// Works like GetFreeFrameInstance, but the topic is used directly as the type index, and the
    /// pool is capped by window length.
    /// </summary>
    public PointsMeshInstance GetFreeFrameInstanceOrigin(int topic, int type)
    {
        int PCTypeIdx = topic;
        //Checks age of the mesh at index 0, if zero, it is empty and no other objects exist. If old, re-use instead of instatiation
        float decay_thresh = get_decay_thresh(PCTypeIdx);


        if (PCTypeIdx >= PointsMeshInstances.Count)
        {
            for (int i = PointsMeshInstances.Count; i < (PCTypeIdx + 1); i++)
            {
                PointsMeshInstances.Add(null);
            }
        }
        if (PointsMeshInstances[PCTypeIdx] == null)
        {
            PointsMeshInstances[PCTypeIdx] = new List<PointsMeshInstance>();
        }
        for (int i = 0; i < PointsMeshInstances[PCTypeIdx].Count; i++)
        {
            if (PointsMeshInstances[PCTypeIdx][i].creationTime < decay_thresh)
            {
                return PointsMeshInstances[PCTypeIdx][i];
            }
        }

        bool isStaticPC_STP_xt32 = (PCTypeIdx >= 2 && PCTypeIdx <= 100);
        // A new instance is created while the count is at most window × 10. With a 0.5 s dynamic
        // window, creation happens at counts 0 through 5, so the pool grows to at most 6.
        if (PointsMeshInstances[PCTypeIdx].Count <= (isStaticPC_STP_xt32 ? frame_decay_second_Static * 10 : frame_decay_second_Dynamic * 10))
        {
            PointsMeshInstance mesh = new PointsMeshInstance(type);
            mesh.Start();
            PointsMeshInstances[PCTypeIdx].Add(mesh);
            return mesh;
        }
        else
        {
            Debug.Log("DO NOT CREATE USELESS MESH!!!!!");
            // When the pool is full, instance 0 is handed out even if it has not expired.
            return PointsMeshInstances[PCTypeIdx][0];
        }
    }
    /// <summary>
    /// Toggles only the MeshRenderer, so GameObjects stay active. The selection methods check
    /// activeSelf rather than the renderer, so hidden points can still be selected.
    /// </summary>
    public void ShowOrHideDynamicMeshInstance(bool show)
    {
        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].gameObject != null && !PointsMeshInstances[i][j].isStaticPointMeshInstance)
                        PointsMeshInstances[i][j].gameObject.GetComponent<MeshRenderer>().enabled = show;
                }
            }
        }
    }
    /// <summary>
    /// Same as ShowOrHideDynamicMeshInstance, but for instances flagged as static.
    /// </summary>
    public void ShowOrHideStaticMeshInstance(bool show)
    {
        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].gameObject != null && PointsMeshInstances[i][j].isStaticPointMeshInstance)
                        PointsMeshInstances[i][j].gameObject.GetComponent<MeshRenderer>().enabled = show;
                }
            }
        }
    }
    /// <summary>
    /// Activates instances by position rather than age: slots 0 through window × 10 stay on and
    /// later slots go off. With 0.3 s, slots 0 to 3 are shown. The active flag is not changed, so
    /// the next DisableNotActiveInstances call syncs the GameObjects back to that flag.
    /// </summary>
    public void LXC_DisableNotActiveInstances()
    {
        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].gameObject != null)
                    {
                        if (j > (frame_decay_second_Dynamic * 10))
                        {
                            PointsMeshInstances[i][j].gameObject.SetActive(false);
                        }
                        else
                        {
                            PointsMeshInstances[i][j].gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the creation-time cutoff; instances created before it count as expired. For example,
    /// at Time.time 12 with a static window of 0.2, index 5 gets a cutoff of 11.8. A window of 0
    /// makes the cutoff equal the current time.
    /// </summary>
    public float get_decay_thresh(int idx)
    {
        if (idx >= 2 && idx <= 100)
        {
            //front single
            return Time.time - frame_decay_second_Static;
        }
        else
        {
            return Time.time - frame_decay_second_Dynamic;
        }
    }
    /// <summary>
    /// Direction 0 resets the window (dynamic to 0, static to 0.2 s). Any other direction steps it
    /// by 0.1 s per unit. The slider shows tenths, so a dynamic window of 1.95 plus one step
    /// becomes 2.05, is clamped to 2.0, and sets the slider to 20.
    /// </summary>
    public void ChangeFrameDecay(int direction, bool IsStatic)
    {
        if (!IsStatic)
        {
            if (direction == 0)
            {
                frame_decay_second_Dynamic = 0f;
            }
            else
            {
                frame_decay_second_Dynamic += (direction * 0.1f);
            }
            frame_decay_second_Dynamic = Mathf.Clamp(frame_decay_second_Dynamic, 0.0f, 2.0f);
            GlobalRef.Instance.DynamicPointsDecaySlider.mainSlider.value = frame_decay_second_Dynamic * 10;
        }
        else
        {
            if (direction == 0)
            {
                frame_decay_second_Static = 0.2f;
            }
            else
            {
                frame_decay_second_Static += (direction * 0.1f);
            }
            frame_decay_second_Static = Mathf.Clamp(frame_decay_second_Static, 0.0f, 20.0f);
            GlobalRef.Instance.StaticPointsDecaySlider.mainSlider.value = frame_decay_second_Static * 10;
        }

    }
    /// <summary>
    /// Takes the slider value in tenths of a second, so 15 gives 1.5 s. It does not write back to
    /// the slider.
    /// </summary>
    public void ChangeFrameDecay(float value, bool IsStatic)
    {
        if (!IsStatic)
        {
            frame_decay_second_Dynamic = value * 0.1f;
            frame_decay_second_Dynamic = Mathf.Clamp(frame_decay_second_Dynamic, 0.0f, 2.0f);
        }
        else
        {
            frame_decay_second_Static = value * 0.1f;
            frame_decay_second_Static = Mathf.Clamp(frame_decay_second_Static, 0.0f, 20.0f);
        }

    }

    //點雲矩形框選

    void CopyText(string textToCopy)
    {
        // Uses an IMGUI TextEditor to select the whole string and copy it to the system clipboard.
        TextEditor txt = new TextEditor();
        txt.text = textToCopy;
        txt.OnFocus();
        txt.SelectAll();
        txt.Copy();
    }

    /// <summary>
    /// Selects points inside the screen rectangle dragged with the mouse and records up to 5000 CSV
    /// rows. The first 1000 rows are sent as display text. When highlighting is on, selected points
    /// are brightened ×1.25 and others dimmed ×0.25.
    /// </summary>
    public void FindPointsInRect()
    {

        Vector3 a = MouseRViz.Instance.downMousePosition, b = MouseRViz.Instance.upMousePosition;
        // Normalises the corners whatever the drag direction. For example, a = (100, 300) and b =
        // (250, 120) give left 100, right 250, down 120 and up 300.
        float up = a.y > b.y ? a.y : b.y,
            down = a.y > b.y ? b.y : a.y,
            left = a.x > b.x ? b.x : a.x,
            right = a.x > b.x ? a.x : b.x;


        string data = "";
        int selected = 0;
        string x, y, ReflectionIntensity, Row, Col, z, Channel, IsROI, dis;
        float MaxCount = 0;
        bool isRunning = false;

        CSVRecorder.Clear();

        MaxCount = 5000;

        camDir = cam.transform.forward;

        Quaternion combinedRotation = localRotation * InnoRotation;

        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    // Only instances that are both flagged active and active in the scene are
                    // scanned.
                    if (PointsMeshInstances[i][j].active && PointsMeshInstances[i][j].gameObject.activeSelf)
                    {
                        for (int k = 0; k < PointsMeshInstances[i][j].pointsNum; k++)
                        {
                            // Zero vectors are treated as empty point slots.
                            if (PointsMeshInstances[i][j].points[k] == Vector3.zero) { continue; }
                            v = combinedRotation * PointsMeshInstances[i][j].points[k];
                            camToPosDir = v - cam.transform.position;
                            // Points behind the camera are skipped, because WorldToScreenPoint
                            // still returns mirrored coordinates for them that could fall inside
                            // the rectangle.
                            if (Vector3.Dot(camDir, camToPosDir) < 0)
                            {
                                continue;
                            }
                            screenPos = cam.WorldToScreenPoint(v);
                            if (screenPos.x >= left && screenPos.x <= right && screenPos.y >= down && screenPos.y <= up && selected < MaxCount)
                            {
                                x = v.x.ToString("F2");
                                y = v.y.ToString("F2");
                                z = v.z.ToString("F2");
                                ReflectionIntensity = PointsMeshInstances[i][j].reflectances[k].ToString();
                                // extra holds four values per point at k*4 through k*4+3. For k =
                                // 10 that is entries 40 to 43, which needs extra_len of at least
                                // 44; otherwise all four fields read "0".
                                if (PointsMeshInstances[i][j].extra == null || (k * 4 + 3) >= PointsMeshInstances[i][j].extra_len)
                                {
                                    Channel = Row = Col = IsROI = "0";
                                }
                                else
                                {
                                    Channel = PointsMeshInstances[i][j].extra[k * 4 + 0].ToString();
                                    Row = PointsMeshInstances[i][j].extra[k * 4 + 1].ToString();
                                    Col = PointsMeshInstances[i][j].extra[k * 4 + 2].ToString();
                                    IsROI = PointsMeshInstances[i][j].extra[k * 4 + 3].ToString();
                                }

                                //存csv

                                dis = Vector3.Distance(Vector3.zero, v).ToString("F2");
                                // Columns are written as y before x (v.y is the sensor's x).
                                CSVRecorder.Add((selected) + "," + y + "," + x + "," + z + "," + ReflectionIntensity + "," + PointsMeshInstances[i][j].intensities[k] + "," + Channel + "," + Row + "," + Col + "," + IsROI + "," + dis);

                                if (selected < 1000) data += CSVRecorder[selected] + "\n";
                                selected++;

                                if (Global.Instance.HightlightMode)
                                {
                                    PointsMeshInstances[i][j].HighlightColors[k] = PointsMeshInstances[i][j].colors[k] * 1.25f;
                                }

                                // At exactly 1000 rows the text is sent and isRunning is set, so
                                // the final send is skipped. Rows 1001 to 5000 go only to the CSV
                                // buffer.
                                if (selected == 1000)
                                {
                                    Global.Instance.BoxSelectedDataFontAreaChanges(data);
                                    isRunning = true;
                                }
                            }
                            else
                            {
                                if (Global.Instance.HightlightMode)
                                {
                                    PointsMeshInstances[i][j].HighlightColors[k] = PointsMeshInstances[i][j].colors[k] * 0.25f;
                                }
                            }
                        }

                        if (Global.Instance.HightlightMode)
                        {
                            PointsMeshInstances[i][j].SetPoints_HighLight();
                        }
                    }
                }
            }
        }
        if (!isRunning)
            Global.Instance.BoxSelectedDataFontAreaChanges(data);
    }
    /// <summary>
    /// A coroutine version of the selection with no cap on CSV rows and display rows capped at
    /// 100000. Highlighting uses uv2s.x (-0.25 selected, 0.5 not) instead of colours. When it
    /// finishes, it shows the first page and sets up the paging controls.
    /// </summary>
    public IEnumerator FindPointsInRect_Cor()
    {

        Vector3 a = MouseRViz.Instance.downMousePosition, b = MouseRViz.Instance.upMousePosition;
        float up = a.y > b.y ? a.y : b.y,
            down = a.y > b.y ? b.y : a.y,
            left = a.x > b.x ? b.x : a.x,
            right = a.x > b.x ? a.x : b.x;




        int selected = 0;

        string number, x, y, intensity, ReflectionIntensity, Row, Col, z, Channel, IsROI, dis;
        float MaxCount = 0;

        CSVRecorder.Clear();


        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        selectedDataList.Clear();

        // Blanks the display before a scan that can span several frames.
        Global.Instance.BoxSelectedDataNew("");

        MaxCount = 100000;

        camDir = cam.transform.forward;

        Quaternion combinedRotation = localRotation * InnoRotation;

        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].active && PointsMeshInstances[i][j].gameObject.activeSelf)
                    {
                        for (int k = 0; k < PointsMeshInstances[i][j].pointsNum; k++)
                        {
                            if (PointsMeshInstances[i][j].points[k] == Vector3.zero) { continue; }
                            v = combinedRotation * PointsMeshInstances[i][j].points[k];
                            camToPosDir = v - cam.transform.position;
                            if (Vector3.Dot(camDir, camToPosDir) < 0)
                            {
                                continue;
                            }
                            screenPos = cam.WorldToScreenPoint(v);

                            if (screenPos.x >= left && screenPos.x <= right && screenPos.y >= down && screenPos.y <= up)
                            {
                                number = selected.ToString();
                                x = v.x.ToString("F2");
                                y = v.y.ToString("F2");
                                
                                z = v.z.ToString("F2");
                                ReflectionIntensity = PointsMeshInstances[i][j].reflectances[k].ToString();
                                intensity = PointsMeshInstances[i][j].intensities[k].ToString();
                                if (PointsMeshInstances[i][j].extra == null || (k * 4 + 3) >= PointsMeshInstances[i][j].extra_len)
                                {
                                    Channel = Row = Col = IsROI = "0";
                                }
                                else
                                {
                                    Channel = PointsMeshInstances[i][j].extra[k * 4 + 0].ToString();
                                    Row = PointsMeshInstances[i][j].extra[k * 4 + 1].ToString();
                                    Col = PointsMeshInstances[i][j].extra[k * 4 + 2].ToString();
                                    IsROI = PointsMeshInstances[i][j].extra[k * 4 + 3].ToString();
                                }
                                dis = Vector3.Distance(Vector3.zero, v).ToString("F2");

                                if (selected < MaxCount)
                                {
                                    if (Global.Instance.HightlightMode)
                                    {
                                        PointsMeshInstances[i][j].uv2s[k].x = -0.25f;
                                    }

                                    // Fixed-width columns keep the rows aligned in the text area.
                                    // As in the CSV, y is written before x.
                                    selectedDataList.Add(
                                        number.PadRight(6) +
                                        y.PadRight(8) +
                                        x.PadRight(8) +
                                        z.PadRight(8) +
                                        ReflectionIntensity.PadRight(6) +
                                        intensity.PadRight(6) +
                                        Channel.PadRight(4) +
                                        Row.PadRight(4) +
                                        Col.PadRight(4) +
                                        IsROI.PadRight(4) +
                                        dis.PadRight(7) +
                                        "\n"
                                        );
                                }

                                //存csv
                                CSVRecorder.Add(number + "," + y + "," + x + "," + z + "," + ReflectionIntensity + "," + intensity + "," + Channel + "," + Row + "," + Col + "," + IsROI + "," + dis);

                                selected++;
                            }
                            else
                            {
                                if (Global.Instance.HightlightMode)
                                {
                                    PointsMeshInstances[i][j].uv2s[k].x = 0.5f;
                                }
                            }
                            // k % 50000 is also 0 at k = 0, so each scanned instance starts with a
                            // 0.1 s wait. An instance of 120000 points waits at k = 0, 50000 and
                            // 100000, which is 0.3 s in total.
                            if ((k % 50000) == 0)
                            {
                                yield return wfs;
                                Debug.Log("wait a moment");
                            }

                        }
                        if (Global.Instance.HightlightMode)
                        {
                            // Flags the UV2 change and re-submits the points so the new highlight
                            // values reach the mesh.
                            PointsMeshInstances[i][j].UpdateUV2 = true;
                            PointsMeshInstances[i][j].SetPoints(PointsMeshInstances[i][j].pointsNum);
                        }
                    }
                }
            }
        }

        // The paging controls appear only when there is more than one page of rows.
        if (selectedDataList.Count <= MaxShowLine)
        {
            PSSlider.gameObject.SetActive(false);
            NextPage.gameObject.SetActive(false);
            LastPage.gameObject.SetActive(false);
        }
        else
        {
            PSSlider.gameObject.SetActive(true);
            NextPage.gameObject.SetActive(true);
            LastPage.gameObject.SetActive(true);
        }
        PSSlider.mainSlider.value = 0;
        startLine = 0;
        // endLine is inclusive, so a long list first shows rows 0..15.
        endLine = selectedDataList.Count <= MaxShowLine ? selectedDataList.Count - 1 : MaxShowLine - 1;
        if (selectedDataList.Count == 0)
        {
            Global.Instance.BoxSelectedDataNew("");
        }
        else
        {
            System.Text.StringBuilder sbtemp = new System.Text.StringBuilder();
            for (int i = startLine; i <= endLine; i++)
            {
                sbtemp.Append(selectedDataList[i]);
            }
            Global.Instance.BoxSelectedDataNew(sbtemp.ToString());
        }
        // Runs last, after the scan and the first page are done.
        MouseRViz.Instance.FindPoints = null;
    }


    public void UI_DragSlider()
    {
        // The slider runs from 0 to 1 over the scrollable range. With 116 rows and a value of 0.5,
        // posStart = (int)(0.5 × 100) = 50, so rows 50..65 are shown.
        int posStart = (int)(PSSlider.mainSlider.value * (selectedDataList.Count - MaxShowLine));
        //要顯示的開始、結束行
        startLine = posStart;
        // Both branches give the same start and end lines; the clamps below make the final bounds.
        // With 20 rows and a value of 1, posStart is 4, and 4 + 16 is not greater than 20, so rows
        // 4 to 19 are shown.
        if (posStart < 2)
        {
            startLine = posStart;

            if (posStart + MaxShowLine > selectedDataList.Count)
            {
                startLine = selectedDataList.Count - MaxShowLine;
                endLine = selectedDataList.Count - 1;
            }
            else
            {
                endLine = posStart + MaxShowLine - 1;
            }
        }
        else
        {
            endLine = posStart + MaxShowLine - 1;

            if (posStart + MaxShowLine > selectedDataList.Count)
            {
                startLine = selectedDataList.Count - MaxShowLine;
                endLine = selectedDataList.Count - 1;
            }
        }

        System.Text.StringBuilder sbtemp = new System.Text.StringBuilder();
        // Keeps the page inside the list. When the list has fewer than 16 rows, the upper bound
        // goes negative; Mathf.Clamp then checks the lower bound first, so a start of -6 becomes
        // 0.
        startLine = Mathf.Clamp(startLine, 0, selectedDataList.Count - MaxShowLine);
        endLine = Mathf.Clamp(endLine, 0, selectedDataList.Count - 1);
        Debug.Log("startLine " + startLine + " endLine " + endLine + " selectedDataList.Count " + selectedDataList.Count);
        for (int i = startLine; i <= endLine; i++)
        {
            sbtemp.Append(selectedDataList[i]);
        }
        Global.Instance.BoxSelectedDataNew(sbtemp.ToString());
    }

    /// <summary>
    /// Moves a whole page at a time. With 40 rows, Next from start 16 gives 32, which is clamped to
    /// 24, showing rows 24 to 39. Previous from 24 then gives rows 8 to 23.
    /// </summary>
    public void UI_LastNextPage(bool Next)
    {
        startLine = startLine + (Next ? MaxShowLine : -MaxShowLine);
        startLine = Mathf.Clamp(startLine, 0, selectedDataList.Count - MaxShowLine);
        endLine = startLine + MaxShowLine - 1;
        endLine = Mathf.Clamp(endLine, 0, selectedDataList.Count - 1);
        System.Text.StringBuilder sbtemp = new System.Text.StringBuilder();
        for (int i = startLine; i <= endLine; i++)
        {
            sbtemp.Append(selectedDataList[i]);
        }
        Global.Instance.BoxSelectedDataNew(sbtemp.ToString());
    }
    /// <summary>
    /// Holder for the point picked by GetFirstPointsInRect.
    /// </summary>
    public class SinglePointInformation
    {
        public Vector3 SPI_Position;
        public float SPI_Reflectance;
        public float SPI_FrameIndex;
    }
    /// <summary>
    /// Returns the in-rectangle point closest to the camera, using the given camera. If no point
    /// qualifies it returns Vector3.zero and leaves SinglePointInformations unchanged. Vector3.zero
    /// also serves as the "nothing found yet" marker.
    /// </summary>
    public Vector3 GetFirstPointsInRect(Camera cam, Vector3 a, Vector3 b)
    {


        float up = a.y > b.y ? a.y : b.y,
            down = a.y > b.y ? b.y : a.y,
            left = a.x > b.x ? b.x : a.x,
            right = a.x > b.x ? a.x : b.x;


        // Rotates as the points are displayed: 90° about Z, then localRotation.
        Quaternion combinedRotation = localRotation * InnoRotation;

        Vector3 point = Vector3.zero,
            camPos = Vector3.zero,
            screenPos = Vector3.zero,
            closestPoint = Vector3.zero;

        camPos = cam.transform.position;

        // Writes the shared camDir field, the same one the other selection methods use.
        camDir = cam.transform.forward;
        for (int i = 0; i < PointsMeshInstances.Count; i++)
        {
            if (PointsMeshInstances[i] != null)
            {
                for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                {
                    if (PointsMeshInstances[i][j].active && PointsMeshInstances[i][j].gameObject.activeSelf)
                    {
                        for (int k = 0; k < PointsMeshInstances[i][j].pointsNum; k++)
                        {
                            point = combinedRotation * PointsMeshInstances[i][j].points[k];
                            camToPosDir = point - cam.transform.position;
                            if (Vector3.Dot(camDir, camToPosDir) < 0)
                            {
                                continue;
                            }
                            screenPos = cam.WorldToScreenPoint(point);
                            if (screenPos.x >= left && screenPos.x <= right && screenPos.y >= down && screenPos.y <= up)
                            {
                                if (closestPoint == Vector3.zero)
                                {
                                    closestPoint = point;
                                    SinglePointInformations.SPI_Position = closestPoint;
                                    SinglePointInformations.SPI_Reflectance = PointsMeshInstances[i][j].reflectances[k];
                                    SinglePointInformations.SPI_FrameIndex = PointsMeshInstances[i][j].FrameIndex;
                                }
                                else
                                {
                                    // Among the points inside the rectangle, the one nearest the
                                    // camera wins, and its reflectance and frame index are stored
                                    // with it.
                                    if (Vector3.Distance(camPos, point) < Vector3.Distance(camPos, closestPoint))
                                    {
                                        closestPoint = point;
                                        SinglePointInformations.SPI_Position = closestPoint;
                                        SinglePointInformations.SPI_Reflectance = PointsMeshInstances[i][j].reflectances[k];
                                        SinglePointInformations.SPI_FrameIndex = PointsMeshInstances[i][j].FrameIndex;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return closestPoint;
    }

    ///ransac專用
    public IEnumerator FindPointsInRectToRANSAC(Camera cam, Vector3 a, Vector3 b)
    {
        // Collects up to 5000 in-rectangle points into the FitPlane lists and fits a plane once at
        // least 3 are found. On the performance page it also records scanline and index and
        // computes the mean and population standard deviation of Finalintensities. For example,
        // intensities 10, 12 and 14 give a mean of 12 and a roughness of √(8/3) ≈ 1.63. The only
        // yield is at the end, so the whole scan runs in its first step.
        float up = a.y > b.y ? a.y : b.y,
            down = a.y > b.y ? b.y : a.y,
            left = a.x > b.x ? b.x : a.x,
            right = a.x > b.x ? a.x : b.x;

        Quaternion combinedRotation = localRotation * InnoRotation;

        int selected = 0;
        Vector3 point = Vector3.zero;
        Vector3 screenPos = Vector3.zero;

        // The FitPlane lists are cleared on each call. The PointCloudPerformance lists are only
        // appended to here.
        FitPlane.Instance.Vector3List_RANSAC.Clear();
        FitPlane.Instance.Vector3List_OLS.Clear();

        // Converts the screen corners to world points 10 units in front of the camera. These feed
        // CarculatePPD2 and are kept in t1 and t2.
        a = new Vector3(a.x, a.y, 10);
        a = cam.ScreenToWorldPoint(a);
        b = new Vector3(b.x, b.y, 10);
        b = cam.ScreenToWorldPoint(b);

        t1 = a;
        t2 = b;
        List<float> FinalIntensity = new List<float>();
        float intensityAvg = 0;
        float roughness = 0;
        camDir = cam.transform.forward;
        if (PointCloudPerformance.Instance.IsPerformancePage)
        {
            for (int i = 0; i < PointsMeshInstances.Count; i++)
            {
                if (PointsMeshInstances[i] != null)
                {
                    for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                    {
                        if (PointsMeshInstances[i][j].active && PointsMeshInstances[i][j].gameObject.activeSelf)
                        {
                            for (int k = 0; k < PointsMeshInstances[i][j].pointsNum; k++)
                            {
                                point = combinedRotation * PointsMeshInstances[i][j].points[k];
                                camToPosDir = point - cam.transform.position;
                                if (Vector3.Dot(camDir, camToPosDir) < 0)
                                {
                                    continue;
                                }
                                screenPos = cam.WorldToScreenPoint(point);
                                if (screenPos.x >= left && screenPos.x <= right && screenPos.y >= down && screenPos.y <= up && selected < 5000)
                                {

                                    FinalIntensity.Add(PointsMeshInstances[i][j].Finalintensities[k]);
                                    intensityAvg = intensityAvg + PointsMeshInstances[i][j].Finalintensities[k];
                                    FitPlane.Instance.Vector3List_RANSAC.Add(point);
                                    FitPlane.Instance.Vector3List_OLS.Add(point);
                                    PointCloudPerformance.Instance.ARVec3List.Add(point);
                                    // A frame without extra values gives scanline and index 0, as in the list.
                                    bool noExtra = PointsMeshInstances[i][j].extra == null || (k * 4 + 3) >= PointsMeshInstances[i][j].extra_len;
                                    PointCloudPerformance.Instance.ARScanLineList.Add(noExtra ? 0 : PointsMeshInstances[i][j].extra[k * 4 + 1]);
                                    PointCloudPerformance.Instance.ARScanIndexList.Add(noExtra ? 0 : PointsMeshInstances[i][j].extra[k * 4 + 2]);
                                    selected++;
                                }

                            }



                        }
                    }
                }
            }

            // The mean is taken over the selected points; the squared deviations below are
            // averaged over the same count before the square root.
            intensityAvg = intensityAvg / selected;
            for (int j = 0; j < selected; j++)
            {
                roughness = roughness + Mathf.Pow((FinalIntensity[j] - intensityAvg), 2);
            }
            roughness = roughness / selected;
            roughness = Mathf.Sqrt(roughness);
            // At least three points are needed to define a plane, so smaller selections skip
            // fitting.
            if (selected >= 3)
            {
                float calculateUnit = PointCloudPerformance.Instance.CarculatePPD2(a, b, selected);
                FitPlane.Instance.FitPlaneForPerformance(0.1f, 0.5f, 500, calculateUnit, intensityAvg, roughness);//上面給的靜態變數 根據點數量 與選取區域面積 計算幾公尺有幾點 算出平均角分辨
                PointCloudPerformance.Instance.CalculateAngleResolution();
            }
        }
        else
        {

            for (int i = 0; i < PointsMeshInstances.Count; i++)
            {
                if (PointsMeshInstances[i] != null)
                {
                    for (int j = 0; j < PointsMeshInstances[i].Count; j++)
                    {
                        if (PointsMeshInstances[i][j].active && PointsMeshInstances[i][j].gameObject.activeSelf)
                        {
                            for (int k = 0; k < PointsMeshInstances[i][j].pointsNum; k++)
                            {
                                point = combinedRotation * PointsMeshInstances[i][j].points[k];
                                camToPosDir = point - cam.transform.position;
                                if (Vector3.Dot(camDir, camToPosDir) < 0)
                                {
                                    continue;
                                }
                                screenPos = cam.WorldToScreenPoint(point);
                                if (screenPos.x >= left && screenPos.x <= right && screenPos.y >= down && screenPos.y <= up && selected < 5000)
                                {
                                    FitPlane.Instance.Vector3List_RANSAC.Add(point);
                                    FitPlane.Instance.Vector3List_OLS.Add(point);
                                    selected++;
                                }

                            }



                        }
                    }
                }
            }
            if (selected >= 3)
            {
                FitPlane.Instance.FitPlaneWithMultiAlgorithm(0.1f, 0.5f, 500);
                FitPlane.Instance.FitPlaneWithOLS();
            }
        }

        yield return 0;
    }

    /// <summary>
    /// Writes the buffered selection to SelectedData.csv under StreamingAssets, replacing any
    /// existing file, with a header row first. An empty buffer returns before any file is touched.
    /// Clearing the buffer afterwards means a second save without a new selection does nothing.
    /// </summary>
    public void SaveCSV()
    {
        CSVFilePath = Application.streamingAssetsPath + "/SelectedData.csv";
        if (CSVRecorder.Count == 0)
            return;
        using (FileStream fileStream = new FileStream(CSVFilePath, FileMode.Create, FileAccess.Write))
        {
            using (StreamWriter writer = new StreamWriter(fileStream))
            {
                {
                    writer.WriteLine("Number,X,Y,Z,Reflectance,Intensity,Channel,Scanline,Index,ROI,Distance");
                }

                for (int i = 0; i < CSVRecorder.Count; i++)
                {
                    writer.WriteLine(CSVRecorder[i]);
                }
                writer.Close();
            }
        }
        CSVRecorder.Clear();
    }
}
