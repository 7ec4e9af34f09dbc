// Stands in for UnityEngine.Camera (projection maths: looks along its +Z, screen pixels from the
// bottom-left of the fixed Screen), Ray, Physics.Raycast against BoxColliders, RaycastHit, Collider,
// BoxCollider and LayerMask.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Vertical field of view in degrees.
        /// </summary>
        public float fieldOfView = 60f;
        public bool orthographic;
        /// <summary>
        /// Half the view height in world units (orthographic mode).
        /// </summary>
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// First enabled camera on an active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// Half extents of the view at distance z along the view axis.
        /// </summary>
        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        /// <summary>
        /// Screen pixels (x, y) and z = depth along the view axis; points behind come out mirrored.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(v.z);
            return new Vector3((v.x / half.x + 1) * 0.5f * pixelWidth, (v.y / half.y + 1) * 0.5f * pixelHeight, v.z);
        }

        /// <summary>
        /// World point at screen pixel (x, y) and distance z from the camera along its view axis.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize(position.z);
            Vector3 v = new Vector3((position.x / pixelWidth * 2 - 1) * half.x, (position.y / pixelHeight * 2 - 1) * half.y, position.z);
            return transform.position + transform.rotation * v;
        }

        /// <summary>
        /// Ray from the near plane through the screen pixel.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }

        public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// Distance along the ray where it enters this collider, or -1.
        /// </summary>
        internal virtual float Intersect(Ray ray) => -1;
    }

    /// <summary>
    /// A box in its object's space (center, size), placed in the world by the transform's position,
    /// rotation and scale.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Slab test in local space; a ray starting inside the box does not hit it.
        /// </summary>
        internal override float Intersect(Ray ray)
        {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float lo = center[i] - size[i] / 2, hi = center[i] + size[i] / 2;
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo || o[i] > hi) return -1;
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            return tMin <= tMax && tMin >= 0 ? tMin : -1;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>
        /// Nearest enabled collider on an active object whose layer is in layerMask, within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = c.Intersect(ray);
                if (t >= 0 && t <= maxDistance && t < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = c };
                }
            }
            if (hitInfo.collider != null) return true;
            hitInfo = default;
            return false;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "DirectionMarker" };

        /// <summary>
        /// Layer number of a named layer; -1 when there is no such layer.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }
}
