// Stand-in for the Unity engine: colliders and Physics queries (ray casts worked out against the colliders'
// shapes: boxes, spheres, mesh triangles, and a convex mesh's hull); no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Vector3 barycentricCoordinate { get; set; }
        /// <summary>
        /// Always zero here, unlike Unity, which fills it with the mesh UV at a MeshCollider hit.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
        public Collider collider => m_Collider;
        public int colliderInstanceID => m_Collider != null ? m_Collider.GetInstanceID() : 0;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            // cast in local space, then bring the hit back to world space
            var toLocal = transform.worldToLocalMatrix;
            var o = toLocal.MultiplyPoint3x4(ray.origin);
            var d = toLocal.MultiplyVector(ray.direction);
            if (!LocalCast(o, d.normalized, out var lp, out var ln, out int tri)) return false;
            var toWorld = transform.localToWorldMatrix;
            var wp = toWorld.MultiplyPoint3x4(lp);
            float dist = Vector3.Dot(wp - ray.origin, ray.direction);
            if (dist < 0f || dist > maxDistance) return false;
            hitInfo = new RaycastHit { m_Collider = this, point = wp, normal = toLocal.transpose.MultiplyVector(ln).normalized, distance = dist, triangleIndex = tri };
            return true;
        }
        internal virtual bool LocalCast(Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal, out int triangle) { point = normal = default; triangle = -1; return false; }

        internal static bool BoxCast(Vector3 center, Vector3 size, Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal)
        {
            point = normal = default;
            var b = new Bounds(center, size);
            if (!b.IntersectRay(new Ray(o, d), out float t)) return false;
            point = o + d * t;
            var rel = point - center; var ext = size * 0.5f;
            int axis = 0; float best = -1f;
            for (int i = 0; i < 3; i++) { float f = ext[i] > 0 ? Math.Abs(rel[i]) / ext[i] : 0; if (f > best) { best = f; axis = i; } }
            var n = Vector3.zero; n[axis] = Math.Sign(rel[axis]); normal = n;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Renderer.WorldBounds(transform, new Bounds(center, size));
        internal override bool LocalCast(Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal, out int triangle) { triangle = -1; return BoxCast(center, size, o, d, out point, out normal); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => Renderer.WorldBounds(transform, new Bounds(center, Vector3.one * radius * 2f));
        internal override bool LocalCast(Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal, out int triangle)
        {
            triangle = -1; point = normal = default;
            var oc = o - center; float b = Vector3.Dot(oc, d), c = oc.sqrMagnitude - radius * radius, disc = b * b - c;
            if (disc < 0f) return false;
            // When the near root lies behind the origin the far root is used, so a ray starting
            // inside the sphere hits its far side, while Unity reports no hit for a ray that
            // starts inside a collider.
            float t = -b - Mathf.Sqrt(disc); if (t < 0f) t = -b + Mathf.Sqrt(disc); if (t < 0f) return false;
            point = o + d * t; normal = (point - center).normalized; return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds { get { var s = Vector3.one * radius * 2f; s[direction] = Math.Max(height, radius * 2f); return Renderer.WorldBounds(transform, new Bounds(center, s)); } }
        /// <summary>
        /// The capsule is cast as the box that encloses it, so rays passing its rounded ends can
        /// hit corners that Unity's true capsule shape misses.
        /// </summary>
        internal override bool LocalCast(Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal, out int triangle)
        { triangle = -1; var s = Vector3.one * radius * 2f; s[direction] = Math.Max(height, radius * 2f); return BoxCast(center, s, o, d, out point, out normal); }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; }
        public override Bounds bounds => sharedMesh != null ? Renderer.WorldBounds(transform, sharedMesh.bounds) : base.bounds;
        internal override bool LocalCast(Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal, out int triangle)
        {
            point = normal = default; triangle = -1;
            if (sharedMesh == null) return false;
            var v = sharedMesh.vertices; var tris = sharedMesh.triangles;
            if (convex) return HullCast(v, o, d, out point, out normal);
            float best = float.MaxValue;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
                var e1 = b - a; var e2 = c - a; var p = Vector3.Cross(d, e2); float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f) continue;
                // This branch is empty, so back faces are hit whatever queriesHitBackfaces says,
                // while Unity skips them when it is false, its default.
                if (det < 0f && !Physics.queriesHitBackfaces && !convex) { }
                float inv = 1f / det; var s = o - a; float u = Vector3.Dot(s, p) * inv; if (u < 0f || u > 1f) continue;
                var q = Vector3.Cross(s, e1); float w = Vector3.Dot(d, q) * inv; if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t >= 0f && t < best) { best = t; point = o + d * t; normal = Vector3.Cross(e1, e2).normalized; triangle = i / 3; }
            }
            return triangle >= 0;
        }

        // A convex collider is the hull of its mesh's vertices, as Unity cooks it (the mesh's own triangles may leave faces
        // open): its faces lie on the planes through three vertices with all the others behind. The ray enters through the
        // last face it crosses inward, if that comes before the first it crosses outward; one starting inside meets nothing.
        static bool HullCast(Vector3[] v, Vector3 o, Vector3 d, out Vector3 point, out Vector3 normal)
        {
            point = normal = default;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < v.Length; i++) for (int j = i + 1; j < v.Length; j++) for (int k = j + 1; k < v.Length; k++)
            {
                var n = Vector3.Cross(v[j] - v[i], v[k] - v[i]).normalized;
                float hi = v.Max(p => Vector3.Dot(n, p - v[i])), lo = v.Min(p => Vector3.Dot(n, p - v[i]));
                if ((hi > 1e-3f && lo < -1e-3f) || hi - lo <= 1e-3f) continue;
                if (hi > 1e-3f) n = -n;
                float along = Vector3.Dot(n, d), t = -Vector3.Dot(n, o - v[i]) / along;
                if (along < 0f && t > enter) { enter = t; normal = n; }
                else if (along > 0f) exit = Math.Min(exit, t);
                else if (along == 0f && Vector3.Dot(n, o - v[i]) > 0f) return false;
            }
            if (enter < 0f || enter > exit) return false;
            point = o + d * enter;
            return true;
        }
    }
    [Flags] public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }

    public class PhysicMaterial : Object { public float dynamicFriction { get; set; } = 0.6f; public float staticFriction { get; set; } = 0.6f; public float bounciness { get; set; } }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// MovePosition and MoveRotation set the transform at once, whereas in Unity the body is
        /// moved during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        /// <summary>
        /// AddForce and AddTorque do nothing, so velocity changes only when set directly, unlike
        /// Unity, where the physics step applies them.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        public void Sleep() { }
        public void WakeUp() { }
        public bool IsSleeping() => false;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        static IEnumerable<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (c.isTrigger && !triggers) || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (c.Raycast(ray, out var hit, maxDistance)) yield return hit;
            }
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(ray, maxDistance, layerMask, q).OrderBy(h => h.distance).ToList();
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(ray, maxDistance, layerMask, q).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var h in Cast(ray, maxDistance, layerMask, q)) { if (n >= results.Length) break; results[n++] = h; }
            return n;
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(start, end - start, (end - start).magnitude, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);
        /// <summary>
        /// The test is against each collider's world axis-aligned bounds rather than its shape, and
        /// the trigger setting is ignored, so colliders and triggers that Unity's shape test leaves
        /// out can be returned.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        /// <summary>
        /// Orientation and the trigger setting are ignored and only axis-aligned bounds are
        /// compared, whereas Unity tests the rotated box against each collider's real shape.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.bounds.Intersects(new Bounds(center, halfExtents * 2f))).ToArray();
        public static void SyncTransforms() { }
        /// <summary>
        /// Simulate does nothing, so stepping by hand moves no bodies, unlike Unity.
        /// </summary>
        public static void Simulate(float step) { }
        /// <summary>
        /// Always reports no overlap with zero distance, whereas Unity computes the separation of
        /// the two shapes.
        /// </summary>
        public static bool ComputePenetration(Collider a, Vector3 pa, Quaternion ra, Collider b, Vector3 pb, Quaternion rb, out Vector3 direction, out float distance) { direction = Vector3.zero; distance = 0; return false; }
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
    }
}
