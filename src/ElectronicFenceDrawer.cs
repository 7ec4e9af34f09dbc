/*
 * Builds a filled polygon mesh from the local positions of the transforms in vertices, with an
 * optional WireframeShader outline on the same object. StartFunction works only while wf is null,
 * which stays the case on objects without a WireframeShader. It caches the shader, calls Draw,
 * then hides the fill renderer in favour of the wireframe. Draw rebuilds the mesh only when
 * ElectronicFenceGenerator.Instance.UseMeshBasePlane is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectronicFenceDrawer : MonoBehaviour
{
    public enum PlaneAxis
    {
        Up,
        Front,
        Left
    }
    [SerializeField]
	public Material material;
	[SerializeField]
	public PlaneAxis PlaneDirect;

	public List<Transform> vertices;
    MeshRenderer mRenderer;
	MeshFilter mFilter;

    WireframeShader wf;

	// Use this for initialization
	void Start()
	{
        StartFunction();
    }

	// Update is called once per frame
	void Update()
	{

	}

    public void StartFunction() {
        if (wf == null)
        {
            if (GetComponent<WireframeShader>())
            {
                wf = GetComponent<WireframeShader>();
            }
            Draw();
            Debug.Log(gameObject.transform.parent.name + ": StartDraw");
            if (GetComponent<WireframeShader>())
            {
                GetComponent<MeshRenderer>().enabled = false;
                wf.enabled = true;
            }
        }
    }


    [ContextMenu("Draw")]
	public void Draw()
	{
        if (ElectronicFenceGenerator.Instance.UseMeshBasePlane) {
            Vector2[] v2d = new Vector2[vertices.Count];
            Vector3[] v3d = new Vector3[vertices.Count];

            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3 vector = vertices[i].localPosition;

                // PlaneDirect picks the two coordinates to triangulate in. Up keeps x and z, so
                // (2,0,3) becomes (2,3). These 2D points also become the UVs.
                switch (PlaneDirect)
                {
                    case PlaneAxis.Up:
                        v2d[i] = new Vector2(vector.x, vector.z);
                        break;
                    case PlaneAxis.Front:
                        v2d[i] = new Vector2(vector.y, vector.z);
                        break;
                    case PlaneAxis.Left:
                        v2d[i] = new Vector2(vector.x, vector.y);
                        break;
                }

                // The mesh keeps the full 3D positions; only the triangulation uses the
                // projection.
                v3d[i] = vector;
            }

            Triangulator tr = new Triangulator(v2d);
            int[] indeces = tr.Triangulate();

            Mesh msh = new Mesh();
            msh.vertices = v3d;
            msh.triangles = indeces;
            msh.uv = v2d;
            msh.RecalculateNormals();

            if (mRenderer == null)
            {
                // Components are fetched or added once and cached for later Draw calls.
                mRenderer = MethodExtensionForUnity.GetOrAddComponent<MeshRenderer>(this.gameObject);
            }
            mRenderer.material = material;

            if (mFilter == null)
            {
                mFilter = MethodExtensionForUnity.GetOrAddComponent<MeshFilter>(this.gameObject);
            }
            else
            {
                // The previous Draw's mesh is replaced, so it is destroyed.
                Destroy(mFilter.sharedMesh);
            }
            mFilter.mesh = msh;
        }

        // Only an object with a WireframeShader has wf; without one the fill mesh is drawn alone.
        if (wf != null && !wf.enabled && wf.wireframeObject == null) {
            wf.StartFunction();
        }

        // The outline is baked only after one second from level load. With fewer than three
        // vertices there is no polygon, so the outline is hidden.
        if (GetComponent<WireframeShader>() && Time.timeSinceLevelLoad >= 1f)
        {
            if (vertices.Count >= 3) {
                wf.wireframeObject.SetActive(true);
                wf.bakeMesh();
            }
            else
            {
                wf.wireframeObject.SetActive(false);
            }

        }
    }
}
