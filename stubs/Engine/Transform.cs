// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (2D enough), and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Transforms hold local position, rotation and scale, and derive world values by walking up the
/// parent chain, so the world setters convert through the parent's inverse. Cloner copies a
/// GameObject tree in two passes. CloneNode builds every object and component and records each
/// original-to-copy pair in a reference map. CopyFields then fills the copies' fields, so
/// references inside the tree point at the copies and references outside it stay shared.
/// </summary>
public class Transform : Component
{
    internal Transform parentT;
    internal readonly List<Transform> children = new();
    internal Vector3 lp, ls = Vector3.one;
    internal Quaternion lr = Quaternion.identity;

    public Transform parent => parentT;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    // The world position, rotation and scale stay.
    public void SetParent(Transform p)
    {
        if (p == null) p = null;
        if (ReferenceEquals(p, parentT)) return;
        for (var a = p; a != null; a = a.parentT) if (a == this) { Debug.LogError("SetParent: cannot parent an object to its own child"); return; }
        Vector3 wp = position, wsc = lossyScale;
        Quaternion wr = rotation;
        if (parentT != null) parentT.children.Remove(this); else PlayerLoop.roots.Remove(go);
        parentT = p;
        if (p != null) p.children.Add(this); else if (go.inScene) PlayerLoop.AddRoot(go);
        position = wp;
        rotation = wr;
        var ps = p != null ? p.lossyScale : Vector3.one;
        ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
        go.RefreshTree();
    }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public Transform Find(string path)
    {
        var cur = this;
        foreach (var part in path.Split('/'))
        {
            Transform next = null;
            foreach (var c in cur.children) if (c.go.name == part) { next = c; break; }
            if (next == null) return null;
            cur = next;
        }
        return cur;
    }

    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
    public Vector3 position
    {
        get => parentT == null ? lp : parentT.TransformPoint(lp);
        set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => parentT == null ? lr : parentT.rotation * lr;
        set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
    }
    public Vector3 eulerAngles => rotation.eulerAngles;

    public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
    public Vector3 InverseTransformPoint(Vector3 w)
    {
        var s = lossyScale;
        var v = Quaternion.Inverse(rotation) * (w - position);
        return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
    }
}

public class RectTransform : Transform { public Vector2 sizeDelta = new Vector2(100, 100); }

// Objects that Instantiate copies in its own way (events keep persistent wiring only, trigger entries).
internal interface IInstantiateClone { object CloneFor(Func<object, object> remap); }

internal static class Cloner
{
    internal static Object Instantiate(Object original, Transform parent, Vector3? pos, Quaternion? rot)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        var src = original as GameObject ?? ((Component)original).gameObject;
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var root = CloneTree(src, map);
        root.name = src.name + "(Clone)";
        var t = root.transform;
        bool scene = true;
        if (parent != null) { t.parentT = parent; parent.children.Add(t); scene = parent.go.inScene; }
        SetScene(root, scene);
        if (parent == null) PlayerLoop.AddRoot(root);
        if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
        else if (parent == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
        root.RefreshTree();
        return (Object)map[original];
    }

    // A copy that stays out of the scene (prefab variants build on their base this way).
    internal static GameObject CloneTemplate(GameObject src) => CloneTree(src, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

    static void SetScene(GameObject g, bool scene)
    {
        g.inScene = scene;
        foreach (var c in g.transform.children) SetScene(c.go, scene);
    }

    static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
    {
        var pairs = new List<(Component, Component)>();
        var root = CloneNode(src, map, pairs);
        Func<object, object> remap = o => map.TryGetValue(o, out var m) ? m : o;
        foreach (var (a, b) in pairs) CopyFields(a, b, remap);
        return root;
    }

    static GameObject CloneNode(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
    {
        var g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, activeSelfValue = src.activeSelfValue };
        if (src.transform is RectTransform) g.MakeRect();
        var t = g.transform;
        t.lp = src.transform.lp; t.lr = src.transform.lr; t.ls = src.transform.ls;
        map[src] = g;
        map[src.transform] = t;
        pairs.Add((src.transform, t));
        foreach (var c in src.comps)
        {
            if (c is Transform || c.destroyed) continue;
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            n.go = g;
            g.comps.Add(n);
            map[c] = n;
            pairs.Add((c, n));
        }
        foreach (var ch in src.transform.children)
        {
            var cg = CloneNode(ch.go, map, pairs);
            cg.transform.parentT = t;
            t.children.Add(cg.transform);
        }
        return g;
    }

    static readonly Type[] stopTypes = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(Transform), typeof(object) };

    // Copies the instance fields of src's type and its bases (below the engine's own bookkeeping classes) to dst,
    // remapping references with remap; collections are copied, fields of other class types keep dst's own value.
    internal static void CopyFields(object src, object dst, Func<object, object> remap)
    {
        for (var ty = src.GetType(); ty != null && Array.IndexOf(stopTypes, ty) < 0; ty = ty.BaseType)
            foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Unity copies only serialized fields, but here private fields without
                // SerializeField are copied too. A field of a plain [Serializable] class type
                // keeps the copy's own initial value, where Unity would copy its contents.
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || !ty.IsInstanceOfType(dst)) continue;
                var v = CloneValue(f.GetValue(src), remap, out bool ok);
                if (ok) f.SetValue(dst, v);
            }
        if (src is Behaviour b && dst is Behaviour d) d.enabledValue = b.enabledValue;
    }

    static bool Copyable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(IInstantiateClone).IsAssignableFrom(t);

    static object CloneValue(object v, Func<object, object> remap, out bool ok)
    {
        ok = true;
        switch (v)
        {
            case null: return null;
            case Object o: return remap(o);
            case string _: return v;
            case IInstantiateClone c: return c.CloneFor(remap);
            case Array a when Copyable(a.GetType().GetElementType()):
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), remap, out _), i);
                return na;
            case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)
                              && Copyable(v.GetType().GetGenericArguments()[0]):
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) nl.Add(CloneValue(e, remap, out _));
                return nl;
        }
        if (v.GetType().IsValueType) return v;
        ok = false;
        return null;
    }
}
