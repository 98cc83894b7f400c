// Stand-in for Unity's 2D physics: box/circle colliders as world AABBs, velocity moves blocked by solids, trigger messages, casts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask, useDepth, useNormalAngle;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask m) { layerMask = m; useLayerMask = true; }
        internal bool Accepts(Collider2D c) =>
            (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody2D rigidbody => collider?.attachedRigidbody;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public struct ColliderDistance2D
    {
        public bool isOverlapped { get; internal set; }
        public bool isValid { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public RigidbodySleepMode2D sleepMode { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public bool simulated { get; set; } = true;
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        /// <summary>
        /// The transform is set at once in this stub, unlike Unity, which moves the body during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
        internal Collider2D[] Colliders() => Physics2D.All().Where(c => c.attachedRigidbody == this).ToArray();

        public int Cast(Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            var own = Colliders();
            var hits = new List<RaycastHit2D>();
            foreach (var c in own.Where(c => !c.isTrigger))
                hits.AddRange(Physics2D.Sweep(c.bounds, direction, distance, filter, x => x.attachedRigidbody != this && !Physics2D.Ignored(c, x)));
            return Physics2D.Fill(hits.GroupBy(h => h.collider).Select(g => g.OrderBy(h => h.distance).First()), results);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public bool usedByEffector { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal Vector2 Centre => (Vector2)transform.position + new Vector2(offset.x * transform.lossyScale.x, offset.y * transform.lossyScale.y);
        public abstract Bounds bounds { get; }
        internal bool Active => !destroyed && enabledFlag && go.activeInHierarchy;

        public int Overlap(ContactFilter2D filter, Collider2D[] results) =>
            Physics2D.Fill(Physics2D.All().Where(c => c != this && filter.Accepts(c) && Physics2D.Overlaps(this, c)), results);
        public int OverlapCollider(ContactFilter2D filter, Collider2D[] results) => Overlap(filter, results);
        public ColliderDistance2D Distance(Collider2D other)
        {
            Bounds a = bounds, b = other.bounds;
            // The result is the larger of the two axis gaps between the bounding boxes, not the
            // exact gap between the shapes as in Unity. Boxes side by side with a 0.5 gap on x and
            // overlapping on y give 0.5.
            float dx = Math.Max(a.min.x - b.max.x, b.min.x - a.max.x), dy = Math.Max(a.min.y - b.max.y, b.min.y - a.max.y);
            return new ColliderDistance2D { isValid = true, isOverlapped = Physics2D.Overlaps(this, other), distance = Math.Max(dx, dy) };
        }
        public bool IsTouching(Collider2D other) => Physics2D.Overlaps(this, other);
        /// <summary>
        /// Only the bounding box is tested, so a point in the corner of a circle's box counts as
        /// inside. Unity tests the real shape.
        /// </summary>
        public bool OverlapPoint(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // Rotation and edgeRadius are ignored here, unlike Unity, where the box turns with
                // the transform and edgeRadius enlarges it.
                return new Bounds((Vector3)Centre, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        public override Bounds bounds { get { float d = WorldRadius * 2; return new Bounds((Vector3)Centre, new Vector3(d, d, 0)); } }
    }

    public static class Physics2D
    {
        const float Skin = 1e-4f;
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        /// <summary>
        /// Gravity defaults to zero and Simulate never applies it, unlike Unity, where the default
        /// is (0, -9.81) and dynamic bodies accelerate by it times gravityScale.
        /// </summary>
        public static Vector2 gravity { get; set; }

        internal static void ResetState() { ignored.Clear(); touching.Clear(); }
        internal static List<Collider2D> All()
        {
            var list = new List<Collider2D>();
            foreach (var go in Engine.objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components) if (c is Collider2D col && col.Active) list.Add(col);
            return list;
        }
        internal static bool Ignored(Collider2D a, Collider2D b) => ignored.Contains((a, b)) || ignored.Contains((b, a));

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float r = ca.WorldRadius + cb.WorldRadius - Skin;
                return r > 0 && (ca.Centre - cb.Centre).sqrMagnitude < r * r;
            }
            if (a is CircleCollider2D c1) return CircleBox(c1, b.bounds);
            if (b is CircleCollider2D c2) return CircleBox(c2, a.bounds);
            return BoxBox(a.bounds, b.bounds);
        }
        static bool BoxBox(Bounds a, Bounds b) =>
            a.min.x < b.max.x - Skin && b.min.x < a.max.x - Skin && a.min.y < b.max.y - Skin && b.min.y < a.max.y - Skin;
        static bool CircleBox(CircleCollider2D c, Bounds b)
        {
            Vector2 p = c.Centre;
            float nx = Mathf.Clamp(p.x, b.min.x, b.max.x), ny = Mathf.Clamp(p.y, b.min.y, b.max.y);
            float r = c.WorldRadius - Skin;
            return r > 0 && (p - new Vector2(nx, ny)).sqrMagnitude < r * r;
        }

        internal static int Fill<T>(IEnumerable<T> items, T[] results)
        {
            int n = 0;
            foreach (var x in items) { if (n >= results.Length) break; results[n++] = x; }
            return n;
        }

        // Moves each simulated body by its velocity, one axis at a time, undoing an axis that runs into a new solid.
        internal static void Simulate(float dt)
        {
            var all = All();
            foreach (var go in Engine.objects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var rb in go.components.OfType<Rigidbody2D>().ToList())
                {
                    if (rb.destroyed || !rb.simulated || rb.bodyType == RigidbodyType2D.Static || rb.linearVelocity == Vector2.zero) continue;
                    // Only linear velocity moves a body here, unlike Unity, which also turns
                    // bodies by angularVelocity and resolves contacts.
                    Vector2 v = rb.linearVelocity * dt;
                    if (rb.bodyType == RigidbodyType2D.Kinematic) { rb.transform.position += (Vector3)v; continue; }
                    var own = all.Where(c => !c.isTrigger && c.attachedRigidbody == rb).ToList();
                    var others = all.Where(c => !c.isTrigger && c.attachedRigidbody != rb).ToList();
                    MoveAxis(rb, new Vector3(v.x, 0, 0), own, others);
                    MoveAxis(rb, new Vector3(0, v.y, 0), own, others);
                }
            }
            Triggers();
        }

        static void MoveAxis(Rigidbody2D rb, Vector3 d, List<Collider2D> own, List<Collider2D> others)
        {
            if (d == Vector3.zero) return;
            var before = new HashSet<(Collider2D, Collider2D)>();
            foreach (var a in own) foreach (var b in others) if (Overlaps(a, b)) before.Add((a, b));
            rb.transform.position += d;
            foreach (var a in own)
                foreach (var b in others)
                    if (!before.Contains((a, b)) && !Ignored(a, b) && Overlaps(a, b)) { rb.transform.position -= d; return; }
        }

        static void Triggers()
        {
            var all = All();
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (var t in all.Where(c => c.isTrigger))
                foreach (var s in all.Where(c => !c.isTrigger))
                    if (t.go != s.go && !Ignored(t, s) && Overlaps(t, s)) now.Add((t, s));
            var prev = touching;
            touching = now;
            // Only enter and stay messages are sent, and only between a trigger and a non-trigger.
            // Unity also sends OnTriggerExit2D when a pair separates and sends collision messages
            // between solids.
            foreach (var (t, s) in now)
            {
                if (!t.Active || !s.Active) continue;
                if (!prev.Contains((t, s))) { Notify(t, s, "OnTriggerEnter2D"); Notify(s, t, "OnTriggerEnter2D"); }
                if (!t.Active || !s.Active) continue;
                Notify(t, s, "OnTriggerStay2D"); Notify(s, t, "OnTriggerStay2D");
            }
        }

        static void Notify(Collider2D self, Collider2D other, string msg)
        {
            if (!self.Active) return;
            var targets = new List<GameObject> { self.go };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.go != self.go) targets.Add(rb.go);
            foreach (var g in targets)
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                    if (!mb.destroyed && mb.awoken) Engine.Send(mb, msg, other);
        }

        public static void SyncTransforms() { }
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore) ignored.Add((a, b)); else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }
        public static bool GetIgnoreCollision(Collider2D a, Collider2D b) => Ignored(a, b);

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle)
        {
            // The angle argument is ignored, so the box is never rotated as it is in Unity.
            var box = new Bounds(point, size);
            return All().Where(c => (queriesHitTriggers || !c.isTrigger) && (c is CircleCollider2D cc ? CircleBox(cc, box) : BoxBox(box, c.bounds))).ToArray();
        }
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle) => OverlapBoxAll(point, size, angle).FirstOrDefault();

        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Fill(Sweep(new Bounds(origin, size), direction, distance, filter, c => true), results);

        // Sweeps an AABB along dir (slab test against each collider's AABB grown by the box); nearest first.
        internal static List<RaycastHit2D> Sweep(Bounds box, Vector2 dir, float distance, ContactFilter2D filter, Func<Collider2D, bool> keep)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 d = dir.normalized;
            Vector2 o = box.center;
            foreach (var c in All())
            {
                if (!filter.Accepts(c) || !keep(c)) continue;
                Bounds b = c.bounds;
                Vector2 mn = (Vector2)b.min - (Vector2)box.extents, mx = (Vector2)b.max + (Vector2)box.extents;
                float tMin = 0, tMax = distance; Vector2 n = -d; bool ok = true;
                for (int axis = 0; axis < 2 && ok; axis++)
                {
                    float p = axis == 0 ? o.x : o.y, v = axis == 0 ? d.x : d.y, lo = axis == 0 ? mn.x : mn.y, hi = axis == 0 ? mx.x : mx.y;
                    if (Math.Abs(v) < 1e-8f) { if (p <= lo + Skin || p >= hi - Skin) ok = false; continue; }
                    float t1 = (lo - p) / v, t2 = (hi - p) / v;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tMin) { tMin = t1; n = axis == 0 ? new Vector2(-Math.Sign(v), 0) : new Vector2(0, -Math.Sign(v)); }
                    tMax = Math.Min(tMax, t2);
                    if (tMin > tMax - Skin) ok = false;
                }
                if (!ok) continue;
                // The hit point is the centre of the swept box at contact, not the contact point
                // on the collider's surface as in Unity.
                hits.Add(new RaycastHit2D { collider = c, normal = n, distance = tMin, fraction = float.IsInfinity(distance) ? 0 : tMin / Math.Max(distance, 1e-6f), centroid = o + d * tMin, point = o + d * tMin });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }
    }
}
