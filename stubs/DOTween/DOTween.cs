// Small replacement for DOTween (DG.Tweening) with only the members the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, OutBack, InOutSine }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal object target;
        internal GameObject link;
        internal bool linked, started, killed;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease

        // A finished tween is killed too (DOTween's autoKill), so this is false once it is done.
        public bool IsActive() => !killed;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Complete();
            killed = true;
        }

        // Its link was destroyed, or (as with DOTween's safe mode) its target was.
        internal bool Dead() => linked && link == null || target is UnityEngine.Object o && o == null;

        // Advances by dt; returns the time left over once finished (the tween is then killed), else -1.
        internal abstract float Step(float dt);
        internal abstract void Complete();
    }

    public abstract class Tweener : Tween { }

    // One value driven from its value at the first update to end.
    sealed class Core<T> : Tweener
    {
        readonly DOGetter<T> get;
        readonly DOSetter<T> set;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        readonly float duration;
        T start;
        float elapsed;

        internal Core(object target, DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target; this.get = get; this.set = set; this.end = end; this.duration = duration; this.lerp = lerp;
        }

        internal override float Step(float dt)
        {
            if (!started) { started = true; start = get(); }
            elapsed += dt;
            if (elapsed >= duration) { Complete(); killed = true; return elapsed - duration; }
            set(lerp(start, end, DOTween.Curve(ease, elapsed / duration)));
            return -1f;
        }

        internal override void Complete() => set(end);
    }

    // A pause inside a Sequence.
    sealed class Gap : Tween
    {
        float left;
        internal Gap(float seconds) { left = seconds; }
        internal override float Step(float dt) { left -= dt; if (left > 0f) return -1f; killed = true; return -left; }
        internal override void Complete() { }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> parts = new List<Tween>();
        int at;

        public Sequence Append(Tween t) { DOTween.Adopt(t); parts.Add(t); return this; }
        public Sequence AppendInterval(float interval) { parts.Add(new Gap(interval)); return this; }

        // Plays the parts one after another, handing each one's spare time to the next.
        internal override float Step(float dt)
        {
            // A Sequence's own ease is never read here, so SetEase on a Sequence has no effect in
            // this stub, unlike DOTween, where a Sequence eases its whole timeline (Linear by
            // default) and each part then plays with its own ease inside it.
            started = true;
            for (; at < parts.Count; at++)
            {
                Tween p = parts[at];
                if (!p.killed && p.Dead()) p.killed = true;
                if (p.killed) continue;
                dt = p.Step(dt);
                if (dt < 0f) return -1f;
            }
            killed = true;
            return dt;
        }

        internal override void Complete() { for (; at < parts.Count; at++) parts[at].Kill(true); }
    }

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();
        static Runner runner;

        static readonly Func<float, float, float, float> LerpF = (a, b, e) => a + (b - a) * e;
        static readonly Func<Vector2, Vector2, float, Vector2> Lerp2 = (a, b, e) => a + (b - a) * e;
        static readonly Func<Vector3, Vector3, float, Vector3> Lerp3 = (a, b, e) => a + (b - a) * e;

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new Core<float>(null, getter, setter, endValue, duration, LerpF));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Add(new Core<Vector2>(null, getter, setter, endValue, duration, Lerp2));

        internal static Tweener Float(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration)
            => Add(new Core<float>(target, get, set, end, duration, LerpF));

        internal static Tweener Vector(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
            => Add(new Core<Vector3>(target, get, set, end, duration, Lerp3));

        static T Add<T>(T t) where T : Tween
        {
            if (runner == null)
            {
                // No runner (first tween, or Engine.Reset destroyed it with the world its tweens drove).
                foreach (Tween old in active) old.killed = true;
                active.Clear();
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            active.Add(t);
            return t;
        }

        // A tween appended to a Sequence is played by it, not by the runner.
        internal static void Adopt(Tween t) => active.Remove(t);

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in active)
                if (!t.killed && t.target == target) { t.Kill(complete); n++; }
            return n;
        }

        internal static void Tick(float dt)
        {
            for (int i = 0; i < active.Count; i++)
            {
                Tween t = active[i];
                if (!t.killed && t.Dead()) t.killed = true;
                if (!t.killed) t.Step(dt);
            }
            active.RemoveAll(t => t.killed);
        }

        internal static float Curve(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.OutBack: t -= 1f; return t * t * (2.70158f * t + 1.70158f) + 1f;
                case Ease.InOutSine: return 0.5f * (1f - (float)Math.Cos(Math.PI * t));
                default: return t;
            }
        }
    }

    // Advances every active tween once a frame.
    sealed class Runner : MonoBehaviour
    {
        void Update() => DOTween.Tick(Time.deltaTime);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
            => DOTween.Float(target, () => target.position.y,
                y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOFade(this Image target, float endValue, float duration)
            => DOTween.Float(target, () => target.color.a,
                a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTween.Float(target, () => target.color.a,
                a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);

        // Kills the tweens whose target is this object; returns how many.
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        // The tween is killed once gameObject is destroyed.
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; t.linked = true; return t; }
    }
}
