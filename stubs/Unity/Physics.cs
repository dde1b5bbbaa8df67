// Stand-in for Unity's physics queries (UnityEngine.Physics, Collider kinds, Rigidbody, RaycastHit): real ray, sphere
// cast and overlap geometry against the sphere, box and capsule colliders of live objects, with layer masks. Nothing
// is simulated: rigid bodies only hold their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, maxDistance, layerMask, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, maxDistance, layerMask, out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CastAll(origin, 0f, direction, maxDistance, layerMask).ToArray();

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, maxDistance, layerMask, out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CastAll(origin, radius, direction, maxDistance, layerMask).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Live(layerMask).FindAll(c => c.DistanceTo(position) <= radius).ToArray();

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Box(center, orientation, halfExtents);
            return Live(layerMask).FindAll(c => c.Overlaps(box)).ToArray();
        }

        // The colliders a query sees: on live active objects, switched on, in the mask. Nothing here makes a trigger
        // collider, so the queries' trigger choice changes nothing.
        private static List<Collider> Live(int layerMask) =>
            Scene.colliders.FindAll(c => c.onEnabled && !c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0);

        private static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f)
            {
                return hits;
            }
            foreach (Collider c in Live(layerMask))
            {
                if (c.Cast(origin, dir, radius, out float distance, out Vector3 normal) && distance <= maxDistance)
                {
                    // The contact is on the shape's surface: the swept sphere's centre minus its radius along the normal.
                    hits.Add(new RaycastHit { collider = c, distance = distance, normal = normal, point = origin + dir * distance - normal * radius });
                }
            }
            // The hits come back nearest first, which Cast relies on when it takes hits[0];
            // RaycastAll and SphereCastAll pass this order on, while Unity leaves the order of
            // their results undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
        {
            List<RaycastHit> hits = CastAll(origin, radius, direction, maxDistance, layerMask);
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        internal static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float r, out float t)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, dir);
            float c = m.sqrMagnitude - r * r;
            t = 0f;
            if (c <= 0f)
            {
                // Unity's casts skip shapes that already contain the start.
                return false;
            }
            float disc = b * b - c;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            t = -b - Mathf.Sqrt(disc);
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }
    }

    // An oriented box in world space: the shape of BoxCollider and of OverlapBox queries.
    internal struct Box
    {
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;

        public Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            this.center = center;
            this.rotation = rotation;
            this.half = half;
        }

        public Vector3 Axis(int i) => rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);

        public Vector3 Closest(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - center);
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return center + rotation * local;
        }

        public float Distance(Vector3 p) => (Closest(p) - p).magnitude;

        // Slab test in the box's frame; an inflated box (for sphere casts) grows each half extent by the radius.
        public bool Ray(Vector3 origin, Vector3 dir, float grow, out float t, out Vector3 normal)
        {
            Quaternion inv = Quaternion.Inverse(rotation);
            Vector3 o = inv * (origin - center);
            Vector3 d = inv * dir;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = 0;
            float sign = 1f;
            t = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                // Growing each half extent by the sphere radius gives a box with square edges and
                // corners, so a sphere cast here can hit near an edge or corner earlier than
                // Unity, or where Unity's rounded sweep would pass by. The normal is always one of
                // the box's face axes.
                float h = half[i] + grow;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -h || o[i] > h) return false;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i];
                float t2 = (h - o[i]) / d[i];
                float near = Mathf.Min(t1, t2);
                if (near > tMin)
                {
                    tMin = near;
                    axis = i;
                    sign = d[i] > 0f ? -1f : 1f;
                }
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
            }
            if (tMin > tMax || tMin < 0f)
            {
                return false;
            }
            t = tMin;
            var n = Vector3.zero;
            n[axis] = sign;
            normal = rotation * n;
            return true;
        }

        // Separating axis test between two oriented boxes.
        public bool Overlaps(Box other)
        {
            var axes = new List<Vector3>();
            for (int i = 0; i < 3; i++)
            {
                axes.Add(Axis(i));
                axes.Add(other.Axis(i));
                for (int j = 0; j < 3; j++)
                {
                    Vector3 cross = Vector3.Cross(Axis(i), other.Axis(j));
                    if (cross.sqrMagnitude > 1e-8f) axes.Add(cross.normalized);
                }
            }
            Vector3 between = other.center - center;
            foreach (Vector3 axis in axes)
            {
                if (Mathf.Abs(Vector3.Dot(between, axis)) > Radius(axis) + other.Radius(axis)) return false;
            }
            return true;
        }

        private float Radius(Vector3 axis) =>
            half.x * Mathf.Abs(Vector3.Dot(Axis(0), axis)) + half.y * Mathf.Abs(Vector3.Dot(Axis(1), axis)) + half.z * Mathf.Abs(Vector3.Dot(Axis(2), axis));
    }

    public class Collider : Component
    {
        public bool enabled
        {
            get => isOn;
            set => SetOn(value);
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            float d = DistanceTo(position);
            return d <= 0f ? position : position + (Centre(position) - position).normalized * d;
        }

        internal virtual Vector3 Center => transform.position;
        internal virtual float DistanceTo(Vector3 p) => (p - Center).magnitude;
        // The point of the shape's core (centre, segment or box) nearest to p: the direction a contact lies in.
        internal virtual Vector3 Centre(Vector3 p) => Center;

        internal virtual bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        // Distance to a box is convex along a segment, so a ternary search finds the nearest approach.
        internal virtual bool Overlaps(Box box) => box.Distance(Center) <= 0f;

        internal static float SegmentToBox(Vector3 a, Vector3 b, Box box)
        {
            float lo = 0f;
            float hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f;
                float m2 = hi - (hi - lo) / 3f;
                if (box.Distance(Vector3.LerpUnclamped(a, b, m1)) < box.Distance(Vector3.LerpUnclamped(a, b, m2))) hi = m2;
                else lo = m1;
            }
            return box.Distance(Vector3.LerpUnclamped(a, b, (lo + hi) / 2f));
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override float DistanceTo(Vector3 p) => Mathf.Max(0f, (p - Center).magnitude - WorldRadius);
        internal override bool Overlaps(Box box) => box.Distance(Center) <= WorldRadius;

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            Vector3 c = Center;
            bool hit = Physics.RaySphere(origin, dir, c, WorldRadius + radius, out distance);
            normal = hit ? (origin + dir * distance - c).normalized : Vector3.zero;
            return hit;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal Box WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Box(Center, transform.rotation, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f);
            }
        }

        internal override Vector3 Center => transform.TransformPoint(center);

        internal override float DistanceTo(Vector3 p) => WorldBox.Distance(p);
        internal override Vector3 Centre(Vector3 p) => WorldBox.Closest(p);
        internal override bool Overlaps(Box box) => WorldBox.Overlaps(box);
        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal) =>
            WorldBox.Ray(origin, dir, radius, out distance, out normal);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // Every capsule here stands along its local Y axis (Unity's default direction).
        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            }
        }

        // The two end points of the core segment, in world space.
        internal void Segment(out Vector3 a, out Vector3 b)
        {
            float along = Mathf.Abs(transform.lossyScale.y);
            float half = Mathf.Max(0f, height * along * 0.5f - WorldRadius);
            Vector3 axis = transform.rotation * Vector3.up;
            Vector3 c = Center;
            a = c - axis * half;
            b = c + axis * half;
        }

        internal override Vector3 Center => transform.TransformPoint(center);

        internal override Vector3 Centre(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b);
            return Physics.ClosestOnSegment(p, a, b);
        }

        internal override float DistanceTo(Vector3 p) => Mathf.Max(0f, (p - Centre(p)).magnitude - WorldRadius);

        internal override bool Overlaps(Box box)
        {
            Segment(out Vector3 a, out Vector3 b);
            return SegmentToBox(a, b, box) <= WorldRadius;
        }

        // A ray against the inflated capsule: the cylinder side between the end points, then the two end spheres.
        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            Segment(out Vector3 a, out Vector3 b);
            float r = WorldRadius + radius;
            distance = 0f;
            normal = Vector3.zero;
            if ((origin - Physics.ClosestOnSegment(origin, a, b)).sqrMagnitude <= r * r)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = axis / len;
                Vector3 m = origin - a;
                Vector3 dPerp = dir - u * Vector3.Dot(dir, u);
                Vector3 mPerp = m - u * Vector3.Dot(m, u);
                float qa = dPerp.sqrMagnitude;
                float qb = 2f * Vector3.Dot(dPerp, mPerp);
                float qc = mPerp.sqrMagnitude - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + dir * t, u);
                    if (t >= 0f && along >= 0f && along <= len)
                    {
                        best = t;
                    }
                }
            }
            if (Physics.RaySphere(origin, dir, a, r, out float ta) && ta < best) best = ta;
            if (Physics.RaySphere(origin, dir, b, r, out float tb) && tb < best) best = tb;
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            distance = best;
            Vector3 p = origin + dir * best;
            normal = (p - Physics.ClosestOnSegment(p, a, b)).normalized;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; }
    }
}
