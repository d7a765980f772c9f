// Stand-in for the Unity engine (UnityEngine): Resources.Load, reading the stand-in's plain-text prefab format.
//
// Prefab format (Resources/<path>.prefab), one object a line, two spaces of indent a level; # comments:
//   base=Prefabs/UI/Popup          optional first line: a variant of that prefab (see below)
//   Root | Comp field=value ...    after the name, components follow, each after " | ": a type name (simple or
//     "a b" | Text text="x y"      full) and field=value pairs; names/values with spaces are "quoted"
// The root object takes the file's name (the root line's name is only a label). Values, by the field's or
// property's type (private and inherited too): string, number, bool, enum member name, Vector2/Vector3 x,y[,z];
// Sprite/AudioClip: a blank one of that name; GameObject/Transform/component: a path below the root ("." the root).
// EventTrigger keys are EventTriggerType names (PointerDown=path:Component.Method,...).
// GameObject/Transform entries set the object itself: active= tag= layer= pos=x,y,z scale=x,y,z (local).
// Variant: a copy of the base; a line naming an existing child changes it; a component type the object has gets
// the fields set, one derived from (or base of) one of its components replaces it; other lines add objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine;

public static class Resources
{
    static readonly Dictionary<string, GameObject> cache = new();
    internal static bool loadingTemplate;

    public static Object Load(string path) => Load(path, typeof(Object));
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    public static Object Load(string path, Type systemTypeInstance)
    {
        var go = LoadTemplate(path);
        var type = systemTypeInstance;
        if (go == null || type == typeof(Object) || type == typeof(GameObject)) return go;
        // A Sprite comes from the Image or SpriteRenderer on a prefab file here, not from an image
        // asset as in Unity.
        if (type == typeof(Sprite))
        {
            var img = go.GetComponent<Image>();
            if (img != null && img.sprite != null) return img.sprite;
            return go.GetComponent<SpriteRenderer>()?.sprite;
        }
        // An AudioClip likewise comes from an AudioSource; any other type, such as TextAsset,
        // gives null in this stub, while Unity returns an asset of that type found at the path.
        return type == typeof(AudioClip) ? go.GetComponent<AudioSource>()?.clip : null;
    }
    internal static void ClearCache() => cache.Clear();

    internal static GameObject LoadTemplate(string path)
    {
        path = path.Replace('\\', '/').Trim().TrimStart('/');
        if (cache.TryGetValue(path, out var go)) return go;
        // Game.csproj copies Resources/** to the output folder.
        var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
        // A missing asset logs a warning in this stub, while Unity's Resources.Load just returns
        // null.
        if (!File.Exists(file)) { Debug.LogWarning("Resources.Load: no asset at " + path); return null; }
        bool was = loadingTemplate;
        loadingTemplate = true;
        try
        {
            go = new PrefabReader(path, file).Build();
            cache[path] = go;
            return go;
        }
        catch (Exception e)
        {
            Debug.LogError("Resources.Load: " + e.Message);
            return null;
        }
        finally { loadingTemplate = was; }
    }
}

internal sealed class PrefabReader
{
    sealed class Node
    {
        public string name;
        public List<(string type, List<(string key, string value)> args, int line)> specs = new();
        public List<Node> children = new();
        public GameObject go;
    }

    readonly string path, file;
    string basePath;
    Node rootNode;
    GameObject rootGo;
    int lineNo;
    readonly HashSet<GameObject> fromBase = new();
    readonly Dictionary<object, object> replaced = new(ReferenceEqualityComparer.Instance);
    readonly List<(object target, string key, string value, int line)> sets = new();

    internal PrefabReader(string path, string file) { this.path = path; this.file = file; }

    Exception Error(string msg, int line = -1) => new FormatException(file + ":" + (line < 0 ? lineNo : line) + ": " + msg);

    internal GameObject Build()
    {
        Parse();
        if (rootNode == null) throw Error("no objects", 1);
        if (basePath != null)
        {
            var b = Resources.LoadTemplate(basePath) ?? throw Error("base prefab " + basePath + " not found", 1);
            rootGo = Cloner.CloneTemplate(b);
            var all = new List<GameObject>();
            rootGo.CollectTree(all);
            foreach (var g in all) fromBase.Add(g);
        }
        else rootGo = new GameObject("", false);
        rootGo.name = Path.GetFileName(path);
        rootNode.go = rootGo;
        Create(rootNode);
        if (replaced.Count > 0)
        {
            var all = new List<GameObject>();
            rootGo.CollectTree(all);
            foreach (var g in all) foreach (var c in g.comps) Cloner.CopyFields(c, c, o => replaced.TryGetValue(o, out var n) ? n : o);
        }
        foreach (var (target, key, value, line) in sets)
        {
            lineNo = line;
            try { Set(target, key, value); }
            catch (FormatException) { throw; }
            catch (Exception e) { throw Error(key + "=" + value + ": " + e.Message); }
        }
        return rootGo;
    }

    void Parse()
    {
        var stack = new List<Node>();
        foreach (var raw in File.ReadAllLines(file))
        {
            lineNo++;
            var line = raw.TrimEnd();
            var text = line.TrimStart(' ');
            if (text.Length == 0 || text.StartsWith("#")) continue;
            int indent = line.Length - text.Length;
            if (indent % 2 != 0 || text.StartsWith("\t")) throw Error("indent by two spaces a level");
            int depth = indent / 2;
            if (rootNode == null && basePath == null && text.StartsWith("base="))
            {
                basePath = Unquote(text.Substring(5).Trim());
                continue;
            }
            var tokens = Split(text, ' ').FindAll(x => x.Length > 0);
            var node = new Node { name = Unquote(tokens[0]) };
            int i = 1;
            while (i < tokens.Count)
            {
                if (tokens[i] != "|") throw Error("expected | before " + tokens[i]);
                if (++i >= tokens.Count) throw Error("component type missing after |");
                var spec = (type: tokens[i++], args: new List<(string, string)>(), line: lineNo);
                for (; i < tokens.Count && tokens[i] != "|"; i++)
                {
                    int eq = tokens[i].IndexOf('=');
                    if (eq <= 0) throw Error("expected field=value, got " + tokens[i]);
                    spec.args.Add((tokens[i].Substring(0, eq), tokens[i].Substring(eq + 1)));
                }
                node.specs.Add(spec);
            }
            if (depth == 0)
            {
                if (rootNode != null) throw Error("a prefab has one root object");
                rootNode = node;
            }
            else
            {
                if (depth > stack.Count) throw Error("indented too far");
                stack[depth - 1].children.Add(node);
            }
            if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
            stack.Add(node);
        }
    }

    // Splits on sep outside quotes; quotes stay in the parts (values are unquoted once their type is known).
    static List<string> Split(string s, char sep)
    {
        var list = new List<string>();
        var sb = new StringBuilder();
        bool q = false;
        foreach (char c in s)
        {
            if (c == '"') q = !q;
            if (c == sep && !q) { list.Add(sb.ToString()); sb.Clear(); } else sb.Append(c);
        }
        list.Add(sb.ToString());
        return list;
    }

    static string Unquote(string s)
    {
        s = s.Trim();
        return s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;
    }

    void Create(Node node)
    {
        var go = node.go;
        bool merging = fromBase.Contains(go);
        foreach (var (type, args, line) in node.specs)
        {
            lineNo = line;
            object target;
            if (type == "GameObject" || type == "Transform") target = go;
            else
            {
                var t = FindType(type) ?? throw Error("unknown component type " + type);
                Component c = merging ? go.comps.FirstOrDefault(x => x.GetType() == t) : null;
                if (c == null && merging)
                {
                    var old = go.comps.FirstOrDefault(x => x is MonoBehaviour && (x.GetType().IsSubclassOf(t) || t.IsSubclassOf(x.GetType())));
                    if (old != null)
                    {
                        int index = go.comps.IndexOf(old);
                        c = go.AddComponent(t);
                        go.comps.Remove(c);
                        go.comps[index] = c;
                        Cloner.CopyFields(old, c, o => o);
                        old.destroyed = true;
                        replaced[old] = c;
                    }
                }
                target = c ?? go.AddComponent(t) ?? throw Error("cannot add " + type);
            }
            foreach (var (key, value) in args) sets.Add((target, key, value, line));
        }
        foreach (var child in node.children)
        {
            var existing = merging ? go.transform.Find(child.name) : null;
            if (existing != null && fromBase.Contains(existing.gameObject)) child.go = existing.gameObject;
            else
            {
                child.go = new GameObject(child.name, false);
                child.go.transform.parentT = go.transform;
                go.transform.children.Add(child.go.transform);
            }
            Create(child);
        }
    }

    void Set(object target, string key, string value)
    {
        if (target is GameObject g) { SetObject(g, key, value); return; }
        if (target is EventTrigger et && Enum.TryParse<EventTriggerType>(key, out var id))
        {
            var entry = new EventTrigger.Entry { eventID = id };
            AddCalls(entry.callback, value);
            et.triggers.Add(entry);
            return;
        }
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(key, all | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
            var p = t.GetProperty(key, all | BindingFlags.DeclaredOnly);
            if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
        }
        throw Error(target.GetType().Name + " has no field or property " + key);
    }

    void SetObject(GameObject g, string key, string value)
    {
        var t = g.transform;
        switch (key)
        {
            case "active": g.activeSelfValue = bool.Parse(value); break;
            case "tag": g.tag = Unquote(value); break;
            case "layer": g.layer = int.Parse(value, CultureInfo.InvariantCulture); break;
            case "pos": t.lp = (Vector3)Convert(value, typeof(Vector3)); break;
            case "scale": t.ls = (Vector3)Convert(value, typeof(Vector3)); break;
            default: throw Error("unknown GameObject/Transform property " + key);
        }
    }

    static float[] Floats(string s) => Split(s, ',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();

    object Convert(string raw, Type type)
    {
        var s = Unquote(raw);
        if (type == typeof(string)) return s;
        if (type == typeof(bool)) return bool.Parse(s);
        if (type.IsEnum) return Enum.Parse(type, s, true);
        if (type.IsPrimitive) return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        if (type == typeof(Vector2)) { var f = Floats(s); return new Vector2(f[0], f[1]); }
        if (type == typeof(Vector3)) { var f = Floats(s); return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0); }
        if (type == typeof(Sprite)) return Sprite.Blank(s);
        if (type == typeof(AudioClip)) return new AudioClip { name = s };
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            var g = Resolve(s);
            if (type == typeof(GameObject)) return g;
            return g.GetComponent(type) ?? throw Error("no " + type.Name + " on " + s);
        }
        throw Error("cannot set a value of type " + type.Name);
    }

    GameObject Resolve(string p)
    {
        p = p.Trim();
        if (p == "." || p == "") return rootGo;
        return rootGo.transform.Find(p)?.gameObject ?? throw Error("no object at path " + p);
    }

    // path:Component.Method, comma separated; without "path:" the root.
    void AddCalls(Events.UnityEventBase e, string raw)
    {
        foreach (var item in Split(raw, ','))
        {
            var s = Unquote(item);
            int colon = s.LastIndexOf(':'), dot = s.LastIndexOf('.');
            if (dot <= colon + 1) throw Error("expected path:Component.Method, got " + s);
            var g = Resolve(colon < 0 ? "." : s.Substring(0, colon));
            var typeName = s.Substring(colon + 1, dot - colon - 1);
            var method = s.Substring(dot + 1);
            var type = FindType(typeName) ?? throw Error("unknown component type " + typeName);
            var target = g.GetComponent(type) ?? throw Error("no " + typeName + " on " + s.Substring(0, Math.Max(colon, 0)));
            bool exists = false;
            for (var t = type; t != null && !exists; t = t.BaseType)
                exists = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(m => m.Name == method);
            if (!exists) throw Error(typeName + " has no method " + method);
            e.AddPersistent(target, method);
        }
    }

    static readonly Dictionary<string, Type> types = new();
    static bool gameLoaded;

    // Component types by full or simple name, among all loaded assemblies (the game's Assembly-CSharp included).
    internal static Type FindType(string name)
    {
        lock (types)
        {
            if (types.TryGetValue(name, out var t)) return t;
            if (!gameLoaded) { gameLoaded = true; try { Assembly.Load("Assembly-CSharp"); } catch { } }
            var found = new List<Type>();
            var engine = typeof(Object).Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == engine ? 0 : 1))
            {
                Type[] all;
                try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                foreach (var x in all)
                    if (typeof(Component).IsAssignableFrom(x) && !x.ContainsGenericParameters && (x.FullName == name || x.Name == name))
                        found.Add(x);
            }
            t = found.FirstOrDefault(x => x.FullName == name) ?? found.FirstOrDefault();
            if (found.Count > 1 && t.FullName != name)
                Debug.LogWarning("Prefab type " + name + " is ambiguous (" + string.Join(", ", found.Select(x => x.FullName)) + "); using " + t.FullName);
            if (t != null) types[name] = t;
            return t;
        }
    }
}
