// Stand-in for Unity's 2D physics queries (Physics2D, Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D, ContactFilter2D, RaycastHit2D), answered from the scene's colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode2D { FixedUpdate, Update, Script }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c) => !useLayerMask || (layerMask & (1 << c.gameObject.layer)) != 0;
    }

    public struct RaycastHit2D
    {
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, Vector2 centroid)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.centroid = centroid;
        }

        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Vector2 centroid { get; set; }
        public Collider2D collider => m_Collider;

        /// <summary>The Rigidbody2D's transform when the collider is attached to one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody2D body = m_Collider.attachedRigidbody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    /// <summary>A collider in world space: a box (centre, unit axes, half extents) or a circle (centre, radius).</summary>
    internal struct Shape2D
    {
        public Vector2 c, u, v, h;
        public float r;
        public bool circle;

        public static Shape2D Circle(Vector2 c, float r) => new Shape2D { c = c, u = new Vector2(1, 0), v = new Vector2(0, 1), r = r, circle = true };

        public static Shape2D Box(Vector2 c, Vector2 ex, Vector2 ey)
        {
            float hx = ex.magnitude;
            Vector2 u = hx > 1e-7f ? ex / hx : ey.magnitude > 1e-7f ? new Vector2(ey.y, -ey.x) / ey.magnitude : new Vector2(1, 0);
            Vector2 v = new Vector2(-u.y, u.x);
            return new Shape2D { c = c, u = u, v = v, h = new Vector2(hx, Math.Abs(Vector2.Dot(ey, v))) };
        }

        /// <summary>An axis-aligned box of half size h turned by angle degrees.</summary>
        public static Shape2D Box(Vector2 c, Vector2 h, float angle)
        {
            float a = angle * Mathf.Deg2Rad, cos = Mathf.Cos(a), sin = Mathf.Sin(a);
            return new Shape2D { c = c, u = new Vector2(cos, sin), v = new Vector2(-sin, cos), h = h };
        }

        /// <summary>Half size of the world-space box around the shape.</summary>
        public Vector2 Extents => circle ? new Vector2(r, r)
            : new Vector2(Math.Abs(u.x) * h.x + Math.Abs(v.x) * h.y, Math.Abs(u.y) * h.x + Math.Abs(v.y) * h.y);

        public Vector2 ToLocal(Vector2 p) => new Vector2(Vector2.Dot(p - c, u), Vector2.Dot(p - c, v));
        public Vector2 ToWorld(Vector2 l) => c + u * l.x + v * l.y;
        public Vector2 DirToWorld(Vector2 l) => u * l.x + v * l.y;

        /// <summary>Half extents of this box seen in another box's frame (exact when the frames differ by a multiple of 90 degrees).</summary>
        public Vector2 HalfIn(Shape2D frame)
        {
            if (circle) return Vector2.zero;
            return new Vector2(Math.Abs(Vector2.Dot(u, frame.u)) * h.x + Math.Abs(Vector2.Dot(v, frame.u)) * h.y,
                Math.Abs(Vector2.Dot(u, frame.v)) * h.x + Math.Abs(Vector2.Dot(v, frame.v)) * h.y);
        }
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        static Collider2D() => StandInPlayerLoop.OnReset += all.Clear;

        public Collider2D() { all.Add(this); }

        /// <summary>A transform's local position, rotation and scale, to see whether the world shape moved.</summary>
        struct Pose
        {
            Vector3 p, s;
            Quaternion r;

            public static Pose Of(Transform t) => new Pose { p = t.localPosition, r = t.localRotation, s = t.localScale };

            public bool Matches(Transform t) => p.Equals(t.localPosition) && r.Equals(t.localRotation) && s.Equals(t.localScale);
        }

        Pose[] poses = new Pose[0];
        Shape2D cached;
        Vector2 boxMin, boxMax;
        float z;
        int version, cachedVersion = -1;
        Vector2 colliderOffset;

        public Vector2 offset
        {
            get { return colliderOffset; }
            set
            {
                colliderOffset = value;
                Changed();
            }
        }

        internal void Changed() => version++;

        /// <summary>The world shape from the transform; circles of radius 0 for a bare Collider2D.</summary>
        internal virtual Shape2D WorldShape() => Shape2D.Circle(transform.TransformPoint(offset), 0);

        internal virtual bool Queried => false;

        /// <summary>
        /// Brings the cached world shape up to date (it is rebuilt when the collider or a transform above it
        /// changed) and says whether the collider takes part in queries: enabled, on an active object.
        /// </summary>
        internal bool Sync(bool always)
        {
            bool counts = !destroyed && enabledField && Queried;
            if (!counts && !always) return false;
            bool same = version == cachedVersion;
            int depth = 0;
            for (Transform t = gameObject.transform; t != null; t = t.parent, depth++)
            {
                GameObject g = t.gameObject;
                if (!g.activeSelf || g.isAsset || g.destroyed)
                {
                    counts = false;
                    if (!always) return false;
                }
                if (same && (depth >= poses.Length || !poses[depth].Matches(t))) same = false;
            }
            if (same && depth == poses.Length) return counts;
            if (poses.Length != depth) poses = new Pose[depth];
            depth = 0;
            for (Transform t = gameObject.transform; t != null; t = t.parent) poses[depth++] = Pose.Of(t);
            cached = WorldShape();
            Vector2 e = cached.Extents;
            boxMin = cached.c - e;
            boxMax = cached.c + e;
            z = transform.position.z;
            cachedVersion = version;
            return counts;
        }

        internal Shape2D Shape
        {
            get
            {
                Sync(true);
                return cached;
            }
        }

        internal Shape2D SyncedShape => cached;

        internal float SyncedZ => z;

        internal bool BoxTouches(Vector2 min, Vector2 max) => boxMin.x <= max.x && boxMax.x >= min.x && boxMin.y <= max.y && boxMax.y >= min.y;

        /// <summary>The first Rigidbody2D on this object or above it.</summary>
        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world-space box around the collider (z: the object's z, no depth).</summary>
        public Bounds bounds
        {
            get
            {
                Sync(true);
                return new Bounds(new Vector3(cached.c.x, cached.c.y, z), new Vector3(boxMax.x - boxMin.x, boxMax.y - boxMin.y, 0));
            }
        }

        /// <summary>The nearest point of the collider; the position itself when it is inside.</summary>
        public Vector2 ClosestPoint(Vector2 position) => Physics2D.ClosestPoint(Shape, position);
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 boxSize = new Vector2(1, 1);

        public Vector2 size
        {
            get { return boxSize; }
            set
            {
                boxSize = value;
                Changed();
            }
        }

        internal override bool Queried => true;

        internal override Shape2D WorldShape()
        {
            Transform t = transform;
            Vector2 c = t.TransformPoint(offset);
            Vector2 ex = (Vector2)t.TransformPoint(offset + new Vector2(size.x * 0.5f, 0)) - c;
            Vector2 ey = (Vector2)t.TransformPoint(offset + new Vector2(0, size.y * 0.5f)) - c;
            return Shape2D.Box(c, ex, ey);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        float circleRadius = 0.5f;

        public float radius
        {
            get { return circleRadius; }
            set
            {
                circleRadius = value;
                Changed();
            }
        }

        internal override bool Queried => true;

        internal override Shape2D WorldShape()
        {
            Vector3 s = transform.lossyScale;
            return Shape2D.Circle(transform.TransformPoint(offset), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }

        IEnumerable<Collider2D> Attached() => Physics2D.Live().Where(c => c.attachedRigidbody == this).ToList();

        /// <summary>Casts every collider attached to this body; colliders of this body are not hit.</summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            List<RaycastHit2D> hits = CastHits(direction, contactFilter, distance);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = Mathf.Infinity)
        {
            results.Clear();
            results.AddRange(CastHits(direction, contactFilter, distance));
            return results.Count;
        }

        List<RaycastHit2D> CastHits(Vector2 direction, ContactFilter2D filter, float distance)
        {
            var own = new HashSet<Collider2D>(Attached());
            var best = new Dictionary<Collider2D, RaycastHit2D>();
            foreach (Collider2D mine in own)
            {
                Shape2D caster = mine.Shape;
                foreach (RaycastHit2D hit in Physics2D.CastAll(caster, direction, distance, c => !own.Contains(c) && filter.Accepts(c)))
                {
                    if (!best.TryGetValue(hit.collider, out RaycastHit2D old) || hit.distance < old.distance) best[hit.collider] = hit;
                }
            }
            return best.Values.OrderBy(h => h.distance).ToList();
        }

        /// <summary>The colliders that overlap any collider attached to this body.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            var own = new HashSet<Collider2D>(Attached());
            var found = new List<Collider2D>();
            foreach (Collider2D mine in own)
            {
                Shape2D shape = mine.Shape;
                foreach (Collider2D c in Physics2D.OverlapAll(shape, false, c => !own.Contains(c) && contactFilter.Accepts(c)))
                {
                    if (!found.Contains(c)) found.Add(c);
                }
            }
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }
    }

    /// <summary>
    /// Queries against the active, enabled BoxCollider2D and CircleCollider2D of the scene, at their current
    /// transforms. Boxes turn with their transform's rotation about z. Touching is not overlapping; a cast
    /// that starts inside a collider hits it at distance 0 with the normal opposite to the direction; a shape
    /// cast stops ContactOffset short of touching.
    /// </summary>
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Shape casts (circles, boxes, bodies) stop this far short of touching, as Unity's (Box2D's) shape casts
        /// stop within a small skin of the surface: a body moved to a cast's centroid is not left overlapping what it hit.
        /// </summary>
        const float ContactOffset = 0.01f;

        static Physics2D() => StandInPlayerLoop.OnReset += () => simulationMode = SimulationMode2D.FixedUpdate;

        public static SimulationMode2D simulationMode { get; set; } = SimulationMode2D.FixedUpdate;

        /// <summary>Moves nothing: the game moves its own bodies.</summary>
        public static bool Simulate(float step) => true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(RaycastAll(origin, direction, distance, layerMask));

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => CastAll(Shape2D.Circle(origin, 0), direction, distance, InMask(layerMask)).ToArray();

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => First(LinecastAll(start, end, layerMask));

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => RaycastAll(start, end - start, (end - start).magnitude, layerMask);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(CircleCastAll(origin, radius, direction, distance, layerMask));

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => CastAll(Shape2D.Circle(origin, radius), direction, distance, InMask(layerMask)).ToArray();

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(CastAll(Shape2D.Box(origin, size * 0.5f, angle), direction, distance, InMask(layerMask)));

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
            => OverlapAll(Shape2D.Circle(point, 0), true, InMask(layerMask)).FirstOrDefault();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapAll(Shape2D.Circle(point, radius), false, InMask(layerMask)).ToArray();

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => OverlapAll(Shape2D.Box(point, size * 0.5f, angle), false, InMask(layerMask)).FirstOrDefault();

        static Func<Collider2D, bool> InMask(int mask) => c => (mask & (1 << c.gameObject.layer)) != 0;

        static RaycastHit2D First(List<RaycastHit2D> hits) => hits.Count > 0 ? hits[0] : new RaycastHit2D();

        static RaycastHit2D First(RaycastHit2D[] hits) => hits.Length > 0 ? hits[0] : new RaycastHit2D();

        /// <summary>The colliders that take part in queries now, their shapes brought up to date, in the order they were made.</summary>
        internal static List<Collider2D> Live()
        {
            var live = new List<Collider2D>();
            bool pruned = false;
            foreach (Collider2D c in Collider2D.all)
            {
                if (c.destroyed) pruned = true;
                else if (c.Sync(false)) live.Add(c);
            }
            if (pruned) Collider2D.all.RemoveAll(c => c.destroyed);
            return live;
        }

        /// <summary>Sweeps a caster shape (a point is a circle of radius 0) along direction, nearest hit first.</summary>
        internal static List<RaycastHit2D> CastAll(Shape2D caster, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            Vector2 d = direction.normalized, e = caster.Extents, end = caster.c + d * Math.Min(distance, 1e7f);
            Vector2 min = new Vector2(Math.Min(caster.c.x, end.x), Math.Min(caster.c.y, end.y)) - e;
            Vector2 max = new Vector2(Math.Max(caster.c.x, end.x), Math.Max(caster.c.y, end.y)) + e;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D col in Live())
            {
                if (!col.BoxTouches(min, max) || !accept(col)) continue;
                Shape2D target = col.SyncedShape;
                if (!Sweep(caster, d, target, out float t, out Vector2 n, out bool inside) || t > distance) continue;
                if (!inside && !(caster.circle && caster.r == 0)) t = Math.Max(t - ContactOffset, 0);
                Vector2 centroid = caster.c + d * t;
                hits.Add(new RaycastHit2D(col, inside ? caster.c : ContactPoint(caster, centroid, n, target), n, t, centroid));
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        /// <summary>The colliders that overlap a shape (touching counts only when inclusive), lowest z first.</summary>
        internal static List<Collider2D> OverlapAll(Shape2D shape, bool inclusive, Func<Collider2D, bool> accept)
        {
            Vector2 e = shape.Extents, min = shape.c - e, max = shape.c + e;
            var found = new List<Collider2D>();
            foreach (Collider2D col in Live())
            {
                if (col.BoxTouches(min, max) && accept(col) && Inside(shape, col.SyncedShape, inclusive)) found.Add(col);
            }
            return found.OrderBy(c => c.SyncedZ).ToList();
        }

        /// <summary>
        /// The target grown by the caster (Minkowski sum) as a rounded box: centre, frame, half extents and
        /// corner radius; the caster is then a point at its centre.
        /// </summary>
        static Shape2D Grown(Shape2D caster, Shape2D target)
        {
            if (!target.circle) return new Shape2D { c = target.c, u = target.u, v = target.v, h = target.h + caster.HalfIn(target), r = caster.circle ? caster.r : 0 };
            if (caster.circle) return new Shape2D { c = target.c, u = target.u, v = target.v, r = target.r + caster.r };
            return new Shape2D { c = target.c, u = caster.u, v = caster.v, h = caster.h, r = target.r };
        }

        static bool Inside(Shape2D caster, Shape2D target, bool inclusive)
        {
            Shape2D g = Grown(caster, target);
            Vector2 p = g.ToLocal(caster.c);
            float qx = Math.Abs(p.x) - g.h.x, qy = Math.Abs(p.y) - g.h.y;
            float outside = new Vector2(Math.Max(qx, 0), Math.Max(qy, 0)).magnitude + Math.Min(Math.Max(qx, qy), 0);
            return inclusive ? outside <= g.r : outside < g.r;
        }

        /// <summary>Where the caster moving along unit d first touches the target: distance t and the target's normal there.</summary>
        static bool Sweep(Shape2D caster, Vector2 d, Shape2D target, out float t, out Vector2 normal, out bool inside)
        {
            t = 0;
            normal = -d;
            inside = Inside(caster, target, false);
            if (inside) return true;
            Shape2D g = Grown(caster, target);
            Vector2 p = g.ToLocal(caster.c), dl = new Vector2(Vector2.Dot(d, g.u), Vector2.Dot(d, g.v));
            float best = float.PositiveInfinity;
            Vector2 bestN = Vector2.zero;
            // The rounded box is two crossed boxes and four corner circles; the ray enters the first of them first.
            Consider(RayBox(p, dl, new Vector2(g.h.x + g.r, g.h.y), out Vector2 n1), n1, ref best, ref bestN);
            Consider(RayBox(p, dl, new Vector2(g.h.x, g.h.y + g.r), out Vector2 n2), n2, ref best, ref bestN);
            if (g.r > 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    var corner = new Vector2(i % 2 == 0 ? g.h.x : -g.h.x, i < 2 ? g.h.y : -g.h.y);
                    Consider(RayCircle(p, dl, corner, g.r, out Vector2 n3), n3, ref best, ref bestN);
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            normal = g.DirToWorld(bestN);
            return true;
        }

        static void Consider(float t, Vector2 n, ref float best, ref Vector2 bestN)
        {
            if (t < best)
            {
                best = t;
                bestN = n;
            }
        }

        /// <summary>Entry distance of a ray into a centred box of half size h (grazing does not count), or infinity.</summary>
        static float RayBox(Vector2 p, Vector2 d, Vector2 h, out Vector2 n)
        {
            n = Vector2.zero;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float pi = i == 0 ? p.x : p.y, di = i == 0 ? d.x : d.y, hi = i == 0 ? h.x : h.y;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(pi) >= hi) return float.PositiveInfinity;
                    continue;
                }
                float t1 = (-hi - pi) / di, t2 = (hi - pi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    n = i == 0 ? new Vector2(-Math.Sign(di), 0) : new Vector2(0, -Math.Sign(di));
                }
                far = Math.Min(far, t2);
            }
            if (near >= far || far <= 0 || float.IsNegativeInfinity(near)) return float.PositiveInfinity;
            return Math.Max(near, 0);
        }

        static float RayCircle(Vector2 p, Vector2 d, Vector2 centre, float r, out Vector2 n)
        {
            n = Vector2.zero;
            Vector2 m = p - centre;
            float b = Vector2.Dot(m, d), c = Vector2.Dot(m, m) - r * r;
            if (c > 0 && b > 0) return float.PositiveInfinity;
            float disc = b * b - Vector2.Dot(d, d) * c;
            if (disc <= 0) return float.PositiveInfinity;
            float t = Math.Max((-b - (float)Math.Sqrt(disc)) / Vector2.Dot(d, d), 0);
            n = (p + d * t - centre).normalized;
            return t;
        }

        /// <summary>The point of the target touched by the caster at centroid, with the target's normal n there.</summary>
        static Vector2 ContactPoint(Shape2D caster, Vector2 centroid, Vector2 n, Shape2D target)
        {
            if (target.circle) return target.c + n * target.r;
            if (caster.circle) return centroid - n * caster.r;
            // Box on box: on the touched face, the middle of the part the two boxes share.
            Vector2 pc = target.ToLocal(centroid), e = caster.HalfIn(target), nl = new Vector2(Vector2.Dot(n, target.u), Vector2.Dot(n, target.v));
            if (Math.Abs(nl.x) >= Math.Abs(nl.y))
            {
                float lo = Math.Max(pc.y - e.y, -target.h.y), hi = Math.Min(pc.y + e.y, target.h.y);
                return target.ToWorld(new Vector2(Math.Sign(nl.x) * target.h.x, (lo + hi) / 2));
            }
            float lx = Math.Max(pc.x - e.x, -target.h.x), hx = Math.Min(pc.x + e.x, target.h.x);
            return target.ToWorld(new Vector2((lx + hx) / 2, Math.Sign(nl.y) * target.h.y));
        }

        internal static Vector2 ClosestPoint(Shape2D s, Vector2 p)
        {
            if (s.circle)
            {
                Vector2 off = p - s.c;
                return off.magnitude <= s.r ? p : s.c + off.normalized * s.r;
            }
            Vector2 l = s.ToLocal(p);
            return s.ToWorld(new Vector2(Mathf.Clamp(l.x, -s.h.x, s.h.x), Mathf.Clamp(l.y, -s.h.y, s.h.y)));
        }
    }
}
