// Stand-in for DOTween (DG.Tweening): sequences of timed callbacks and Transform tweens, ticked by the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }

    public abstract class Tween
    {
        internal float elapsed = -1, delay, duration;
        internal bool killed, nested, unscaled;
        internal TweenCallback onComplete;
        internal Ease ease = Ease.OutQuad;
        internal object target;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Complete();
            killed = true;
        }
        public void Complete()
        {
            if (killed) return;
            Advance(float.PositiveInfinity);
            killed = true;
            Fire(onComplete);
        }
        public bool IsActive() => !killed;

        // Moves on by dt; true once finished.
        internal bool Advance(float dt)
        {
            float prev = elapsed;
            elapsed = elapsed < 0 ? (float.IsInfinity(dt) ? dt : Math.Max(dt, 0)) : elapsed + dt;
            float end = delay + duration;
            GoTo(Math.Max(prev, 0) - delay, Math.Min(elapsed, end) - delay, prev < 0);
            return elapsed >= end;
        }
        internal abstract void GoTo(float from, float to, bool first);

        internal static void Fire(TweenCallback cb) { if (cb != null) PlayerLoop.Call(() => cb()); }

        internal float Eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InBack: return 2.70158f * t * t * t - 1.70158f * t * t;
                case Ease.OutBack: { float u = t - 1; return 1 + 2.70158f * u * u * u + 1.70158f * u * u; }
                default: return 1 - (1 - t) * (1 - t);
            }
        }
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
        internal override void GoTo(float a, float b, bool first)
        {
            if (b < 0) return;
            if (first || a < 0) from = getter();
            setter(Vector3.LerpUnclamped(from, to, duration <= 0 ? 1 : Eased(Mathf.Clamp01(b / duration))));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
        readonly List<(float at, Tween tween)> tweens = new List<(float, Tween)>();

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            callbacks.Add((atPosition, callback));
            duration = Math.Max(duration, atPosition);
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.active.Remove(t);
            t.nested = true;
            tweens.Add((atPosition, t));
            duration = Math.Max(duration, atPosition + t.delay + t.duration);
            return this;
        }
        public Sequence Append(Tween t) => Insert(duration, t);

        internal override void GoTo(float a, float b, bool first)
        {
            foreach (var (at, t) in tweens.ToArray())
                if (!t.killed && b >= at)
                {
                    float local = b - at;
                    if (t.elapsed < 0) t.Advance(local); else t.Advance(local - t.elapsed);
                    if (t.elapsed >= t.delay + t.duration) { t.killed = true; Fire(t.onComplete); }
                }
            foreach (var (at, cb) in callbacks.ToArray())
                if ((at > a || first && at >= a) && at <= b && !killed) Fire(cb);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence() { var s = new Sequence(); active.Add(s); return s; }
        public static int KillAll(bool complete = false)
        {
            var all = active.ToArray();
            active.Clear();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }
        public static int Kill(object target, bool complete = false)
        {
            var hit = active.FindAll(t => Equals(t.target, target));
            foreach (var t in hit) { t.Kill(complete); active.Remove(t); }
            return hit.Count;
        }
        internal static Tweener Add(Tweener t) { active.Add(t); return t; }

        // Called once a frame by PlayerLoop.Step; a tween made during this tick starts on the next one.
        internal static void Tick(float dt, float unscaledDt)
        {
            foreach (var t in active.ToArray())
            {
                if (t.killed) continue;
                // Like DOTween's safe mode: a tween whose target was destroyed is dropped.
                if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
                bool done = false;
                PlayerLoop.Call(() => done = t.Advance(t.unscaled ? unscaledDt : dt));
                if (done && !t.killed) { t.killed = true; Tween.Fire(t.onComplete); }
            }
            active.RemoveAll(t => t.killed);
        }
        internal static void Clear() => active.Clear();
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => DOTween.Add(new Tweener(t, () => t.localScale, v => t.localScale = v, endValue, duration));
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => DOTween.Add(new Tweener(t, () => t.position, v => t.position = v, endValue, duration));
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => DOTween.Add(new Tweener(t, () => t.localPosition, v => t.localPosition = v, endValue, duration));
        public static int DOKill(this Component t, bool complete = false) => DOTween.Kill(t, complete);
    }
}
