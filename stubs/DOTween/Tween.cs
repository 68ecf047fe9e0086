// Stand-in for DOTween (DG.Tweening): tweens, sequences and the manager the host loop updates.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening.Core.Easing
{
    internal static class EaseManager
    {
        // Penner's formulas over t in [0, 1].
        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < .5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                case Ease.InOutCubic: return t < .5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
                default: return 1 - (1 - t) * (1 - t); // OutQuad, DOTween's default
            }
        }
    }
}

namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target, id;
        internal float duration, delay, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool independent, started, active = true;
        internal TweenCallback onUpdate, onComplete;

        protected Tween() => DOTween.tweens.Add(this);

        // Time of all loops; an endless tween counts one loop (inside a sequence).
        internal float Full => duration * Math.Max(loops, 1);
        internal virtual void Startup() { }
        internal abstract void Render(float eased);

        // Puts the tween at time p (after its delay), capturing the start values the first time.
        internal void Goto(float p)
        {
            if (!started) { started = true; Startup(); }
            if (loops >= 0 && p > Full - 1e-4f) p = Full;
            position = p;
            int loop = duration > 0 ? (int)(p / duration) : 0;
            if (loops >= 0) loop = Math.Min(loop, Math.Max(loops, 1) - 1);
            float local = duration > 0 ? Math.Clamp((p - loop * duration) / duration, 0, 1) : 1;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) local = 1 - local;
            Render(EaseManager.Evaluate(ease, local));
        }

        internal void Update()
        {
            if (target is UnityEngine.Object o && !o) { Kill(); return; }
            float dt = independent ? Time.unscaledDeltaTime : Time.deltaTime;
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            float p = position + dt;
            if (loops < 0 && duration > 0) p %= 2 * duration;
            Advance(p);
        }

        void Advance(float p)
        {
            Goto(p);
            onUpdate?.Invoke();
            if (active && loops >= 0 && position >= Full) { Kill(); onComplete?.Invoke(); }
        }

        public void Complete() { if (active) Advance(Full); }
        public void Kill(bool complete = false)
        {
            if (complete) Complete();
            active = false;
            DOTween.tweens.Remove(this);
        }
        public CustomYieldInstruction WaitForCompletion() => new WaitFor(this);

        sealed class WaitFor : CustomYieldInstruction
        {
            readonly Tween t;
            public WaitFor(Tween t) => this.t = t;
            public override bool keepWaiting => t.active;
        }
    }

    public abstract class Tweener : Tween
    {
        public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false);
    }

    // A tween of one value between a getter and a setter. endAt gives a look-at end at start (or every frame if dynamic).
    internal sealed class Tweener<T> : Tweener
    {
        readonly DOGetter<T> get;
        readonly DOSetter<T> set;
        readonly Func<T, T, float, T> lerp;
        T start, end;
        internal Func<T> endAt;
        internal bool dynamic;

        internal Tweener(DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp, object target)
        {
            this.get = get; this.set = set; this.end = end; this.duration = duration; this.lerp = lerp; this.target = target;
        }
        internal override void Startup() { start = get(); if (endAt != null) end = endAt(); }
        internal override void Render(float e)
        {
            if (dynamic) end = endAt();
            set(lerp(start, end, e));
        }
        // Rewinds the tween (it keeps playing) towards the new end.
        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false)
        {
            end = (T)newEndValue;
            if (snapStartValue && started) start = get();
            position = 0;
            return this;
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback call; public bool done; }
        readonly List<Item> items = new List<Item>();
        float lastStart;

        internal Sequence() => ease = Ease.Linear;

        Sequence Add(float at, Tween t, TweenCallback call)
        {
            lastStart = at;
            if (t != null) { DOTween.tweens.Remove(t); at += t.delay; }
            items.Add(new Item { at = at, tween = t, call = call });
            duration = Math.Max(duration, at + (t?.Full ?? 0));
            return this;
        }
        public Sequence Append(Tween t) => Add(duration, t, null);
        public Sequence Join(Tween t) => Add(lastStart, t, null);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t, null);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback);

        // Children later than t go back to their start (last first), then the others play up to t.
        internal override void Render(float eased)
        {
            float t = eased * duration;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var it = items[i];
                if (t >= it.at - 1e-4f) continue;
                it.done = false;
                if (it.tween != null && it.tween.started) it.tween.Goto(0);
            }
            foreach (var it in items)
            {
                if (t < it.at - 1e-4f || (it.done && it.call != null)) continue;
                if (it.call != null) { it.done = true; it.call(); continue; }
                var c = it.tween;
                c.Goto(Math.Min(t - it.at, c.Full));
                c.onUpdate?.Invoke();
                bool end = c.position >= c.Full;
                if (end && !it.done) c.onComplete?.Invoke();
                it.done = end;
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.tweenUpdate += () => { foreach (var t in tweens.ToList()) if (t.active) t.Update(); };
            Engine.onReset += tweens.Clear;
        }

        internal static Tweener<T> Make<T>(DOGetter<T> get, DOSetter<T> set, T end, float duration, object target)
            => new Tweener<T>(get, set, end, duration, (Func<T, T, float, T>)Lerps[typeof(T)], target);
        static readonly Dictionary<Type, Delegate> Lerps = new Dictionary<Type, Delegate>
        {
            [typeof(float)] = (Func<float, float, float, float>)((a, b, t) => a + (b - a) * t),
            [typeof(Vector2)] = (Func<Vector2, Vector2, float, Vector2>)((a, b, t) => a + (b - a) * t),
            [typeof(Vector3)] = (Func<Vector3, Vector3, float, Vector3>)Vector3.LerpUnclamped,
            [typeof(Color)] = (Func<Color, Color, float, Color>)((a, b, t) => a + (b - a) * t),
            [typeof(Quaternion)] = (Func<Quaternion, Quaternion, float, Quaternion>)Quaternion.SlerpUnclamped,
        };

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) => Make(getter, setter, endValue, duration, null);
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) => Make(getter, setter, endValue, duration, null);
        public static Sequence Sequence() => new Sequence();

        // Kills every tween whose target or id is the given object; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            var hit = tweens.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList();
            foreach (var t in hit) t.Kill(complete);
            return hit.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
    }
}
