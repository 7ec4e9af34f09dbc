using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// One frame's point mesh: a GameObject with MeshFilter and MeshRenderer and the per-point arrays
/// that PointCloud fills. MeshesManager makes it with new and calls Start() by hand.
/// </summary>
public class PointsMeshInstance
{
    public GameObject gameObject;
    public Mesh _mesh;
    /// <summary>
    /// Logical visibility; MeshesManager syncs the GameObject to it.
    /// </summary>
    public bool active;
    public float creationTime;
    public bool isStaticPointMeshInstance;
    public int pointsNum;
    public int FrameIndex;
    /// <summary>
    /// Point type, the index of the material in MeshesManager.pointsMaterial.
    /// </summary>
    public int type;
    public Vector3[] points;
    public Color[] colors;
    public Color[] HighlightColors;
    public Vector2[] uvs;
    public Vector2[] uv2s;
    public Vector2[] uv3s;
    public Vector2[] DefaultUV2s;
    public float[] Finalintensities;
    public int[] intensities;
    public int[] reflectances;
    public int[] extra;
    public int extra_len;
    /// <summary>
    /// Set before SetPoints to upload uv2s with the points; SetPoints clears it.
    /// </summary>
    public bool UpdateUV2;
    int[] indices = new int[0];
    MeshRenderer meshRenderer;

    public PointsMeshInstance(int type)
    {
        this.type = type;
    }

    /// <summary>
    /// Builds the GameObject, the mesh and the arrays. The material is taken on the first SetPoints,
    /// because the first instance is made before MeshesManager has its materials.
    /// </summary>
    public void Start()
    {
        int max = SysConfig.Instance.MAXPOINTS;
        gameObject = new GameObject("PointsMeshInstance_" + type);
        _mesh = new Mesh();
        _mesh.indexFormat = IndexFormat.UInt32;
        _mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().mesh = _mesh;
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        points = new Vector3[max];
        colors = new Color[max];
        HighlightColors = new Color[max];
        uvs = new Vector2[max];
        uv3s = new Vector2[max];
        Finalintensities = new float[max];
        // uv2.x = 1 is the plain look; slow motion and highlight write other values.
        DefaultUV2s = new Vector2[max];
        for (int i = 0; i < max; i++)
        {
            DefaultUV2s[i] = new Vector2(1, 0);
        }
        uv2s = (Vector2[])DefaultUV2s.Clone();
    }

    /// <summary>
    /// Uploads the whole arrays (so uv2 resets keep the vertex count) and draws the first n as points.
    /// </summary>
    public void SetPoints(int n)
    {
        if (meshRenderer.sharedMaterial == null)
        {
            meshRenderer.sharedMaterial = MeshesManager.Instance.pointsMaterial[type];
        }
        if (indices.Length != n)
        {
            indices = new int[n];
            for (int i = 0; i < n; i++)
            {
                indices[i] = i;
            }
        }
        _mesh.vertices = points;
        _mesh.colors = colors;
        _mesh.uv = uvs;
        _mesh.uv3 = uv3s;
        if (UpdateUV2)
        {
            _mesh.uv2 = uv2s;
            UpdateUV2 = false;
        }
        _mesh.SetIndices(indices, MeshTopology.Points, 0);
        pointsNum = n;
        creationTime = Time.time;
    }

    /// <summary>
    /// Pushes HighlightColors in place of the colours.
    /// </summary>
    public void SetPoints_HighLight()
    {
        _mesh.colors = HighlightColors;
    }
}
