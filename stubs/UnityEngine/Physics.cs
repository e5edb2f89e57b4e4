// Stand-in for Unity's physics queries and camera (UnityEngine.Physics, Collider, BoxCollider, SphereCollider,
// RaycastHit, Ray, Camera): plain, no real engine. Rays and sphere casts are tested exactly against box and
// sphere colliders; a sphere cast hits what the ray hits once the collider is grown by the cast radius.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // Distance along the unit ray to where the ray enters this collider grown by radius, with the contact point
        // and the collider's surface normal there. Returns false on a miss; inside is true when the ray starts inside.
        internal virtual bool Cast(Vector3 o, Vector3 d, float radius, out float t, out Vector3 p, out Vector3 n, out bool inside)
        {
            t = 0; p = n = Vector3.zero; inside = false; return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Cast(Vector3 o, Vector3 d, float radius, out float t, out Vector3 p, out Vector3 n, out bool inside)
        {
            // Affine maps keep the ray parameter, so t found in local space is the world distance along d.
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 lo = w2l.MultiplyPoint3x4(o), ld = w2l.MultiplyVector(d);
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            t = 0; p = n = Vector3.zero; inside = false;
            for (int i = 0; i < 3; i++)
            {
                Vector3 row = new Vector3(w2l[i, 0], w2l[i, 1], w2l[i, 2]);
                float half = Mathf.Abs(size[i]) * 0.5f + radius * row.magnitude;
                float lo0 = center[i] - half, hi0 = center[i] + half;
                if (Mathf.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < lo0 || lo[i] > hi0) return false;
                    continue;
                }
                float t1 = (lo0 - lo[i]) / ld[i], t2 = (hi0 - lo[i]) / ld[i];
                float s = -1;
                if (t1 > t2) { float k = t1; t1 = t2; t2 = k; s = 1; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMax < 0) return false;
            if (tMin < 0 || axis < 0) { inside = true; return true; }
            t = tMin;
            // A face normal maps to world space through the transpose of worldToLocal: the row of that axis.
            n = (new Vector3(w2l[axis, 0], w2l[axis, 1], w2l[axis, 2]) * sign).normalized;
            // The contact is the point of the box nearest to where the ray (the cast sphere's centre) enters.
            Vector3 lp = lo + ld * t;
            for (int i = 0; i < 3; i++)
                lp[i] = Mathf.Clamp(lp[i], center[i] - Mathf.Abs(size[i]) * 0.5f, center[i] + Mathf.Abs(size[i]) * 0.5f);
            p = transform.localToWorldMatrix.MultiplyPoint3x4(lp);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override bool Cast(Vector3 o, Vector3 d, float castRadius, out float t, out Vector3 p, out Vector3 n, out bool inside)
        {
            // As in Unity, a scaled sphere stays a sphere, scaled by the largest axis of the object's scale.
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))) + castRadius;
            Vector3 c = transform.localToWorldMatrix.MultiplyPoint3x4(center);
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), q = Vector3.Dot(m, m) - r * r;
            t = 0; p = n = Vector3.zero; inside = false;
            if (q <= 0) { inside = true; return true; }
            float disc = b * b - q;
            if (b > 0 || disc < 0) return false;
            t = -b - Mathf.Sqrt(disc);
            n = (o + d * t - c).normalized;
            p = o + d * t - n * castRadius;
            return true;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; } = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            hitInfo = default;
            bool found = false;
            foreach (RaycastHit h in Cast(origin, direction, 0f, maxDistance, layerMask))
            {
                if (!found || h.distance < hitInfo.distance) hitInfo = h;
                found = true;
            }
            return found;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask), results);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Fill(Cast(origin, direction, 0f, maxDistance, layerMask), results);
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Fill(Cast(ray.origin, ray.direction, radius, maxDistance, layerMask), results);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Fill(Cast(origin, direction, radius, maxDistance, layerMask), results);
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Every hit of enabled colliders on active objects in the mask. A ray starting inside a collider does not hit
        // it; a sphere cast starting overlapping one reports distance 0, point zero and the normal against the sweep.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude == 0) return hits;
            Vector3 d = direction.normalized;
            foreach (Object found in Object.FindObjectsOfType(typeof(Collider)))
            {
                var col = (Collider)found;
                if (!col.enabled || !col.gameObject.activeInHierarchy || (layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (!col.Cast(origin, d, radius, out float t, out Vector3 p, out Vector3 n, out bool inside)) continue;
                if (inside)
                {
                    if (radius > 0) hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0, collider = col });
                    continue;
                }
                if (t > maxDistance) continue;
                hits.Add(new RaycastHit { point = p, normal = n, distance = t, collider = col });
            }
            return hits;
        }
    }

    public class Camera : Behaviour
    {
        const float ScreenWidth = 1920, ScreenHeight = 1080;
        public float nearClipPlane = 0.3f, fieldOfView = 60f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    var cam = (Camera)o;
                    if (cam.isActiveAndEnabled && cam.gameObject.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        // Pixel coordinates on a 1920x1080 screen (origin bottom left); z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z, w = h * ScreenWidth / ScreenHeight;
            if (p.z == 0) return new Vector3(0, 0, 0);
            return new Vector3((p.x / w + 1) * 0.5f * ScreenWidth, (p.y / h + 1) * 0.5f * ScreenHeight, p.z);
        }
    }
}
