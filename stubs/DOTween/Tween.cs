// Stand-in for DOTween (DG.Tweening): tweens and the manager the host loop updates.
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
    public enum RotateMode { Fast, FastBeyond360 }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target, id;
        internal float duration, position;
        internal Ease ease = Ease.OutQuad;
        internal bool independent, started, active = true;
        internal TweenCallback onUpdate, onComplete;

        protected Tween() => DOTween.tweens.Add(this);

        internal virtual void Startup() { }
        internal abstract void Render(float eased);

        // Moves the tween on by the frame's time, capturing the start values on its first update.
        internal void Update()
        {
            if (target is UnityEngine.Object o && !o) { Kill(); return; }
            if (!started) { started = true; Startup(); }
            position = Math.Min(position + (independent ? Time.unscaledDeltaTime : Time.deltaTime), duration);
            if (duration - position < 1e-4f) position = duration;
            Render(EaseManager.Evaluate(ease, duration > 0 ? position / duration : 1));
            onUpdate?.Invoke();
            if (active && position >= duration) { Kill(); onComplete?.Invoke(); }
        }

        /// <summary>
        /// Unlike DOTween's Kill(bool complete = false), this takes no complete flag, so it never
        /// jumps the tween to its end value.
        /// </summary>
        public void Kill()
        {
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

        // Kills every tween whose target or id is the given object.
        public static void Kill(object targetOrId)
        {
            // Unlike DOTween's Kill, which returns how many tweens it killed and can complete them
            // first, this Kill returns nothing and has no complete flag.
            foreach (var t in tweens.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList()) t.Kill();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
    }
}
