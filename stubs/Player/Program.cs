// Stand-in for the Unity player: boots the game's start component and drives it from stdin at 30 frames a second.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Every frame advances the game by a fixed 1/30 second, unlike the Unity player, where the
    /// time a frame advances follows the real time between frames.
    /// </summary>
    const float Dt = 1f / 30;
    const string Usage = "commands: click <path> | drag x0 y0 x1 y1 | tap x y | swipe <path> <dx> | wait <seconds> | tree [path] | device <reading> <value> | quit";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.WriteLine("usage: Player <StartComponent> [prefs-file]"); return 2; }
        if (args.Length > 1) PlayerPrefs.FilePath = args[1];
        try { Assembly.Load("Assembly-CSharp"); } catch { }
        var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
            .FirstOrDefault(t => typeof(MonoBehaviour).IsAssignableFrom(t) && (t.FullName == args[0] || t.Name == args[0]));
        if (type == null) { Console.WriteLine("no MonoBehaviour named " + args[0]); return 2; }
        // The game starts from one component on a new, otherwise empty object, unlike the Unity
        // player, which starts by loading the first scene of the build.
        new GameObject(type.Name).AddComponent(type);

        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add(null); }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        long frame = 0;
        IEnumerator action = null;
        while (true)
        {
            // A command that ends gets its last frame before the next command is read.
            bool busy = action != null;
            if (busy && !action.MoveNext()) action = null;
            if (!busy && lines.TryTake(out var line))
            {
                if (line == null || line.Trim() == "quit") { if (line != null) Console.WriteLine("> quit"); break; }
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                    try { action = Run(line.Trim()); }
                    catch (Exception e) { Console.WriteLine("command failed: " + e.Message); }
                    if (action != null && !action.MoveNext()) action = null;
                }
            }
            PlayerLoop.Step(Dt);
            frame++;
            var wait = frame * Dt * 1000 - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
            else if (wait < -1000) { clock.Restart(); frame = 0; }
        }
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    static IEnumerable<Type> Types(Assembly a)
    {
        try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    static float F(string s) => float.Parse(s, Inv);

    // A command runs now, or returns the frames it needs: each MoveNext comes before one frame.
    // Paths are the rest of the line, so they may hold spaces ("Image (0)").
    static IEnumerator Run(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(a[0].Length).Trim();
        switch (a[0])
        {
            case "click" when a.Length >= 2: Click(rest); return null;
            case "drag" when a.Length == 5: return Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4]), 10);
            case "tap" when a.Length == 3: return Drag(F(a[1]), F(a[2]), F(a[1]), F(a[2]), 0);
            case "swipe" when a.Length >= 3: return Swipe(rest.Substring(0, rest.LastIndexOf(' ')).Trim(), F(a[a.Length - 1]));
            case "wait" when a.Length == 2: return Wait(F(a[1]));
            case "tree": Tree(a.Length >= 2 ? rest : null); return null;
            case "device" when a.Length == 3: Device(a[1], a[2]); return null;
        }
        Console.WriteLine(Usage);
        return null;
    }

    static IEnumerator Wait(float seconds)
    {
        for (int i = 1; i < Math.Round(seconds / Dt); i++) yield return null;
    }

    static IEnumerator Drag(float x0, float y0, float x1, float y1, int moves)
    {
        Input.SetMousePosition(new Vector3(x0, y0));
        Input.PressMouse();
        for (int i = 1; i <= moves; i++)
        {
            yield return null;
            Input.SetMousePosition(new Vector3(x0 + (x1 - x0) * i / moves, y0 + (y1 - y0) * i / moves));
        }
        yield return null;
        Input.ReleaseMouse();
    }

    static IEnumerator Swipe(string path, float dx)
    {
        var et = Find<EventTrigger>(path, b => b.isActiveAndEnabled);
        if (et == null) { Console.WriteLine("no active EventTrigger at " + path); yield break; }
        var start = new Vector3(Screen.width / 2f, Screen.height / 2f);
        Input.SetMousePosition(start);
        Input.PressMouse();
        Guard(() => et.OnPointerDown(new PointerEventData()));
        yield return null;
        Input.SetMousePosition(start + new Vector3(dx, 0));
        yield return null;
        Input.ReleaseMouse();
        if (et != null) Guard(() => et.OnPointerUp(new PointerEventData()));
        Console.WriteLine("swiped " + PathOf(et.transform) + " by " + dx.ToString(Inv));
    }

    static void Click(string path)
    {
        var b = Find<Button>(path, x => x.IsInteractable());
        if (b == null) { Console.WriteLine("no active, interactable Button at " + path); return; }
        Console.WriteLine("clicked " + PathOf(b.transform));
        Guard(() => b.onClick.Invoke());
    }

    static void Guard(Action a)
    {
        try { a(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
    }

    static void Device(string reading, string value)
    {
        if (reading == "internetReachability")
        {
            if (!Enum.TryParse<NetworkReachability>(value, out var r)) { Console.WriteLine("values: " + string.Join(", ", Enum.GetNames<NetworkReachability>())); return; }
            Application.internetReachability = r;
        }
        else if (int.TryParse(value, out var v)) AndroidJavaClass.Readings[reading] = v;
        else { Console.WriteLine("device <reading> <int value> | device internetReachability <NetworkReachability>"); return; }
        Console.WriteLine("device " + reading + " = " + value);
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static bool PathEnds(Transform t, string path) { var p = PathOf(t); return p == path || p.EndsWith("/" + path); }

    static IEnumerable<GameObject> ActiveObjects()
    {
        var stack = new Stack<Transform>(SceneRoots().Reverse());
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            if (!t.gameObject.activeSelf) continue;
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    static IEnumerable<Transform> SceneRoots()
    {
        var roots = new List<Transform>();
        foreach (var g in UnityEngine.Object.FindObjectsOfType<GameObject>()) if (g.transform.parent == null) roots.Add(g.transform);
        return roots;
    }

    static T Find<T>(string path, Func<T, bool> ok) where T : Component
        => ActiveObjects().Where(g => PathEnds(g.transform, path)).SelectMany(g => g.GetComponents<T>()).FirstOrDefault(ok);

    static void Tree(string path)
    {
        if (path == null) { foreach (var r in SceneRoots()) Print(r, 0); return; }
        var g = ActiveObjects().FirstOrDefault(x => PathEnds(x.transform, path));
        if (g == null) Console.WriteLine("no active object at " + path); else Print(g.transform, 0);
    }

    static void Print(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf) return;
        var parts = new List<string> { new string(' ', depth * 2) + t.name };
        foreach (var c in t.GetComponents<Component>()) if (Describe(c) is string d) parts.Add(d);
        Console.WriteLine(string.Join("  ", parts));
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1);
    }

    // Text's text, Image's enabled/fill/sprite, Slider's value, Button's interactable; game scripts by name.
    static string Describe(Component c)
    {
        switch (c)
        {
            case Text x: return (x.enabled ? "" : "(off) ") + "\"" + x.text.Replace("\n", "\\n") + "\"";
            case Image x:
                return "Image(" + (x.enabled ? "on" : "off") + (x.fillAmount < 1 ? " fill=" + x.fillAmount.ToString("0.##", Inv) : "")
                    + " sprite=" + (x.overrideSprite != null ? x.overrideSprite.name : "none") + ")";
            case Slider x: return "Slider(" + x.value.ToString("0.###", Inv) + ")";
            case Button x: return x.interactable ? "Button" : "Button(not interactable)";
            case Transform _: return null;
            case MonoBehaviour m when !(m.GetType().Namespace ?? "").StartsWith("UnityEngine"): return "[" + m.GetType().Name + (m.enabled ? "" : " off") + "]";
        }
        return null;
    }
}
