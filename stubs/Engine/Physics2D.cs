// Stand-in for the Unity engine (UnityEngine): simple 2D physics (gravity, resting on static colliders, contact messages, raycasts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public Vector2 linearVelocity { get => velocity; set => velocity = value; }
        public float angularVelocity { get; set; }
        public float gravityScale = 1f, mass = 1f, drag, angularDrag = 0.05f;
        public bool simulated = true, freezeRotation;
        public RigidbodyType2D bodyType;
        internal Vector2 force;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += f / mass; else force += f;
        }
        public void MovePosition(Vector2 p) => position = p;
        public void MoveRotation(float angle) => rotation = angle;
        internal bool Dynamic => simulated && bodyType == RigidbodyType2D.Dynamic;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody2D>(); if (rb != null) return rb; }
                return null;
            }
        }
        internal Vector2 Center => transform.TransformPoint(offset);
    }

    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; }

    public struct ContactPoint2D
    {
        public Vector2 point, normal;
        public Collider2D collider, otherCollider;
    }

    public class Collision2D
    {
        public Collider2D collider, otherCollider;
        public Rigidbody2D rigidbody, otherRigidbody;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit2D
    {
        public Vector2 point, normal;
        public float distance, fraction;
        public Collider2D collider;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        public static Vector2 gravity = new Vector2(0, -9.81f);
        const float Skin = 0.01f;
        static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        // World shape of a collider: an axis-aligned box (rotated boxes get their bounding box) or a circle.
        struct Shape
        {
            public Collider2D c;
            public Rigidbody2D rb;
            public Vector2 center, half;
            public float radius;
            public bool circle;
        }

        static Shape MakeShape(Collider2D c)
        {
            var s = new Shape { c = c, rb = c.attachedRigidbody, center = c.Center };
            var sc = c.transform.lossyScale;
            if (c is CircleCollider2D cc)
            {
                s.circle = true;
                s.radius = cc.radius * Mathf.Max(Mathf.Abs(sc.x), Mathf.Abs(sc.y));
                s.half = new Vector2(s.radius, s.radius);
            }
            else
            {
                var size = ((BoxCollider2D)c).size;
                float hx = Mathf.Abs(size.x * sc.x) / 2, hy = Mathf.Abs(size.y * sc.y) / 2;
                float a = c.transform.eulerAngles.z * Mathf.Deg2Rad, co = Mathf.Abs(Mathf.Cos(a)), si = Mathf.Abs(Mathf.Sin(a));
                s.half = new Vector2(co * hx + si * hy, si * hx + co * hy);
            }
            return s;
        }

        static List<Shape> Shapes()
        {
            var list = new List<Shape>();
            PlayerLoop.ForEachActive(g =>
            {
                if (!g.inScene) return;
                foreach (var c in g.comps)
                    if (c is Collider2D col && col.enabled && !col.destroyed)
                    {
                        var s = MakeShape(col);
                        if (s.rb == null || s.rb.simulated) list.Add(s);
                    }
            });
            return list;
        }

        internal static void Simulate(float dt)
        {
            var bodies = new List<Rigidbody2D>();
            PlayerLoop.ForEachActive(g => { foreach (var c in g.comps) if (c is Rigidbody2D rb && rb.simulated && rb.bodyType != RigidbodyType2D.Static) bodies.Add(rb); });
            // Each body keeps its own world motion even when it is the child of another body.
            var starts = new Vector3[bodies.Count];
            for (int i = 0; i < bodies.Count; i++) starts[i] = bodies[i].transform.position;
            var moved = new Dictionary<Rigidbody2D, float>();
            for (int i = 0; i < bodies.Count; i++)
            {
                var b = bodies[i];
                if (b.bodyType == RigidbodyType2D.Dynamic)
                    b.velocity = (b.velocity + (gravity * b.gravityScale + b.force / b.mass) * dt) / (1 + b.drag * dt);
                b.force = Vector2.zero;
                var d = b.velocity * dt;
                b.transform.position = starts[i] + new Vector3(d.x, d.y, 0);
                if (!b.freezeRotation && b.angularVelocity != 0) b.transform.Rotate(0, 0, b.angularVelocity * dt);
                moved[b] = d.y;
            }

            // A dynamic body that comes down onto a solid collider without a Rigidbody2D rests on top of it.
            var shapes = Shapes();
            bool pushed = false;
            foreach (var b in bodies)
            {
                if (!b.Dynamic) continue;
                float pen = 0;
                foreach (var a in shapes)
                {
                    if (a.rb != b || a.c.isTrigger) continue;
                    foreach (var s in shapes)
                        if (s.rb == null && !s.c.isTrigger) pen = Mathf.Max(pen, UpPenetration(a, s, moved[b]));
                }
                if (pen <= 0) continue;
                pushed = true;
                b.transform.position += new Vector3(0, pen, 0);
                var v = b.velocity;
                if (v.y < 0) v.y = 0;
                v.x = Mathf.MoveTowards(v.x, 0, 0.4f * -gravity.y * b.gravityScale * dt);
                b.velocity = v;
                b.angularVelocity = 0;
            }

            // New contacts: OnTriggerEnter2D / OnCollisionEnter2D on both sides, once until they separate.
            if (pushed) shapes = Shapes();
            var now = new HashSet<(int, int)>();
            var enters = new List<(Shape, Shape, bool)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    Shape a = shapes[i], b = shapes[j];
                    if (a.rb == null && b.rb == null || a.rb != null && a.rb == b.rb) continue;
                    bool trig = a.c.isTrigger || b.c.isTrigger;
                    if (!trig && !(a.rb != null && a.rb.Dynamic || b.rb != null && b.rb.Dynamic)) continue;
                    if (!Touching(a, b)) continue;
                    var key = a.c.id < b.c.id ? (a.c.id, b.c.id) : (b.c.id, a.c.id);
                    now.Add(key);
                    if (!contacts.Contains(key)) enters.Add((a, b, trig));
                }
            contacts = now;
            foreach (var (a, b, trig) in enters)
            {
                if (trig) { Notify(a, "OnTriggerEnter2D", b.c); Notify(b, "OnTriggerEnter2D", a.c); }
                else { Notify(a, "OnCollisionEnter2D", MakeCollision(a, b)); Notify(b, "OnCollisionEnter2D", MakeCollision(b, a)); }
            }
        }

        static float UpPenetration(Shape a, Shape s, float dy)
        {
            float dx = a.center.x - s.center.x, top;
            if (s.circle)
            {
                if (Mathf.Abs(dx) >= s.radius) return 0;
                top = s.center.y + Mathf.Sqrt(s.radius * s.radius - dx * dx);
            }
            else
            {
                if (Mathf.Abs(dx) >= a.half.x + s.half.x) return 0;
                top = s.center.y + s.half.y;
            }
            float bottom = a.center.y - a.half.y;
            float pen = top - bottom;
            // Only from above: it was above the top before this step, or its centre still is.
            bool fromAbove = bottom - dy >= top - 0.05f || a.center.y >= top;
            return pen > 0 && fromAbove ? pen : 0;
        }

        static bool Touching(Shape a, Shape b)
        {
            if (a.circle && b.circle) return (a.center - b.center).magnitude <= a.radius + b.radius + Skin;
            if (!a.circle && !b.circle)
                return Mathf.Abs(a.center.x - b.center.x) <= a.half.x + b.half.x + Skin && Mathf.Abs(a.center.y - b.center.y) <= a.half.y + b.half.y + Skin;
            Shape box = a.circle ? b : a, circ = a.circle ? a : b;
            var p = new Vector2(Mathf.Clamp(circ.center.x, box.center.x - box.half.x, box.center.x + box.half.x),
                                Mathf.Clamp(circ.center.y, box.center.y - box.half.y, box.center.y + box.half.y));
            return (p - circ.center).magnitude <= circ.radius + Skin;
        }

        static Collision2D MakeCollision(Shape self, Shape other)
        {
            Vector2 va = self.rb != null ? self.rb.velocity : Vector2.zero, vb = other.rb != null ? other.rb.velocity : Vector2.zero;
            var n = (self.center - other.center).normalized;
            return new Collision2D
            {
                collider = other.c, otherCollider = self.c, rigidbody = other.rb, otherRigidbody = self.rb, relativeVelocity = vb - va,
                contacts = new[] { new ContactPoint2D { point = (self.center + other.center) / 2, normal = n, collider = other.c, otherCollider = self.c } }
            };
        }

        // The collider's own object and, as in Unity, the object that holds its Rigidbody2D.
        static void Notify(Shape s, string message, object arg)
        {
            var targets = new List<GameObject> { s.c.gameObject };
            if (s.rb != null && s.rb.gameObject != s.c.gameObject) targets.Add(s.rb.gameObject);
            foreach (var g in targets)
                foreach (var c in g.comps.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) PlayerLoop.Send(mb, message, arg);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            var dir = direction.normalized;
            if (dir == Vector2.zero) return best;
            float bestT = float.PositiveInfinity;
            foreach (var s in Shapes())
            {
                if ((layerMask & (1 << s.c.gameObject.layer)) == 0) continue;
                if (!RayShape(origin, dir, s, out float t, out Vector2 n) || t > distance || t >= bestT) continue;
                bestT = t;
                best = new RaycastHit2D { point = origin + dir * t, normal = n, distance = t, fraction = float.IsInfinity(distance) ? 0 : t / distance, collider = s.c };
            }
            return best;
        }

        static bool RayShape(Vector2 o, Vector2 d, Shape s, out float t, out Vector2 n)
        {
            t = 0; n = -d;
            if (s.circle)
            {
                var m = o - s.center;
                float b = Vector2.Dot(m, d), c = m.sqrMagnitude - s.radius * s.radius;
                if (c <= 0) return true;
                float disc = b * b - c;
                if (b > 0 || disc < 0) return false;
                t = -b - Mathf.Sqrt(disc);
                n = (o + d * t - s.center).normalized;
                return true;
            }
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float lo = s.center[i] - s.half[i], hi = s.center[i] + s.half[i];
                if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < lo || o[i] > hi) return false; continue; }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; n = i == 0 ? new Vector2(-Mathf.Sign(d.x), 0) : new Vector2(0, -Mathf.Sign(d.y)); }
                tmax = Mathf.Min(tmax, t2);
            }
            if (tmin > tmax || tmax < 0) return false;
            if (tmin < 0) { t = 0; n = -d; } else t = tmin;
            return true;
        }

        internal static void ResetAll() { contacts.Clear(); gravity = new Vector2(0, -9.81f); }
    }
}
