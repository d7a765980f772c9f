// Stand-in for the Unity engine (UnityEngine): the frame loop (PlayerLoop, stand-in only), Time, scenes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Drives the scene: tests call Step directly, the player calls it 30 times a second.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new();
        internal static readonly List<MonoBehaviour> startQueue = new();
        internal static readonly List<Object> destroyQueue = new();
        internal static readonly List<Timer> timers = new();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new();
        static bool started;
        static float fixedAccum;
        static long timerSeq;

        internal sealed class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public float due, rate;
            public long seq;
        }

        internal static void EnsureStarted()
        {
            if (started) return;
            started = true;
            MakeCamera();
        }

        internal static void MakeCamera()
        {
            var g = new GameObject("Main Camera") { tag = "MainCamera" };
            g.transform.localPosition = new Vector3(0, 0, -10);
            g.AddComponent<Camera>();
        }

        internal static void AddRoot(GameObject g)
        {
            EnsureStarted();
            if (!roots.Contains(g)) roots.Add(g);
        }

        // One frame: Start calls, FixedUpdate + physics in fixed steps, Update, timers and tweens, LateUpdate, destroys.
        // Game time (deltaTime, fixed steps, Invoke, tweens) runs at Time.timeScale; Update and LateUpdate run every frame.
        public static void Step(float deltaTime)
        {
            EnsureStarted();
            float dt = deltaTime * Time.timeScale;
            Time.frameDelta = dt;
            Time.time += dt;
            RunStarts();
            fixedAccum += dt;
            float fdt = Time.fixedDeltaTime;
            // Fixed steps per frame have no cap here, so one long Step runs every fixed step it
            // owes, while Unity limits a frame's catch-up by Time.maximumDeltaTime.
            while (fixedAccum >= fdt - 1e-6f)
            {
                fixedAccum -= fdt;
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                Physics2D.Simulate(fdt);
                Time.inFixedStep = false;
            }
            RunStarts();
            Broadcast("Update");
            TickTimers();
            DG.Tweening.DOTween.Tick(dt, deltaTime);
            Broadcast("LateUpdate");
            ProcessDestroys();
            Input.EndFrame();
        }

        // Destroys everything and clears all engine state; the scene then holds only a new "Main Camera".
        public static void Reset()
        {
            for (int i = 0; i < 5 && roots.Count > 0; i++)
                foreach (var g in roots.ToArray()) DestroyNow(g);
            roots.Clear();
            startQueue.Clear();
            destroyQueue.Clear();
            timers.Clear();
            DG.Tweening.DOTween.Clear();
            fixedAccum = 0;
            Time.frameDelta = Time.time = 0;
            Time.timeScale = 1;
            Time.inFixedStep = false;
            Input.ResetAll();
            PlayerPrefs.ResetAll();
            Resources.ClearCache();
            Physics2D.ResetAll();
            AndroidJavaClass.ResetReadings();
            Application.ResetAll();
            started = false;
            EnsureStarted();
        }

        internal static void ForEachActive(Action<GameObject> action)
        {
            EnsureStarted();
            foreach (var r in roots.ToArray()) Walk(r, action);
        }
        static void Walk(GameObject g, Action<GameObject> action)
        {
            if (!g.activeSelfValue || g.destroyed) return;
            action(g);
            foreach (var c in g.transform.children.ToArray()) Walk(c.go, action);
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && startQueue.Count > 0; guard++)
            {
                var batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || !mb.live || mb.started) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            var list = new List<MonoBehaviour>();
            ForEachActive(g => { foreach (var c in g.comps) if (c is MonoBehaviour mb && mb.live && mb.started) list.Add(mb); });
            foreach (var mb in list)
                if (mb.live && !mb.destroyed) Send(mb, message);
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argCount && !mi.ContainsGenericParameters) { m = mi; break; }
            return methods[key] = m;
        }

        // Calls a message by name if the behaviour has it; exceptions are logged, as Unity does.
        internal static bool Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null) return false;
            Call(() => m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null));
            return true;
        }

        internal static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void AddTimer(MonoBehaviour owner, string method, float delay, float rate)
            => timers.Add(new Timer { owner = owner, method = method, due = Time.time + Math.Max(0, delay), rate = rate, seq = ++timerSeq });

        static void TickTimers()
        {
            for (int guard = 0; guard < 10000; guard++)
            {
                Timer next = null;
                foreach (var t in timers)
                    if (t.due <= Time.time && (next == null || t.due < next.due || (t.due == next.due && t.seq < next.seq))) next = t;
                if (next == null) return;
                if (next.rate > 0) next.due += next.rate; else timers.Remove(next);
                if (next.owner.destroyed) { timers.Remove(next); continue; }
                if (!Send(next.owner, next.method))
                {
                    Debug.LogError("Trying to Invoke method: " + next.owner.GetType().Name + "." + next.method + " couldn't be called.");
                    timers.Remove(next);
                }
            }
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100 && destroyQueue.Count > 0; guard++)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g) DestroyGameObject(g);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) { if (mb.live) { mb.live = false; Send(mb, "OnDisable"); } if (mb.awoken) Send(mb, "OnDestroy"); }
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void DestroyGameObject(GameObject g)
        {
            if (g.destroying) return;
            var all = new List<GameObject>();
            g.CollectTree(all);
            foreach (var x in all) x.destroying = true;
            foreach (var x in all)
                foreach (var c in x.comps.ToArray())
                    if (c is MonoBehaviour mb && mb.live) { mb.live = false; Send(mb, "OnDisable"); }
            foreach (var x in all)
                foreach (var c in x.comps.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
            var p = g.transform.parentT;
            if (p != null) p.children.Remove(g.transform); else roots.Remove(g);
            foreach (var x in all)
            {
                x.destroyed = true;
                foreach (var c in x.comps) c.destroyed = true;
            }
        }
    }

    public static class Time
    {
        internal static float frameDelta;
        internal static bool inFixedStep;
        /// <summary>
        /// Time.time moves once per frame, before the fixed steps, so FixedUpdate reads the frame's
        /// time here, whereas Unity returns Time.fixedTime inside FixedUpdate.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        /// <summary>
        /// Fixed at 0.02 and read-only in this stub, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float timeScale { get; set; } = 1;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Destroys every root object not kept by DontDestroyOnLoad at once, then makes the new scene's "Main Camera".
        public static void LoadScene(string sceneName)
        {
            // The scene name is only logged: nothing from that scene is loaded and the old objects
            // go at once, while Unity completes a LoadScene in the next frame.
            Debug.Log("[Scene] LoadScene " + sceneName);
            foreach (var g in PlayerLoop.roots.ToArray()) if (!g.keep) PlayerLoop.DestroyNow(g);
            PlayerLoop.MakeCamera();
        }
    }
}
