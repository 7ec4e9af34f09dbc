using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the edges of this GameObject's mesh as lines on a child object.
/// </summary>
public class WireframeShader : MonoBehaviour
{
    /// <summary>
    /// The child holding the line mesh; null until StartFunction.
    /// </summary>
    public GameObject wireframeObject;
    public Material lineMaterial;

    /// <summary>
    /// Creates the wireframe child at this object's origin, so it shares the mesh's local space.
    /// </summary>
    public void StartFunction()
    {
        wireframeObject = new GameObject(name + "_Wireframe");
        wireframeObject.transform.SetParent(transform, false);
        wireframeObject.AddComponent<MeshFilter>().mesh = new Mesh();
        wireframeObject.AddComponent<MeshRenderer>().material = lineMaterial;
    }

    /// <summary>
    /// Rebuilds the line mesh from the triangle edges of the MeshFilter's mesh, each shared edge once.
    /// </summary>
    public void bakeMesh()
    {
        Mesh source = GetComponent<MeshFilter>().mesh;
        int[] triangles = source.triangles;
        HashSet<long> seen = new HashSet<long>();
        List<int> lines = new List<int>();
        for (int t = 0; t < triangles.Length; t += 3)
        {
            for (int e = 0; e < 3; e++)
            {
                int a = triangles[t + e], b = triangles[t + (e + 1) % 3];
                if (seen.Add(((long)Mathf.Min(a, b) << 32) + Mathf.Max(a, b)))
                {
                    lines.Add(a);
                    lines.Add(b);
                }
            }
        }
        Mesh wire = wireframeObject.GetComponent<MeshFilter>().mesh;
        wire.Clear();
        wire.vertices = source.vertices;
        wire.SetIndices(lines.ToArray(), MeshTopology.Lines, 0);
    }
}
