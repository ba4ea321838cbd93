// Stand-in for DOTween (DG.Tweening): tweens of a Transform's position, sequences, delays, eases and
// completion callbacks, advanced in the engine's frames by a component, as DOTween's own one does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's own Ease also has the Flash, InFlash, OutFlash and InOutFlash curves, which this
    /// stub lacks.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc,
        OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce,
        OutBounce, InOutBounce
    }

    public abstract class Tween
    {
        internal float delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        /// <summary>
        /// Moves the tween on by dt seconds; the time left over once it has completed, or -1 before.
        /// </summary>
        internal abstract float Advance(float dt);

        internal float Complete(float leftOver)
        {
            onComplete?.Invoke();
            return leftOver;
        }
    }

    public class Tweener : Tween
    {
        readonly float duration;
        readonly Action begin;
        readonly Action<float> apply;
        bool started;

        internal Tweener(float duration, Action begin, Action<float> apply)
        {
            this.duration = duration;
            this.begin = begin;
            this.apply = apply;
        }

        internal override float Advance(float dt)
        {
            elapsed += dt;
            float run = elapsed - delay;
            if (run < 0)
            {
                return -1;
            }
            if (!started)
            {
                started = true;
                begin?.Invoke();
            }
            float t = duration <= 0 ? 1 : Math.Min(1, run / duration);
            apply?.Invoke(Easing.Evaluate(ease, t));
            return run >= duration ? Complete(run - duration) : -1;
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> steps = new List<Tween>();
        int current;

        public Sequence Append(Tween t)
        {
            DOTween.Detach(t);
            steps.Add(t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            steps.Add(new Tweener(interval, null, null));
            return this;
        }

        internal override float Advance(float dt)
        {
            elapsed += dt;
            if (elapsed < delay)
            {
                return -1;
            }
            dt = Math.Min(dt, elapsed - delay);
            for (; current < steps.Count; current++)
            {
                dt = steps[current].Advance(dt);
                if (dt < 0)
                {
                    return -1;
                }
            }
            return Complete(dt);
        }
    }

    public static class DOTween
    {
        static Runner runner;

        public static Sequence Sequence()
        {
            return Play(new Sequence());
        }

        internal static T Play<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            runner.tweens.Add(tween);
            return tween;
        }

        internal static void Detach(Tween tween)
        {
            runner?.tweens.Remove(tween);
        }

        sealed class Runner : MonoBehaviour
        {
            internal readonly List<Tween> tweens = new List<Tween>();

            void Update()
            {
                foreach (var tween in tweens.ToArray())
                {
                    if (tweens.Contains(tween) && tween.Advance(Time.deltaTime) >= 0)
                    {
                        tweens.Remove(tween);
                    }
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Both shortcuts ignore snapping in this stub, whereas in DOTween setting it rounds the
        /// tweened values to whole numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Play(new Tweener(duration, () => from = target.localPosition,
                t => target.localPosition = Vector3.LerpUnclamped(from, endValue, t)));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return DOTween.Play(new Tweener(duration, () => from = target.position.y, t =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, from * (1 - t) + endValue * t, p.z);
            }));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    /// <summary>
    /// The standard easing curves, each mapping progress 0..1 to an eased value.
    /// </summary>
    static class Easing
    {
        const float Back = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -(float)(Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: case Ease.InCubic: case Ease.InQuart: case Ease.InQuint:
                    return (float)Math.Pow(t, Power(ease));
                case Ease.Unset: case Ease.OutQuad: case Ease.OutCubic: case Ease.OutQuart: case Ease.OutQuint:
                    return 1 - (float)Math.Pow(1 - t, Power(ease));
                case Ease.InOutQuad: case Ease.InOutCubic: case Ease.InOutQuart: case Ease.InOutQuint:
                    int p = Power(ease);
                    return t < 0.5f ? (float)(Math.Pow(2, p - 1) * Math.Pow(t, p)) : 1 - (float)Math.Pow(-2 * t + 2, p) / 2;
                case Ease.InExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t == 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t == 0 || t == 1 ? t : t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2 - (float)Math.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2 : ((float)Math.Sqrt(1 - (-2 * t + 2) * (-2 * t + 2)) + 1) / 2;
                case Ease.InElastic:
                    return t == 0 || t == 1 ? t : -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * 2 * Math.PI / 3));
                case Ease.OutElastic:
                    return t == 0 || t == 1 ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * 2 * Math.PI / 3)) + 1;
                case Ease.InOutElastic:
                    if (t == 0 || t == 1) return t;
                    double s = Math.Sin((20 * t - 11.125) * 2 * Math.PI / 4.5);
                    return t < 0.5f ? -(float)(Math.Pow(2, 20 * t - 10) * s) / 2 : (float)(Math.Pow(2, -20 * t + 10) * s) / 2 + 1;
                case Ease.InBack: return (Back + 1) * t * t * t - Back * t * t;
                case Ease.OutBack: return 1 + (Back + 1) * (t - 1) * (t - 1) * (t - 1) + Back * (t - 1) * (t - 1);
                case Ease.InOutBack:
                    const float b = Back * 1.525f;
                    return t < 0.5f ? 4 * t * t * ((b + 1) * 2 * t - b) / 2 : ((2 * t - 2) * (2 * t - 2) * ((b + 1) * (t * 2 - 2) + b) + 2) / 2;
                case Ease.InBounce: return 1 - Bounce(1 - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2;
                default: throw new ArgumentOutOfRangeException(nameof(ease));
            }
        }

        static int Power(Ease ease)
        {
            string name = ease.ToString();
            return name.EndsWith("Cubic") ? 3 : name.EndsWith("Quart") ? 4 : name.EndsWith("Quint") ? 5 : 2;
        }

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }
}
