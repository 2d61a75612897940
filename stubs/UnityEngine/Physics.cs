// Stand-in for the game engine (not the engine itself): colliders as world-aligned boxes and
// capsules, ray and shape queries over a grid of the colliders that never move, rigid bodies
// pushed out of solid colliders, and trigger enter/stay/exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            // The names are fixed in code here, while Unity reads every layer from 6 up from the
            // project's settings. A name not in the table gives -1, as in Unity.
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[3] = "Player";
            names[4] = "Water"; names[5] = "UI"; names[6] = "Emmiter"; names[7] = "Particles"; names[10] = "Entity";
        }
        int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new LayerMask { mask = v };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
    }

    /// <summary>A collider in world space: a box (min, max) or a capsule (segment a-b, radius r; a sphere when a = b).</summary>
    internal struct Shape
    {
        public bool box;
        public Vector3 min, max, a, b;
        public float r;
        public Vector3 Min => box ? min : Vector3.Min(a, b) - Vector3.one * r;
        public Vector3 Max => box ? max : Vector3.Max(a, b) + Vector3.one * r;

        public static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (box) return Vector3.Max(min, Vector3.Min(max, p));
            Vector3 c = Closest(a, b, p), d = p - c;
            float m = d.magnitude;
            return m <= r ? p : c + d / m * r;
        }

        public float Distance(Vector3 p) => (p - ClosestPoint(p)).magnitude;

        /// <summary>The point of segment p-q nearest to this shape (distance to a convex shape is convex along a line).</summary>
        public Vector3 NearestOnSegment(Vector3 p, Vector3 q)
        {
            float lo = 0, hi = 1;
            for (int i = 0; i < 40 && (q - p).sqrMagnitude > 1e-12f; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (Distance(p + (q - p) * m1) <= Distance(p + (q - p) * m2)) hi = m2; else lo = m1;
            }
            return p + (q - p) * ((lo + hi) / 2);
        }

        /// <summary>How far the capsule p-q of radius r reaches into this shape, and the way out.</summary>
        public bool Penetration(Vector3 p, Vector3 q, float radius, out Vector3 push)
        {
            push = Vector3.zero;
            Vector3 s = NearestOnSegment(p, q);
            if (box)
            {
                Vector3 c = ClosestPoint(s), d = s - c;
                float m = d.magnitude;
                if (m > 1e-5f)
                {
                    if (m >= radius) return false;
                    push = d / m * (radius - m);
                    return true;
                }
                // The segment is inside the box: out along the shortest axis.
                push = Shortest(max - s + Vector3.one * radius, s - min + Vector3.one * radius);
                return true;
            }
            Vector3 o = Closest(a, b, s), dd = s - o;
            float dist = dd.magnitude;
            if (dist >= radius + r) return false;
            push = (dist > 1e-5f ? dd / dist : Vector3.up) * (radius + r - dist);
            return true;
        }

        /// <summary>The shortest way out, given how far it is up and down each axis.</summary>
        public static Vector3 Shortest(Vector3 up, Vector3 down)
        {
            Vector3 push = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = Vector3.zero;
                axis[i] = 1;
                if (up[i] < best) { best = up[i]; push = axis * up[i]; }
                if (down[i] < best) { best = down[i]; push = -axis * down[i]; }
            }
            return push;
        }

        public bool Overlaps(Shape other)
        {
            if (!Bounds(other.Min, other.Max)) return false;
            if (box && other.box) return true;
            if (box) return Penetration(other.a, other.b, other.r, out _);
            return other.box ? other.Penetration(a, b, r, out _) : Penetration(other.a, other.b, other.r, out _);
        }

        public bool Bounds(Vector3 lo, Vector3 hi)
        {
            Vector3 mn = Min, mx = Max;
            return mn.x <= hi.x && lo.x <= mx.x && mn.y <= hi.y && lo.y <= mx.y && mn.z <= hi.z && lo.z <= mx.z;
        }

        /// <summary>Distance along the ray to the surface; false if it misses or starts inside.</summary>
        public bool Ray(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
        {
            t = 0;
            normal = Vector3.up;
            if (box)
            {
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (MathF.Abs(d[i]) < 1e-9f)
                    {
                        if (o[i] < min[i] || o[i] > max[i]) return false;
                        continue;
                    }
                    float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; axis = i; }
                    exit = MathF.Min(exit, t2);
                }
                if (enter > exit || enter < 0 || enter > maxDistance) return false;
                t = enter;
                normal = Vector3.zero;
                normal[axis] = d[axis] > 0 ? -1 : 1;
                return true;
            }
            if (Distance(o) <= 0) return false;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            t = -1;
            if (baba > 1e-12f)
            {
                float k2 = baba - bard * bard, k1 = baba * Vector3.Dot(oa, d) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba, h = k1 * k1 - k2 * k0;
                if (h >= 0 && k2 > 1e-12f)
                {
                    float tt = (-k1 - MathF.Sqrt(h)) / k2, y = baoa + tt * bard;
                    if (y > 0 && y < baba) t = tt;
                }
            }
            if (t < 0)
            {
                float best = float.MaxValue;
                foreach (var c in new[] { a, b })
                {
                    Vector3 oc = o - c;
                    float bb = Vector3.Dot(d, oc), h = bb * bb - (Vector3.Dot(oc, oc) - r * r);
                    if (h >= 0 && -bb - MathF.Sqrt(h) >= 0) best = MathF.Min(best, -bb - MathF.Sqrt(h));
                }
                if (best == float.MaxValue) return false;
                t = best;
            }
            if (t > maxDistance) return false;
            Vector3 hit = o + d * t;
            normal = (hit - Closest(a, b, hit)).normalized;
            return true;
        }
    }

    public class Collider : Component
    {
        bool trigger, on = true;
        int cachedStamp = -1, bodyVersion = -1;
        Shape cached;
        Rigidbody body;
        internal int mark;
        public bool isTrigger { get => trigger; set { trigger = value; Physics.Moved(); } }
        public bool enabled { get => on; set { on = value; Physics.Moved(); } }

        internal override void OnAdded() { Physics.colliders.Add(this); Physics.Rebuilt(); }
        internal override void OnRemoved() { Physics.colliders.Remove(this); Physics.Rebuilt(); }

        internal bool Live => on && !destroyed && gameObject.activeInHierarchy;
        protected void Changed() { cachedStamp = -1; Physics.Moved(); }
        internal virtual Shape Compute() => default;

        internal Shape shape
        {
            get
            {
                transform.Refresh();
                if (cachedStamp != transform.stamp) { cached = Compute(); cachedStamp = transform.stamp; }
                return cached;
            }
        }

        /// <summary>attachedRigidbody, kept until a part is added, removed or moved to another parent.</summary>
        internal Rigidbody Body
        {
            get
            {
                if (bodyVersion != Physics.structure) { body = attachedRigidbody; bodyVersion = Physics.structure; }
                return body;
            }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get { var s = shape; return new Bounds((s.Min + s.Max) / 2, s.Max - s.Min); }
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));

        /// <summary>The world box around a local box, turned with the transform.</summary>
        internal static (Vector3 min, Vector3 max) WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            // A turned box is widened to the world-aligned box around it, while Unity's
            // BoxCollider stays an oriented box for contacts and queries. For example, a 1 m cube
            // turned 45° about y spans about 1.41 m in x and z here.
            Vector3 c = t.TransformPoint(center), h = Abs(Vector3.Scale(size, t.lossyScale)) / 2;
            Quaternion q = t.rotation;
            Vector3 ext = Abs(q * new Vector3(h.x, 0, 0)) + Abs(q * new Vector3(0, h.y, 0)) + Abs(q * new Vector3(0, 0, h.z));
            return (c - ext, c + ext);
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one;
        public Vector3 center { get => c; set { c = value; Changed(); } }
        public Vector3 size { get => s; set { s = value; Changed(); } }
        internal override Shape Compute()
        {
            var (min, max) = WorldBox(transform, c, s);
            return new Shape { box = true, min = min, max = max };
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 c;
        float r = 0.5f;
        public Vector3 center { get => c; set { c = value; Changed(); } }
        public float radius { get => r; set { r = value; Changed(); } }
        internal override Shape Compute()
        {
            Vector3 p = transform.TransformPoint(c), s = Abs(transform.lossyScale);
            return new Shape { a = p, b = p, r = r * MathF.Max(s.x, MathF.Max(s.y, s.z)) };
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 c;
        float r = 0.5f, h = 2;
        int dir = 1;
        public Vector3 center { get => c; set { c = value; Changed(); } }
        public float radius { get => r; set { r = value; Changed(); } }
        public float height { get => h; set { h = value; Changed(); } }
        /// <summary>0 x, 1 y, 2 z.</summary>
        public int direction { get => dir; set { dir = value; Changed(); } }
        internal override Shape Compute()
        {
            Vector3 s = Abs(transform.lossyScale), axis = Vector3.zero;
            axis[dir] = 1;
            float radiusScale = MathF.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
            float wr = r * radiusScale, half = MathF.Max(h * s[dir] / 2 - wr, 0);
            Vector3 p = transform.TransformPoint(c), w = (transform.rotation * axis).normalized * half;
            return new Shape { a = p - w, b = p + w, r = wr };
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity, angularVelocity;
        public float angularDamping = 0.05f;
        public bool useGravity = true, isKinematic;
        internal Vector3 force;

        internal override void OnAdded() { Physics.bodies.Add(this); Physics.Rebuilt(); }
        internal override void OnRemoved() { Physics.bodies.Remove(this); Physics.Rebuilt(); }

        /// <summary>
        /// Mass is not modelled and there is no ForceMode argument. Simulate adds force × dt
        /// straight to the velocity, as Unity's default ForceMode.Force would for a body of mass 1.
        /// </summary>
        public void AddForce(Vector3 f) => force += f;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>Friction of every contact, against gravity.</summary>
        const float friction = 0.6f;
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>Colliders of no body (which never move by themselves) by 4 m columns, the rest in a list.</summary>
        const float cell = 4;
        static readonly Dictionary<(int, int), List<Collider>> grid = new Dictionary<(int, int), List<Collider>>();
        static readonly List<Collider> moving = new List<Collider>();
        internal static int structure, placement;
        static int built = -1, marks, loX, hiX, loZ, hiZ;

        internal static void Clear() => touching.Clear();
        /// <summary>A collider or body came or went, or an object changed parent.</summary>
        internal static void Rebuilt() { structure++; placement++; }
        /// <summary>A collider of no body may have moved, changed, or been switched on or off.</summary>
        internal static void Moved() => placement++;

        static (int, int) Cell(float x, float z) => ((int)MathF.Floor(x / cell), (int)MathF.Floor(z / cell));

        static void Build()
        {
            if (built == placement) return;
            grid.Clear();
            moving.Clear();
            (loX, hiX, loZ, hiZ) = (int.MaxValue, int.MinValue, int.MaxValue, int.MinValue);
            foreach (var c in colliders)
            {
                if (!c.Live) continue;
                if (c.Body != null) { moving.Add(c); continue; }
                var s = c.shape;
                var (x0, z0) = Cell(s.Min.x, s.Min.z);
                var (x1, z1) = Cell(s.Max.x, s.Max.z);
                (loX, hiX, loZ, hiZ) = (Math.Min(loX, x0), Math.Max(hiX, x1), Math.Min(loZ, z0), Math.Max(hiZ, z1));
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        if (!grid.TryGetValue((x, z), out var list)) grid[(x, z)] = list = new List<Collider>();
                        list.Add(c);
                    }
            }
            built = placement;
        }

        static bool Usable(Collider c, int layerMask, QueryTriggerInteraction qti) =>
            (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && qti == QueryTriggerInteraction.Ignore) && c.Live;

        /// <summary>The colliders whose columns meet the box min-max, and every collider of a body.</summary>
        static List<Collider> Near(Vector3 min, Vector3 max, int layerMask = -1, QueryTriggerInteraction qti = QueryTriggerInteraction.UseGlobal, bool staticToo = true)
        {
            Build();
            int m = ++marks;
            var found = new List<Collider>();
            if (staticToo)
            {
                var (x0, z0) = Cell(min.x, min.z);
                var (x1, z1) = Cell(max.x, max.z);
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        if (!grid.TryGetValue((x, z), out var list)) continue;
                        foreach (var c in list)
                            if (c.mark != m && (c.mark = m) == m && Usable(c, layerMask, qti)) found.Add(c);
                    }
            }
            foreach (var c in moving)
                if (Usable(c, layerMask, qti)) found.Add(c);
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit found = default;
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            void Test(Collider c)
            {
                if (c.shape.Ray(origin, d, maxDistance, out float t, out Vector3 n) && t < best)
                {
                    best = t;
                    found = new RaycastHit { collider = c, point = origin + d * t, normal = n, distance = t };
                }
            }
            foreach (var c in Near(origin, origin, layerMask, queryTriggerInteraction, false)) Test(c);
            // Walks the columns the ray crosses, nearest first, and stops past the nearest hit.
            int m = ++marks;
            var (x, z) = Cell(origin.x, origin.z);
            int sx = MathF.Sign(d.x), sz = MathF.Sign(d.z);
            float nextX = sx == 0 ? float.MaxValue : ((x + (sx > 0 ? 1 : 0)) * cell - origin.x) / d.x;
            float nextZ = sz == 0 ? float.MaxValue : ((z + (sz > 0 ? 1 : 0)) * cell - origin.z) / d.z;
            float stepX = sx == 0 ? float.MaxValue : cell / MathF.Abs(d.x), stepZ = sz == 0 ? float.MaxValue : cell / MathF.Abs(d.z);
            static bool Past(int v, int lo, int hi, int step) => step > 0 ? v > hi : step < 0 ? v < lo : v < lo || v > hi;
            while (!Past(x, loX, hiX, sx) && !Past(z, loZ, hiZ, sz))
            {
                if (grid.TryGetValue((x, z), out var list))
                    foreach (var c in list)
                        if (c.mark != m && (c.mark = m) == m && Usable(c, layerMask, queryTriggerInteraction)) Test(c);
                float leave = MathF.Min(nextX, nextZ);
                if (best <= leave || leave > maxDistance || leave == float.MaxValue) break;
                if (nextX < nextZ) { x += sx; nextX += stepX; }
                else { z += sz; nextZ += stepZ; }
            }
            hitInfo = found;
            return best != float.MaxValue;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        static int Fill(IEnumerable<Collider> found, Collider[] results)
        {
            int n = 0;
            foreach (var c in found)
            {
                if (n == results.Length) break;
                results[n++] = c;
            }
            return n;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var probe = new Shape { a = position, b = position, r = radius };
            return Fill(Near(probe.Min, probe.Max, layerMask, queryTriggerInteraction).Where(c => c.shape.Overlaps(probe)), results);
        }

        /// <summary>The box is taken as world-aligned.</summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The orientation argument is ignored, while Unity turns the box by it.
            var probe = new Shape { box = true, min = center - Collider.Abs(halfExtents), max = center + Collider.Abs(halfExtents) };
            return Fill(Near(probe.min, probe.max, layerMask, queryTriggerInteraction).Where(c => c.shape.Overlaps(probe)), results);
        }

        /// <summary>Every collider the capsule p1-p2 touches while it moves maxDistance along direction.</summary>
        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = direction.normalized;
            // The sweep is cut off at 1000 m even when maxDistance is infinite, while Unity sweeps
            // the whole distance.
            float step = MathF.Max(radius / 2, 0.01f), reach = MathF.Min(maxDistance, 1000);
            int n = 0;
            Vector3 min = Vector3.Min(point1, point2) - Vector3.one * radius + Vector3.Min(d * reach, Vector3.zero);
            Vector3 max = Vector3.Max(point1, point2) + Vector3.one * radius + Vector3.Max(d * reach, Vector3.zero);
            foreach (var c in Near(min, max, layerMask, queryTriggerInteraction))
            {
                if (n == results.Length) break;
                var s = c.shape;
                if (!s.Bounds(min, max)) continue;
                for (float moved = 0; ; moved = MathF.Min(moved + step, reach))
                {
                    var sweep = new Shape { a = point1 + d * moved, b = point2 + d * moved, r = radius };
                    if (s.Overlaps(sweep))
                    {
                        Vector3 near = sweep.NearestOnSegment(sweep.a, sweep.b);
                        // The normal is always the reverse of the sweep direction, not the surface
                        // normal Unity reports. The distance is found in steps of half the radius
                        // (at least 0.01): for radius 0.5 it lands on a multiple of 0.25 and can
                        // be up to 0.25 past the first contact.
                        results[n++] = new RaycastHit { collider = c, point = s.ClosestPoint(near), normal = -d, distance = moved };
                        break;
                    }
                    if (moved >= reach) break;
                }
            }
            return n;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CapsuleCastNonAlloc(origin, origin, radius, direction, results, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>One fixed step: moves the bodies, pushes them out of fixed and kinematic solid colliders, then sends trigger messages.</summary>
        internal static void Simulate(float dt)
        {
            // Unlike Unity, non-kinematic bodies are never pushed apart from each other, and no
            // OnCollisionEnter, OnCollisionStay or OnCollisionExit messages are sent; only trigger
            // messages go out.
            foreach (var rb in bodies.ToList())
            {
                if (!rb || !rb.gameObject.activeInHierarchy) continue;
                if (rb.isKinematic) { rb.force = Vector3.zero; continue; }
                rb.linearVelocity += (rb.useGravity ? gravity : Vector3.zero) * dt + rb.force * dt;
                rb.force = Vector3.zero;
                rb.transform.position += rb.linearVelocity * dt;
                if (rb.angularVelocity.sqrMagnitude > 1e-8f)
                {
                    rb.transform.rotation = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity) * rb.transform.rotation;
                    rb.angularVelocity *= 1 / (1 + dt * rb.angularDamping);
                }
                for (int pass = 0; pass < 3; pass++) Resolve(rb, dt, pass == 0);
            }
            Triggers();
        }

        static void Resolve(Rigidbody rb, float dt, bool applyFriction)
        {
            var own = rb.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger && c.enabled).ToList();
            foreach (var mine in own)
            {
                foreach (var other in Near(mine.shape.Min, mine.shape.Max))
                {
                    // Bodies are held by fixed and kinematic colliders only, not by each other.
                    if (other.isTrigger || own.Contains(other) || (other.Body != null && !other.Body.isKinematic)) continue;
                    var s = mine.shape;
                    var o = other.shape;
                    if (!o.Bounds(s.Min, s.Max)) continue;
                    Vector3 push;
                    if (!s.box) { if (!o.Penetration(s.a, s.b, s.r, out push)) continue; }
                    else if (!o.box) { if (!s.Penetration(o.a, o.b, o.r, out push)) continue; push = -push; }
                    else push = Shape.Shortest(o.max - s.min, s.max - o.min);
                    rb.transform.position += push;
                    Vector3 n = push.normalized;
                    float into = Vector3.Dot(rb.linearVelocity, n);
                    if (into < 0) rb.linearVelocity -= n * into;
                    if (applyFriction && n.y > 0.7f)
                    {
                        Vector3 flat = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
                        float slow = MathF.Min(flat.magnitude, friction * -gravity.y * dt);
                        rb.linearVelocity -= flat.normalized * slow;
                    }
                }
            }
        }

        static void Triggers()
        {
            var now = new HashSet<(Collider, Collider)>();
            Build();
            foreach (var t in colliders.Where(c => c.isTrigger && c.Live).ToList())
            {
                var ts = t.shape;
                var trb = t.Body;
                // A trigger of no body meets only colliders of a body.
                foreach (var c in Near(ts.Min, ts.Max, staticToo: trb != null))
                {
                    if (c == (object)t || !ts.Overlaps(c.shape)) continue;
                    var crb = c.Body;
                    if (trb == null && crb == null) continue;
                    if (trb != null && trb == crb) continue;
                    now.Add(t.id < c.id ? (t, c) : (c, t));
                }
            }
            foreach (var pair in now) Notify(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
                if (pair.Item1.Live && pair.Item2.Live) Notify(pair, "OnTriggerExit");
            touching = now;
        }

        static void Notify((Collider a, Collider b) pair, string message)
        {
            void To(Collider self, Collider other)
            {
                if (!self.Live || !other.Live) return;
                Engine.SendTo(self.gameObject, message, other);
                var rb = self.attachedRigidbody;
                if (rb && rb.gameObject != self.gameObject) Engine.SendTo(rb.gameObject, message, other);
            }
            To(pair.a, pair.b);
            To(pair.b, pair.a);
        }
    }
}
