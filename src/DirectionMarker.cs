/*
 * Orientation gizmo, drawn by MarkerCamera, that highlights the axis or LiDAR mesh under the mouse
 * and, on a click, asks MouseRViz for a preset view. Update calls HoverAxis every frame, but
 * HoverAxis acts only between PointEnter and PointExit, which set InMarkerArea. RecordHoverObject
 * holds the last highlighted target, so ChangeHoverObjectColor runs only when the hovered target
 * changes. SyncLiDARMarker tilts the gizmo toward MarkerCamera in perspective mode and clears its
 * rotation in orthographic mode. It runs again after the projection is toggled and after
 * AdjustMarkerByFOV moves the gizmo.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectionMarker : MonoBehaviour
{
    [HideInInspector]
    public Transform LiDARMarker; //方向指標最上層物件
    /// <summary>
    /// Set in Awake only while still null, so the first DirectionMarker to wake keeps it.
    /// </summary>
    public static DirectionMarker Instance;
    public Camera MarkerCamera;
    public Color AxisUp, AxisRight, AxisFront, AxisHover, LiDAR_Main_Origin, LiDAR_Main_Hover;
    public MeshRenderer AxisUpMesh, AxisRightMesh, AxisFrontMesh, LiDAR_Main, LiDAR_Falcon, LiDAR_Robin_E, LiDAR_Robin_W;
    /// <summary>
    /// OrthographicMode is flipped by a right-click on LiDAR_Main and copied to Camera.main;
    /// SyncLiDARMarker branches on it.
    /// </summary>
    bool InMarkerArea,OrthographicMode;
    public enum HoverObject { Nothing, AxisUp, AxisRight, AxisFront, LiDAR_Main }
    /// <summary>
    /// HoverAxis compares these two so that material colors are rewritten only on a change of
    /// target, not every frame.
    /// </summary>
    HoverObject RecordHoverObject, CurrentHoverObject;
    public Transform C2LDirection;
    Vector3 A2B, projectedVector, axis;
    float angle;
    bool isNormalArea = true; //是否為正常顯示的面向
    bool isUpDirectionAboveXOZPlane;  //往上方向是否是正Y方向
    public float TestValue;


    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        LiDARMarker = transform;
    }
    // Start is called before the first frame update
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {
        HoverAxis();
    }
    public void SyncLiDARMarker()
    {
        if (!OrthographicMode)
        {
            A2B = MarkerCamera.transform.position - transform.position;
            // Angle between the gizmo-to-camera vector and the camera's backward direction, which
            // is the tilt the gizmo needs.
            angle = Vector3.Angle(A2B, -1 * MarkerCamera.transform.forward);
            // Horizontal axis perpendicular to A2B: its dot product with A2B is -z·x + x·z = 0.
            // For example, A2B (1,0,0) gives the axis (0,0,1).
            Vector3 rotationAxis = new Vector3(-A2B.z, 0f, A2B.x);
            // Rotate is relative, so the rotation is cleared first; without this each call would
            // add to the previous tilt.
            transform.rotation = Quaternion.identity;

            // A camera whose up vector has negative y is upside down, and the tilt test below then
            // measures from Vector3.up instead of Vector3.down.
            isUpDirectionAboveXOZPlane = MarkerCamera.transform.up.y > 0;

            if (isUpDirectionAboveXOZPlane)
            {//如果method的上方向位於XZ平面之上 
                float angleUpDown = Vector3.Angle(MarkerCamera.transform.forward, Vector3.down);
                if (angleUpDown >= angle)
                {
                    isNormalArea = true;
                }
                else
                {
                    isNormalArea = false;
                }
            }
            else
            {
                float angleUpDown = Vector3.Angle(MarkerCamera.transform.forward, Vector3.up);
                if (angleUpDown <= angle)
                {
                    isNormalArea = true;
                }
                else
                {
                    isNormalArea = false;
                }
            }
            // With the rotation reset to identity, the local axis equals the world axis here;
            // isNormalArea only picks the sign of the tilt.
            transform.Rotate(rotationAxis, ((isNormalArea) ? 1 : -1) * angle);
        }
        else
        {//正交投影模式下不需要修改
            transform.rotation = Quaternion.identity;
        }
    }

    void HoverAxis()
    {
        if (InMarkerArea)
        {
            RaycastHit hit;
            // Ray from MarkerCamera through the mouse, tested only against the DirectionMarker
            // layer; the hit is identified by its object name, so renaming a gizmo part stops its
            // hover and clicks.
            if (Physics.Raycast(MarkerCamera.ScreenPointToRay(Input.mousePosition), out hit, int.MaxValue, 1 << LayerMask.NameToLayer("DirectionMarker")))
            {
                if (hit.transform.name == "AxisUp")
                {
                    CurrentHoverObject = HoverObject.AxisUp;
                    if (RecordHoverObject != CurrentHoverObject)
                    {
                        RecordHoverObject = CurrentHoverObject;
                        ChangeHoverObjectColor();
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        MouseRViz.Instance.ThreeView((int)MouseRViz.ViewAngle.Top);
                        // Each click handler returns at once, so at most one view change happens
                        // per frame.
                        return;
                    }
                    if (Input.GetMouseButtonDown(1))
                    {
                        MouseRViz.Instance.ThreeView((int)MouseRViz.ViewAngle.Bottom);
                        return;
                    }
                }
                else if (hit.transform.name == "AxisRight")
                {
                    CurrentHoverObject = HoverObject.AxisRight;
                    if (RecordHoverObject != CurrentHoverObject)
                    {
                        RecordHoverObject = CurrentHoverObject;
                        ChangeHoverObjectColor();
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        MouseRViz.Instance.ThreeView((int)MouseRViz.ViewAngle.Right);
                        return;
                    }
                    if (Input.GetMouseButtonDown(1))
                    {
                        MouseRViz.Instance.ThreeView((int)MouseRViz.ViewAngle.Left);
                        return;
                    }
                }
                else if (hit.transform.name == "AxisFront")
                {
                    CurrentHoverObject = HoverObject.AxisFront;
                    if (RecordHoverObject != CurrentHoverObject)
                    {
                        RecordHoverObject = CurrentHoverObject;
                        ChangeHoverObjectColor();
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        MouseRViz.Instance.ThreeView((int)MouseRViz.ViewAngle.Front);
                        return;
                    }
                    if (Input.GetMouseButtonDown(1))
                    {
                        MouseRViz.Instance.ThreeView((int)MouseRViz.ViewAngle.Back);
                        return;
                    }
                }
                else if (hit.transform.name == "LiDAR_Main")
                {
                    CurrentHoverObject = HoverObject.LiDAR_Main;
                    if (RecordHoverObject != CurrentHoverObject)
                    {
                        RecordHoverObject = CurrentHoverObject;
                        ChangeHoverObjectColor();
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        MouseRViz.Instance.LidarView();
                        return;
                    }
                    if (Input.GetMouseButtonDown(1))
                    {
                        // The toggle changes Camera.main, not MarkerCamera.
                        OrthographicMode = !OrthographicMode;
                        Camera.main.orthographic = OrthographicMode;
                        if (!OrthographicMode)
                        {
                            // Perspective placement and size of the gizmo.
                            transform.localPosition = new Vector3(0f, -0.18f, 0.36f);
                            transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                        }
                        else
                        {
                            // Same formula as SetLiDAR: with orthographicSize 5, y = 0.65·5/5 − 5
                            // = −4.35, z = 10 and scale 2.5.
                            transform.localPosition = new Vector3(0f, 0.65f * MarkerCamera.orthographicSize / 5f - MarkerCamera.orthographicSize, 10f);
                            transform.localScale = MarkerCamera.orthographicSize * Vector3.one * 0.5f;
                        }
                        // Re-tilts the gizmo for perspective, or resets it to identity for
                        // orthographic.
                        SyncLiDARMarker();
                        return;
                    }
                }
                else
                {
                    // A hit on this layer whose name matches no target counts as no hover.
                    CurrentHoverObject = HoverObject.Nothing;
                    if (RecordHoverObject != CurrentHoverObject)
                    {
                        RecordHoverObject = CurrentHoverObject;
                        ChangeHoverObjectColor();
                    }
                }
            }
            else
            {
                CurrentHoverObject = HoverObject.Nothing;
                if (RecordHoverObject != CurrentHoverObject)
                {
                    RecordHoverObject = CurrentHoverObject;
                    ChangeHoverObjectColor();
                }
            }
        }
    }
    /// <summary>
    /// Each case gives the hover color to the current target and the base color to the other three,
    /// so any earlier highlight is cleared. The LiDAR color goes to its second material slot.
    /// </summary>
    void ChangeHoverObjectColor()
    {
        switch (CurrentHoverObject)
        {
            case HoverObject.Nothing:
                LiDAR_Main.materials[1].SetColor("_Color", LiDAR_Main_Origin);
                AxisUpMesh.material.SetColor("_Color", AxisUp);
                AxisRightMesh.material.SetColor("_Color", AxisRight);
                AxisFrontMesh.material.SetColor("_Color", AxisFront);
                break;
            case HoverObject.AxisUp:
                LiDAR_Main.materials[1].SetColor("_Color", LiDAR_Main_Origin);
                AxisUpMesh.material.SetColor("_Color", AxisHover);
                AxisRightMesh.material.SetColor("_Color", AxisRight);
                AxisFrontMesh.material.SetColor("_Color", AxisFront);
                break;
            case HoverObject.AxisRight:
                LiDAR_Main.materials[1].SetColor("_Color", LiDAR_Main_Origin);
                AxisUpMesh.material.SetColor("_Color", AxisUp);
                AxisRightMesh.material.SetColor("_Color", AxisHover);
                AxisFrontMesh.material.SetColor("_Color", AxisFront);
                break;
            case HoverObject.AxisFront:
                LiDAR_Main.materials[1].SetColor("_Color", LiDAR_Main_Origin);
                AxisUpMesh.material.SetColor("_Color", AxisUp);
                AxisRightMesh.material.SetColor("_Color", AxisRight);
                AxisFrontMesh.material.SetColor("_Color", AxisHover);
                break;
            case HoverObject.LiDAR_Main:
                LiDAR_Main.materials[1].SetColor("_Color", LiDAR_Main_Hover);
                AxisUpMesh.material.SetColor("_Color", AxisUp);
                AxisRightMesh.material.SetColor("_Color", AxisRight);
                AxisFrontMesh.material.SetColor("_Color", AxisFront);
                break;
            default:
                break;
        }
    }
    public void PointEnter()
    {
        InMarkerArea = true;
    }
    /// <summary>
    /// Colors are restored before hovering stops, so no highlight is left once the pointer leaves.
    /// </summary>
    public void PointExit()
    {
        CurrentHoverObject = HoverObject.Nothing;
        RecordHoverObject = HoverObject.Nothing;
        ChangeHoverObjectColor();
        InMarkerArea = false;
    }
    void ResetDummyMarker()
    {
        // Points from (0,0,-10) toward C2LDirection, since -(p - pos) = pos - p.
        Quaternion DirectionMarkerRotation = Quaternion.LookRotation(-(new Vector3(0f, 0f, -10f) - C2LDirection.position), Vector3.up);
        // Keeps only the current yaw of C2LDirection and applies it on top of the look rotation.
        C2LDirection.rotation = Quaternion.Euler(0f, C2LDirection.rotation.eulerAngles.y, 0f) * DirectionMarkerRotation;
    }

    /// <summary>
    /// For size 2: y = 0.65·2/5 − 2 = −1.74, z = 10, and the scale is 1.
    /// </summary>
    public void SetLiDAR(float size) {
        transform.localPosition = new Vector3(0f, 0.65f * size / 5f - size, 10f);
        transform.localScale = size * Vector3.one * 0.5f;
    }

    public void AdjustMarkerByFOV(float FOV) {
        // For FOV 60, ratio is 1, giving hypotenuse 0.4 at 26.5°: a ≈ 0.1785 and b ≈ 0.358, so the
        // position is (0, −0.1785, 0.358). A wider FOV moves the gizmo closer and steepens the
        // angle.
        float ratio = FOV / 60f;
        Vector2 positionMarker = CalculateSidesAB(0.4f / ratio, FOV / 2f - 3.5f * ratio);
        transform.localPosition = new Vector3(
            0f,
            -positionMarker.x,
            positionMarker.y
            );
        SyncLiDARMarker();
    }

    /// <summary>
    /// Right triangle with a opposite the angle: c = a/sin gives the hypotenuse, and b = √(c² − a²)
    /// = a/tan. For a = 1 at 30°, c = 2 and b ≈ 1.732.
    /// </summary>
    private float CalculateB(float a, float angleInDegrees) {
        // 角度轉換為弧度
        float angleInRadians = angleInDegrees * Mathf.PI / 180;
        // 使用正弦定理求解B邊長度
        float c = a / Mathf.Sin(angleInRadians);
        float b = Mathf.Sqrt(c * c - a * a);
        return b;
    }
    /// <summary>
    /// Splits hypotenuse c into its side opposite the angle (x) and its adjacent side (y);
    /// AdjustMarkerByFOV uses them as the down and forward offsets.
    /// </summary>
    private Vector2 CalculateSidesAB(float c, float angleInDegrees)
    {
        // 角度轉換為弧度
        float angleInRadians = angleInDegrees * Mathf.PI / 180;
        // 使用正弦和餘弦函數計算
        float a = c * Mathf.Sin(angleInRadians);
        float b = c * Mathf.Cos(angleInRadians);

        return new Vector2(a, b);
    }

    /// <summary>
    /// 0 Fanlcon , 1 Robin W , 2 Robin E
    /// </summary>
    /// <param name="index"></param>
    public void SwitchLiDARMesh(int index) {
        // An index outside 0–2 leaves LiDAR_Main as it was.
        switch (index)
        {
            case 0:
                LiDAR_Main = LiDAR_Falcon;
                break;
            case 1 :
                LiDAR_Main = LiDAR_Robin_W;
                break;
            case 2:
                LiDAR_Main = LiDAR_Robin_E;
                break;
        }

        // The parent of the selected mesh is the only one left active; any other index deactivates
        // all three.
        LiDAR_Falcon.transform.parent.gameObject.SetActive( index == 0 );
        LiDAR_Robin_W.transform.parent.gameObject.SetActive(index == 1);
        LiDAR_Robin_E.transform.parent.gameObject.SetActive(index == 2);
    }
}
