using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Road and object enhancement of live frames: holds the ground, road-line and point-group data
/// handed over by PointCloud, and the material of the enhanced points.
/// </summary>
public class VisualEnhancement : MonoBehaviour
{
    public static VisualEnhancement Instance;

    public bool EnableVisualEnhancement;
    public bool EnableRoadEnhancement;
    /// <summary>
    /// 0 ground as points (topic 201), 1 and 2 ground as a surface from topic 200.
    /// </summary>
    public int RoadRenderMode;
    /// <summary>
    /// Material of the enhanced points (scene-assigned); MeshesManager sets its point size in Awake.
    /// </summary>
    public Material PointMat;
    public List<Vector3> GroundCloud = new List<Vector3>();
    public Vector3[] GroupPoints;
    public Vector2[] GroupUVs;
    public Color[] GroupColors;
    public int GroupCount;
    public Vector3[] RoadLinePoints;
    public Color[] RoadLineColors;
    public int RoadLineCount;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    public void DrawPointGroud(Vector3[] points, Vector2[] uvs, Color[] colors, int count)
    {
        GroupPoints = points;
        GroupUVs = uvs;
        GroupColors = colors;
        GroupCount = count;
    }

    public void DrawGroud(List<Vector3> cloud)
    {
        GroundCloud = cloud;
    }

    public void DrawRoadLine(Vector3[] points, Color[] colors, int count)
    {
        RoadLinePoints = points;
        RoadLineColors = colors;
        RoadLineCount = count;
    }
}
