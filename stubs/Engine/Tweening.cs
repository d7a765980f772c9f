// Stand-in for DOTween (DG.Tweening): sequences of timed callbacks and Transform tweens, ticked by the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;

public delegate void TweenCallback();

public abstract class Tween
{
    internal float elapsed = -1, duration;
    internal bool killed, independent;
    internal TweenCallback onComplete;
    internal object target;

    // Completing runs it to the end and calls OnComplete.
    public void Kill(bool complete = false)
    {
        if (killed) return;
        if (complete) Advance(float.PositiveInfinity);
        killed = true;
        if (complete) Fire(onComplete);
    }

    // Moves on by dt (a new tween starts at 0); true once finished.
    internal bool Advance(float dt)
    {
        float prev = elapsed;
        elapsed = Math.Max(prev, 0) + Math.Max(dt, 0);
        GoTo(Math.Max(prev, 0), Math.Min(elapsed, duration), prev < 0);
        return elapsed >= duration;
    }
    internal abstract void GoTo(float from, float to, bool first);

    internal static void Fire(TweenCallback cb) { if (cb != null) PlayerLoop.Call(() => cb()); }
}

public sealed class Tweener : Tween
{
    readonly Func<Vector3> getter;
    readonly Action<Vector3> setter;
    readonly Vector3 to;
    Vector3 from;
    internal Tweener(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 to, float duration)
    {
        this.target = target; this.getter = getter; this.setter = setter; this.to = to; this.duration = duration;
    }
    static float OutQuad(float t) => 1 - (1 - t) * (1 - t);
    internal override void GoTo(float a, float b, bool first)
    {
        if (first) from = getter();
        setter(Vector3.Lerp(from, to, duration <= 0 ? 1 : OutQuad(Mathf.Clamp01(b / duration))));
    }
}

public sealed class Sequence : Tween
{
    readonly List<(float at, TweenCallback cb)> callbacks = new();

    public Sequence InsertCallback(float atPosition, TweenCallback callback)
    {
        callbacks.Add((atPosition, callback));
        duration = Math.Max(duration, atPosition);
        return this;
    }

    internal override void GoTo(float a, float b, bool first)
    {
        foreach (var (at, cb) in callbacks.ToArray())
            if ((at > a || first && at >= a) && at <= b && !killed) Fire(cb);
    }
}

public static class DOTween
{
    internal static readonly List<Tween> active = new();

    public static Sequence Sequence() { var s = new Sequence(); active.Add(s); return s; }
    public static int KillAll(bool complete = false)
    {
        var all = active.ToArray();
        active.Clear();
        foreach (var t in all) t.Kill(complete);
        return all.Length;
    }
    internal static Tweener Add(Tweener t) { active.Add(t); return t; }

    // Called once a frame by PlayerLoop.Step; a tween made during this tick starts on the next one.
    // dt is scaled by Time.timeScale; a tween set to ignore it moves on by the frame's real time.
    internal static void Tick(float dt, float unscaledDt)
    {
        foreach (var t in active.ToArray())
        {
            if (t.killed) continue;
            // Like DOTween's safe mode: a tween whose target was destroyed is dropped.
            if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
            bool done = false;
            PlayerLoop.Call(() => done = t.Advance(t.independent ? unscaledDt : dt));
            if (done && !t.killed) { t.killed = true; Tween.Fire(t.onComplete); }
        }
        active.RemoveAll(t => t.killed);
    }
    internal static void Clear() => active.Clear();
}

public static class TweenSettingsExtensions
{
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
}

public static class ShortcutExtensions
{
    public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => DOTween.Add(new Tweener(t, () => t.localScale, v => t.localScale = v, endValue, duration));
}
