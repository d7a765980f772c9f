// Stand-in for the Unity engine (UnityEngine): simple 2D physics (gravity, joined ragdolls, resting on static colliders, contact messages, raycasts).
using System.Collections.Generic;

namespace UnityEngine;

public enum ForceMode2D { Force, Impulse }

public class Rigidbody2D : Component
{
    public Vector2 velocity { get; set; }
    public float gravityScale = 1f, mass = 1f;
    public bool simulated = true, isKinematic;
    internal Vector2 force;
    public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) { if (mode == ForceMode2D.Impulse) velocity += f / mass; else force += f; }
    internal bool Dynamic => simulated && !isKinematic;
}

public abstract class Collider2D : Behaviour
{
    public bool isTrigger;
    public Vector2 offset;
    public Rigidbody2D attachedRigidbody
    {
        get { for (var t = transform; t != null; t = t.parentT) if (t.go.GetComponent<Rigidbody2D>() is Rigidbody2D r) return r; return null; }
    }
}
public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
public class CircleCollider2D : Collider2D { public float radius = 0.5f; }

public class Collision2D
{
    public Collider2D collider, otherCollider;
    public Rigidbody2D rigidbody;
    public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
}

public struct RaycastHit2D
{
    public Vector2 point;
    public Collider2D collider;
}

public static class Physics2D
{
    /// <summary>
    /// Gravity is fixed in this stub, while Unity lets Physics2D.gravity be set.
    /// </summary>
    public static Vector2 gravity { get; } = new Vector2(0, -9.81f);
    static HashSet<(int, int)> contacts = new();

    // A collider in world space: an axis-aligned box (a rotated box gets its bounding box) or a circle.
    struct Shape { public Collider2D c; public Rigidbody2D rb; public Vector2 center, half; public float r; public bool circle; }

    static List<Shape> Shapes()
    {
        var list = new List<Shape>();
        PlayerLoop.ForEachActive(g =>
        {
            foreach (var comp in g.comps)
            {
                if (!(comp is Collider2D c) || !c.enabled || !g.inScene) continue;
                var t = c.transform;
                var s = new Shape { c = c, rb = c.attachedRigidbody, center = t.TransformPoint(c.offset) };
                if (s.rb != null && !s.rb.simulated) continue;
                var sc = t.lossyScale;
                if (c is CircleCollider2D cc)
                {
                    s.circle = true;
                    s.r = cc.radius * Mathf.Max(Mathf.Abs(sc.x), Mathf.Abs(sc.y));
                    s.half = new Vector2(s.r, s.r);
                }
                else
                {
                    var size = ((BoxCollider2D)c).size;
                    float hx = Mathf.Abs(size.x * sc.x) / 2, hy = Mathf.Abs(size.y * sc.y) / 2, a = t.eulerAngles.z * Mathf.Deg2Rad;
                    float co = Mathf.Abs(Mathf.Cos(a)), si = Mathf.Abs(Mathf.Sin(a));
                    s.half = new Vector2(co * hx + si * hy, si * hx + co * hy);
                }
                list.Add(s);
            }
        });
        return list;
    }

    internal static void Simulate(float dt)
    {
        var bodies = new List<Rigidbody2D>();
        PlayerLoop.ForEachActive(g => { foreach (var c in g.comps) if (c is Rigidbody2D rb && rb.simulated && g.inScene) bodies.Add(rb); });
        // As joints hold a ragdoll, a dynamic body moves as one with its outermost dynamic ancestor (the joint's root):
        // the group shares one velocity, from the momentum of its parts.
        var root = new Dictionary<Rigidbody2D, Rigidbody2D>();
        foreach (var b in bodies)
        {
            root[b] = b;
            if (b.Dynamic)
                for (var t = b.transform.parentT; t != null; t = t.parentT)
                    if (t.go.GetComponent<Rigidbody2D>() is Rigidbody2D r && r.Dynamic && bodies.Contains(r)) root[b] = r;
        }
        foreach (var r in new HashSet<Rigidbody2D>(root.Values))
        {
            Vector2 p = Vector2.zero;
            float m = 0;
            foreach (var b in bodies)
                if (root[b] == r)
                {
                    if (!b.isKinematic) b.velocity += (gravity * b.gravityScale + b.force / b.mass) * dt;
                    p += b.velocity * b.mass;
                    m += b.mass;
                }
            if (r.Dynamic) foreach (var b in bodies) if (root[b] == r) b.velocity = p / m;
        }
        // Each body keeps its own world motion, also as the child of another body.
        var starts = bodies.ConvertAll(b => b.transform.position);
        for (int i = 0; i < bodies.Count; i++)
        {
            var b = bodies[i];
            b.force = Vector2.zero;
            b.transform.position = starts[i] + (Vector3)(b.velocity * dt);
        }

        // A dynamic body (or joined group) coming down onto a solid collider without a Rigidbody2D rests on top of it.
        var shapes = Shapes();
        bool pushed = false;
        // This upward push is the only thing that separates colliders here: dynamic bodies pass
        // through one another, and through static colliders met from the side or from below,
        // unlike Unity, which resolves every solid contact.
        foreach (var b in bodies)
        {
            if (!b.Dynamic || root[b] != b) continue;
            float pen = 0;
            foreach (var a in shapes)
                if (a.rb != null && root.TryGetValue(a.rb, out var ar) && ar == b && !a.c.isTrigger)
                    foreach (var s in shapes)
                        if (s.rb == null && !s.c.isTrigger) pen = Mathf.Max(pen, UpPenetration(a, s, b.velocity.y * dt));
            if (pen <= 0) continue;
            pushed = true;
            b.transform.position += new Vector3(0, pen, 0);
            var v = b.velocity;
            v.y = Mathf.Max(v.y, 0);
            v.x = Mathf.MoveTowards(v.x, 0, 0.4f * -gravity.y * b.gravityScale * dt);
            foreach (var g in bodies) if (root[g] == b) g.velocity = v;
        }
        if (pushed) shapes = Shapes();

        // New contacts call OnTriggerEnter2D / OnCollisionEnter2D on both sides, once until they separate.
        var now = new HashSet<(int, int)>();
        var enters = new List<(Shape, Shape)>();
        for (int i = 0; i < shapes.Count; i++)
            for (int j = i + 1; j < shapes.Count; j++)
            {
                Shape a = shapes[i], b = shapes[j];
                if (a.rb == null && b.rb == null || a.rb != null && a.rb == b.rb) continue;
                bool trig = a.c.isTrigger || b.c.isTrigger;
                if (!trig && !(a.rb != null && a.rb.Dynamic || b.rb != null && b.rb.Dynamic) || !Touching(a, b)) continue;
                var key = a.c.id < b.c.id ? (a.c.id, b.c.id) : (b.c.id, a.c.id);
                now.Add(key);
                if (!contacts.Contains(key)) enters.Add((a, b));
            }
        contacts = now;
        // Only enter messages are sent in this stub; no Stay or Exit messages follow while a
        // contact lasts or when it ends, unlike Unity.
        foreach (var (a, b) in enters)
        {
            bool trig = a.c.isTrigger || b.c.isTrigger;
            Notify(a, trig ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trig ? b.c : Hit(a, b));
            Notify(b, trig ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trig ? a.c : Hit(b, a));
        }
    }

    static float UpPenetration(Shape a, Shape s, float dy)
    {
        float dx = a.center.x - s.center.x, top;
        if (s.circle) { if (Mathf.Abs(dx) >= s.r) return 0; top = s.center.y + Mathf.Sqrt(s.r * s.r - dx * dx); }
        else { if (Mathf.Abs(dx) >= a.half.x + s.half.x) return 0; top = s.center.y + s.half.y; }
        float bottom = a.center.y - a.half.y;
        // Only from above: its bottom was above the top before this step, or its centre still is.
        return top > bottom && (bottom - dy >= top - 0.05f || a.center.y >= top) ? top - bottom : 0;
    }

    static bool Touching(Shape a, Shape b)
    {
        const float skin = 0.01f;
        if (a.circle && b.circle) return (a.center - b.center).magnitude <= a.r + b.r + skin;
        if (!a.circle && !b.circle)
            return Mathf.Abs(a.center.x - b.center.x) <= a.half.x + b.half.x + skin && Mathf.Abs(a.center.y - b.center.y) <= a.half.y + b.half.y + skin;
        Shape box = a.circle ? b : a, c = a.circle ? a : b;
        var p = new Vector2(Mathf.Clamp(c.center.x, box.center.x - box.half.x, box.center.x + box.half.x),
                            Mathf.Clamp(c.center.y, box.center.y - box.half.y, box.center.y + box.half.y));
        return (p - c.center).magnitude <= c.r + skin;
    }

    static Collision2D Hit(Shape self, Shape other) => new Collision2D { collider = other.c, otherCollider = self.c, rigidbody = other.rb };

    // The collider's object and, as in Unity, the object holding its Rigidbody2D (disabled scripts too).
    static void Notify(Shape s, string message, object arg)
    {
        var objs = new List<GameObject> { s.c.gameObject };
        if (s.rb != null && s.rb.gameObject != s.c.gameObject) objs.Add(s.rb.gameObject);
        foreach (var g in objs)
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) PlayerLoop.Send(mb, message, arg);
    }

    // A miss has point zero and no collider. Triggers are hit too, as Unity's default.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
    {
        var best = new RaycastHit2D();
        var d = direction.normalized;
        float bestT = distance;
        if (d == Vector2.zero) return best;
        foreach (var s in Shapes())
            if ((layerMask & (1 << s.c.gameObject.layer)) != 0 && RayShape(origin, d, s, out float t) && t <= bestT && (best.collider == null || t < bestT))
            {
                best = new RaycastHit2D { point = origin + d * t, collider = s.c };
                bestT = t;
            }
        return best;
    }

    static bool RayShape(Vector2 o, Vector2 d, Shape s, out float t)
    {
        t = 0;
        if (s.circle)
        {
            var m = o - s.center;
            float b = Vector2.Dot(m, d), c = m.sqrMagnitude - s.r * s.r, disc = b * b - c;
            if (c <= 0) return true;
            if (b > 0 || disc < 0) return false;
            t = -b - Mathf.Sqrt(disc);
            return true;
        }
        float tmin = 0, tmax = float.PositiveInfinity;
        for (int i = 0; i < 2; i++)
        {
            float lo = s.center[i] - s.half[i], hi = s.center[i] + s.half[i];
            if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < lo || o[i] > hi) return false; continue; }
            float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tmin) tmin = t1;
            tmax = Mathf.Min(tmax, t2);
        }
        t = tmin;
        return tmin <= tmax;
    }

    internal static void ResetAll() => contacts.Clear();
}
