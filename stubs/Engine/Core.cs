// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, attributes.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

public class Object
{
    static int lastId;
    internal int id = Interlocked.Increment(ref lastId);
    internal bool destroyed;
    string objName = "";

    public virtual string name { get => objName; set => objName = value; }
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override bool Equals(object o) => o == null ? destroyed : ReferenceEquals(this, o);
    public override int GetHashCode() => id;
    static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
    public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);

    // Clones the whole hierarchy (name + "(Clone)"), then Awake/OnEnable on its active behaviours.
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object => (T)Cloner.Instantiate(original, parent, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, position, rotation);

    // Deferred to the end of the frame, like Unity.
    public static void Destroy(Object obj)
    {
        if (obj != null && !PlayerLoop.destroyQueue.Contains(obj)) PlayerLoop.destroyQueue.Add(obj);
    }
    public static void DontDestroyOnLoad(Object target)
    {
        var g = target as GameObject ?? (target as Component)?.gameObject;
        if (g == null) return;
        var r = g.transform;
        while (r.parentT != null) r = r.parentT;
        r.go.keep = true;
    }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var list = new List<T>();
        PlayerLoop.ForEachActive(g => { if (g is T t) list.Add(t); foreach (var c in g.comps) if (c is T ct && !c.destroyed) list.Add(ct); });
        return list.ToArray();
    }
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool enabledValue = true;
    public bool enabled { get => enabledValue; set { if (enabledValue == value) return; enabledValue = value; EnabledChanged(); } }
    public bool isActiveAndEnabled => enabledValue && go != null && go.activeInHierarchy;
    internal virtual void EnabledChanged() { }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started, live, startQueued;

    internal override void EnabledChanged() => Refresh();

    // Brings the messages up to date with the active/enabled state: Awake once, OnEnable/OnDisable, queue Start.
    internal void Refresh()
    {
        if (destroyed || go == null || !go.inScene || go.destroying) return;
        if (!awoken && go.activeInHierarchy)
        {
            awoken = true;
            PlayerLoop.Send(this, "Awake");
        }
        bool want = awoken && !destroyed && !go.destroying && enabledValue && go.activeInHierarchy;
        if (want && !live)
        {
            live = true;
            PlayerLoop.Send(this, "OnEnable");
            if (!started && !startQueued) { startQueued = true; PlayerLoop.startQueue.Add(this); }
        }
        else if (!want && live)
        {
            live = false;
            PlayerLoop.Send(this, "OnDisable");
        }
    }

    public void Invoke(string methodName, float time) => PlayerLoop.AddTimer(this, methodName, time, -1);
    public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddTimer(this, methodName, time, repeatRate);
    public void CancelInvoke(string methodName) => PlayerLoop.timers.RemoveAll(t => ReferenceEquals(t.owner, this) && t.method == methodName);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new();
    internal bool activeSelfValue = true, inScene, keep, destroying;
    Transform t;

    public Transform transform => t;
    /// <summary>
    /// Any string is accepted here, while Unity throws when a tag is not defined in the Tag
    /// Manager.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    /// <summary>
    /// Any int is stored here, while Unity only accepts layers 0 to 31 and reports an error
    /// otherwise.
    /// </summary>
    public int layer { get; set; }
    public GameObject gameObject => this;

    public GameObject(string name) : this(name, !Resources.loadingTemplate) { }
    internal GameObject(string name, bool scene)
    {
        this.name = name;
        t = new Transform { go = this };
        comps.Add(t);
        inScene = scene;
        if (scene) PlayerLoop.AddRoot(this);
    }

    public bool activeSelf => activeSelfValue;
    public bool activeInHierarchy => activeSelfValue && (t.parentT == null || t.parentT.go.activeInHierarchy);
    public void SetActive(bool value)
    {
        if (activeSelfValue == value) return;
        activeSelfValue = value;
        RefreshTree();
    }

    internal void RefreshTree()
    {
        if (!inScene || destroyed) return;
        foreach (var c in comps.ToArray()) if (c is MonoBehaviour mb) mb.Refresh();
        foreach (var ch in t.children.ToArray()) ch.go.RefreshTree();
    }

    internal void CollectTree(List<GameObject> into)
    {
        into.Add(this);
        foreach (var ch in t.children) ch.go.CollectTree(into);
    }

    // UI components live on RectTransforms: swap the plain Transform for one, keeping its place and values.
    internal void MakeRect()
    {
        if (t is RectTransform) return;
        var r = new RectTransform { go = this, lp = t.lp, lr = t.lr, ls = t.ls, parentT = t.parentT };
        r.children.AddRange(t.children);
        foreach (var ch in r.children) ch.parentT = r;
        if (t.parentT != null) t.parentT.children[t.parentT.children.IndexOf(t)] = r;
        t.destroyed = true;
        comps[0] = r;
        t = r;
    }

    public Component AddComponent(Type type)
    {
        if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
        {
            Debug.LogError("AddComponent: " + type + " is not a component type");
            return null;
        }
        if (type == typeof(Transform)) return t;
        if (type == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type)) MakeRect();
        if (type == typeof(RectTransform)) return t;
        var c = (Component)Activator.CreateInstance(type, true);
        c.go = this;
        comps.Add(c);
        if (c is MonoBehaviour mb) mb.Refresh();
        return c;
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component GetComponent(Type type)
    {
        foreach (var c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
        return null;
    }
    public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default;
    public T[] GetComponents<T>()
    {
        var l = new List<T>();
        foreach (var c in comps) if (!c.destroyed && c is T ct) l.Add(ct);
        return l.ToArray();
    }
    void Collect<T>(bool inactive, List<T> into)
    {
        if (!inactive && !activeInHierarchy) return;
        foreach (var c in comps) if (!c.destroyed && c is T ct) into.Add(ct);
        foreach (var ch in t.children) ch.go.Collect(inactive, into);
    }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(includeInactive, l); return l.ToArray(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }

    // Active scene objects only, by name.
    public static GameObject Find(string name)
    {
        GameObject found = null;
        PlayerLoop.ForEachActive(g => { if (found == null && g.name == name) found = g; });
        return found;
    }
    /// <summary>
    /// An undefined tag gives an empty array in this stub, while Unity throws.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag)
    {
        var l = new List<GameObject>();
        PlayerLoop.ForEachActive(g => { if (g.tag == tag) l.Add(g); });
        return l.ToArray();
    }
}
