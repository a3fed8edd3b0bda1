// Stand-in for the DOTween plug-in: the called DO... methods start tweens that move a value from
// where it is to the target over the duration in game time, after SetDelay, stepped each frame by
// a runner object, as the plug-in does.
namespace DG.Tweening
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Tween
    {
        internal Func<Vector4> getter;
        internal Action<Vector4> setter;
        internal Vector4 start, end;
        internal float duration, delay, elapsed;
        internal bool begun;
        internal Func<bool> targetAlive;

        internal bool complete;

        public bool IsComplete() { return complete; }

        /// <summary>Returns false once the tween is finished.</summary>
        internal bool Step(float dt)
        {
            if (!targetAlive()) return false;
            if (delay > 0f) { delay -= dt; if (delay > 0f) return true; dt = -delay; }
            if (!begun) { begun = true; start = getter(); }
            elapsed += dt;
            float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            // The value moves in a straight line from start to end here; DOTween applies an ease
            // to every tween, and its default ease type is OutQuad, so the real motion starts fast
            // and slows toward the target.
            setter(start + (end - start) * t);
            if (t < 1f) return true;
            complete = true;
            return false;
        }
    }

    public class Tweener : Tween { }

    internal struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
        public static Vector4 operator *(Vector4 a, float d) { return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d); }
        internal static Vector4 Of(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0); }
        internal Vector3 V3 { get { return new Vector3(x, y, z); } }
    }

    /// <summary>Steps every running tween once a frame.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        private static TweenRunner runner;
        private readonly List<Tween> running = new List<Tween>();

        internal static T Start<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }
            runner.running.Add(tween);
            return tween;
        }

        private void Update()
        {
            foreach (Tween t in running.ToArray())
                if (!t.Step(Time.deltaTime)) running.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener Make(UnityEngine.Object target, Func<Vector4> getter, Action<Vector4> setter, Vector4 end, float duration)
        {
            return TweenRunner.Start(new Tweener { getter = getter, setter = setter, end = end, duration = duration, targetAlive = () => target != null });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => Vector4.Of(target.position), v => target.position = v.V3, Vector4.Of(endValue), duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => Vector4.Of(target.localPosition), v => target.localPosition = v.V3, Vector4.Of(endValue), duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Make(target, () => Vector4.Of(target.localScale), v => target.localScale = v.V3, Vector4.Of(new Vector3(endValue, endValue, endValue)), duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Make(target, () => new Vector4(target.color.a, 0, 0, 0),
                v => { Color c = target.color; c.a = v.x; target.color = c; }, new Vector4(endValue, 0, 0, 0), duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }
    }
}
