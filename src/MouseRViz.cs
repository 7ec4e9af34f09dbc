using UnityEngine;

/// <summary>
/// Main-camera views and the box selection in the 3-D view: a left-button drag selects the points
/// inside the dragged screen rectangle (MeshesManager.FindPointsInRect_Cor), a click picks one point
/// and a right-button drag fits a plane (MeshesManager.FindPointsInRectToRANSAC).
/// </summary>
public class MouseRViz : MonoBehaviour
{
    public static MouseRViz Instance;

    /// <summary>
    /// Preset views: the camera sits on that end of the axis (Up, Right, Front = +Y, +X, +Z) and
    /// looks at the origin.
    /// </summary>
    public enum ViewAngle { Top, Bottom, Right, Left, Front, Back }

    /// <summary>
    /// Camera distance from the origin in the preset views.
    /// </summary>
    public float ViewDistance = 50f;
    /// <summary>
    /// Corners of the selection rectangle in screen pixels.
    /// </summary>
    public Vector3 downMousePosition;
    public Vector3 upMousePosition;
    /// <summary>
    /// The running selection pass; MeshesManager sets it back to null when it ends.
    /// </summary>
    public Coroutine FindPoints;

    static readonly Vector3[] ViewDirections = { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            downMousePosition = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            upMousePosition = Input.mousePosition;
            // A click is not a drag, and one pass runs at a time.
            if (upMousePosition != downMousePosition && FindPoints == null)
            {
                FindPoints = MeshesManager.Instance.StartCoroutine(MeshesManager.Instance.FindPointsInRect_Cor());
            }
            // A click picks the point nearest the camera within 5 pixels of it.
            else if (upMousePosition == downMousePosition)
            {
                Vector3 pick = MeshesManager.Instance.GetFirstPointsInRect(Camera.main, upMousePosition - new Vector3(5, 5, 0), upMousePosition + new Vector3(5, 5, 0));
                // Vector3.zero: no point there.
                if (pick != Vector3.zero) Debug.Log("Picked point " + pick + " reflectance " + MeshesManager.Instance.SinglePointInformations.SPI_Reflectance);
            }
        }
        // A right-button drag fits a plane to the points inside the rectangle.
        if (Input.GetMouseButtonUp(1))
        {
            upMousePosition = Input.mousePosition;
            MeshesManager.Instance.StartCoroutine(MeshesManager.Instance.FindPointsInRectToRANSAC(Camera.main, downMousePosition, upMousePosition));
        }
    }

    /// <summary>
    /// Moves the main camera to a preset view (a ViewAngle as int). Top and Bottom keep the
    /// sensor's forward (+Z) pointing up on the screen.
    /// </summary>
    public void ThreeView(int view)
    {
        Vector3 direction = ViewDirections[view];
        Transform cam = Camera.main.transform;
        cam.position = direction * ViewDistance;
        cam.rotation = Quaternion.LookRotation(-direction, view < 2 ? Vector3.forward : Vector3.up);
        DirectionMarker.Instance.SyncLiDARMarker();
    }

    /// <summary>
    /// Puts the main camera at the sensor (the origin) looking along its forward axis.
    /// </summary>
    public void LidarView()
    {
        Transform cam = Camera.main.transform;
        cam.position = Vector3.zero;
        cam.rotation = Quaternion.identity;
        DirectionMarker.Instance.SyncLiDARMarker();
    }
}
