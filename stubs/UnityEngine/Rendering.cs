// Stands in for Unity's rendering objects: textures that hold their pixels (row 0 at the bottom),
// RenderTexture/Graphics.Blit copying pixels, Shader, Material remembering its properties, Mesh
// holding its arrays, MeshFilter, MeshRenderer, Sprite, Rect and Bounds. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, BGRA32 = 14 }

    public enum MeshTopology { Triangles = 0, Lines = 3, Points = 5 }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public class Texture : Object
    {
        /// <summary>
        /// Pixels row by row from the bottom-left, width * height of them.
        /// </summary>
        internal Color32[] pixels = new Color32[0];
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }

        protected void Allocate(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
        }

        /// <summary>
        /// Nearest-pixel copy of src into this texture's size.
        /// </summary>
        internal void CopyScaled(Texture src)
        {
            for (int y = 0; y < height; y++)
            {
                int sy = src.height == 0 ? 0 : y * src.height / height;
                for (int x = 0; x < width; x++)
                {
                    int sx = src.width == 0 ? 0 : x * src.width / width;
                    pixels[y * width + x] = src.pixels.Length > 0 ? src.pixels[sy * src.width + sx] : default;
                }
            }
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// This stub ignores mipChain and builds no mipmaps, whereas Unity creates a mip chain when
        /// it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, pixels.Length);

        /// <summary>
        /// Copies the source rectangle of RenderTexture.active to (destX, destY).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            // With no active RenderTexture this stub throws on rt.width, whereas Unity reads from
            // the screen; pixels outside either texture are skipped silently here, where Unity
            // logs an error.
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height) pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
            }
        }

        /// <summary>
        /// Empty in this stub, because the pixel array is the texture itself; Unity uploads the
        /// changed pixels to the GPU here.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) { Allocate(width, height); }

        /// <summary>
        /// This stub always makes a new texture, and ReleaseTemporary does nothing, whereas Unity
        /// reuses pooled temporary textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies source into dest, scaled to dest's size.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest != null && source != null) dest.CopyScaled(source);
        }
    }

    public class Sprite : Object { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// The shader of that name (one object per name; never null).
        /// </summary>
        public static Shader Find(string name)
        {
            // An unknown name gives a new shader in this stub, whereas Unity's Find returns null
            // for a shader it cannot find.
            if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>
    /// A material remembering the values set on it; a property never set reads as 0 / null.
    /// </summary>
    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader), "Value cannot be null.");
            this.shader = shader;
            name = shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        T Get<T>(string n) => properties.TryGetValue(n, out object v) ? (T)v : default;

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetFloat(string n, float value) => properties[n] = value;
        public void SetColor(string n, Color value) => properties[n] = value;
        public void SetTexture(string n, Texture value) => properties[n] = value;
        public Texture GetTexture(string n) => Get<Texture>(n);
    }

    /// <summary>
    /// A renderer and its material slots. Reading material/materials first gives the renderer its own
    /// copies of the shared materials, as Unity does; a new renderer has no material.
    /// </summary>
    public class Renderer : Component
    {
        Material[] slots = new Material[0];
        bool instanced;

        public bool enabled = true;

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < slots.Length; i++) if (slots[i] != null) slots[i] = new Material(slots[i]) { name = slots[i].name + " (Instance)" };
        }

        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; }
        }

        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { Instance(); sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])slots.Clone(); }
            set { slots = (Material[])value.Clone(); instanced = true; }
        }

        internal override void OnCloned()
        {
            slots = (Material[])slots.Clone();
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// The filter's mesh (a new empty one when it has none).
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    /// <summary>
    /// Mesh data as Unity keeps it: arrays are copied in and out; a per-vertex array whose length
    /// differs from the vertex count is refused with an error, as are more than 65535 vertices with
    /// 16-bit indices.
    /// </summary>
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Color[] cols = new Color[0];
        Vector2[][] uvChannels = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        int[] indices = new int[0];
        MeshTopology topology = MeshTopology.Triangles;

        public IndexFormat indexFormat = IndexFormat.UInt16;
        public Bounds bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                if (indexFormat == IndexFormat.UInt16 && value.Length > 65535)
                {
                    Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices.");
                    return;
                }
                verts = CopyInto(value, verts);
            }
        }

        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = Attribute(value, cols, "colors"); } }
        public Vector2[] uv { get { return GetUVs(0); } set { SetUVs(0, value); } }
        public Vector2[] uv2 { get { return GetUVs(1); } set { SetUVs(1, value); } }
        public Vector2[] uv3 { get { return GetUVs(2); } set { SetUVs(2, value); } }

        public int[] triangles
        {
            get { return topology == MeshTopology.Triangles ? (int[])indices.Clone() : new int[0]; }
            set { SetIndices(value, MeshTopology.Triangles, 0); }
        }

        Vector2[] GetUVs(int channel) => (Vector2[])uvChannels[channel].Clone();
        public void SetUVs(int channel, Vector2[] uvs) { uvChannels[channel] = Attribute(uvs, uvChannels[channel], channel == 0 ? "uv" : "uv" + (channel + 1)); }

        static T[] CopyInto<T>(T[] source, T[] target)
        {
            if (target.Length != source.Length) target = new T[source.Length];
            Array.Copy(source, target, source.Length);
            return target;
        }

        T[] Attribute<T>(T[] value, T[] old, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != verts.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return old;
            }
            return CopyInto(value, old);
        }

        /// <summary>
        /// Sets the index list of submesh 0 (the only one kept); each index must name a vertex.
        /// </summary>
        public void SetIndices(int[] newIndices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            foreach (int i in newIndices)
            {
                if (i < 0 || i >= verts.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            // This stub ignores the submesh and baseVertex arguments, so any submesh replaces
            // submesh 0 and indices are not offset, unlike Unity.
            indices = CopyInto(newIndices, indices);
            this.topology = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear(bool keepVertexLayout = true)
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            cols = new Color[0];
            for (int c = 0; c < uvChannels.Length; c++) uvChannels[c] = new Vector2[0];
            indices = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Vertex normals: the normalized sum of the normals of the triangles using each vertex.
        /// </summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            if (topology == MeshTopology.Triangles)
            {
                for (int t = 0; t + 2 < indices.Length; t += 3)
                {
                    Vector3 f = Vector3.Cross(verts[indices[t + 1]] - verts[indices[t]], verts[indices[t + 2]] - verts[indices[t]]);
                    n[indices[t]] += f; n[indices[t + 1]] += f; n[indices[t + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        public void MarkDynamic() { }
        /// <summary>
        /// Both do nothing in this stub; in Unity, UploadMeshData with markNoLongerReadable true
        /// frees the CPU copy, but here the arrays stay readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
}
