// Small replacement for DOTween (DG.Tweening): tweens that really run on the engine stand-in's game time.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's LoopType also has Restart and Incremental; only Yoyo is defined here.
    /// </summary>
    public enum LoopType
    {
        Yoyo
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal float Duration;
        internal int Loops = 1;
        private float _elapsed;

        protected Tween()
        {
            DOTween.Playing.Add(this);
        }

        internal abstract bool TargetGone { get; }

        // Stops where it is and calls nothing.
        public void Kill() => DOTween.Playing.Remove(this);

        // Puts the tween at a point of one loop, from 0 to 1.
        internal abstract void Goto(float progress);

        internal void Update(float deltaTime)
        {
            _elapsed += deltaTime;
            var loop = Duration > 0 ? (int)(_elapsed / Duration) : int.MaxValue;
            if (Loops >= 0 && loop >= Loops)
            {
                // Yoyo, the only loop type the game uses, ends at the start after an even number of loops.
                Goto(Loops % 2 == 0 ? 0 : 1);
                Kill();
                onComplete?.Invoke();
                return;
            }

            var progress = _elapsed / Duration - loop;
            Goto(loop % 2 == 0 ? progress : 1 - progress);
        }
    }

    public class Tweener : Tween
    {
        private readonly Object _target;
        private readonly Func<Action<float>> _start;
        private Action<float> _apply;

        // start reads the target's value when the tween starts and returns what sets it at a point of the way.
        internal Tweener(Object target, float duration, Func<Action<float>> start)
        {
            _target = target;
            _start = start;
            Duration = duration;
        }

        internal override bool TargetGone => _target == null;

        internal override void Goto(float progress) => (_apply ??= _start())(progress);
    }

    public class Sequence : Tween
    {
        private readonly List<(float Start, Tween Tween)> _tweens = new List<(float, Tween)>();
        private float _lastStart;

        public Sequence Append(Tween tween)
        {
            _lastStart = Duration;
            return Insert(Duration, tween);
        }

        public Sequence Join(Tween tween) => Insert(_lastStart, tween);

        public Sequence AppendInterval(float interval)
        {
            Duration += interval;
            return this;
        }

        internal override bool TargetGone => _tweens.Exists(t => t.Tween.TargetGone);

        internal override void Goto(float progress)
        {
            var time = progress * Duration;
            foreach (var (start, tween) in _tweens)
            {
                if (time >= start)
                {
                    tween.Goto(tween.Duration > 0 ? Math.Min(1, (time - start) / tween.Duration) : 1);
                }
            }
        }

        // A tween in a sequence is played by the sequence alone.
        private Sequence Insert(float start, Tween tween)
        {
            tween.Kill();
            _tweens.Add((start, tween));
            Duration = Math.Max(Duration, start + tween.Duration);
            return this;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Playing = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        internal static void Update(float deltaTime)
        {
            foreach (var tween in Playing.ToArray())
            {
                if (!Playing.Contains(tween))
                {
                    continue;
                }

                if (tween.TargetGone)
                {
                    tween.Kill();
                }
                else
                {
                    Engine.Run(() => tween.Update(deltaTime));
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.position, v => target.position = v, endValue, Vector3.Lerp);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.rotation, v => target.rotation = v, Quaternion.Euler(endValue), Quaternion.Lerp);

        // The scale shakes about where it started, fading out, and comes back to it.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity) =>
            new Tweener(target, duration, () =>
            {
                var start = target.localScale;
                return t =>
                {
                    var wave = MathF.Sin(t * vibrato * MathF.PI) * (1 - t);
                    target.localScale = start + punch * (wave < 0 ? wave * elasticity : wave);
                };
            });

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            To(target, duration, () => target.volume, v => target.volume = v, endValue, Lerp);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            To(target, duration, () => target.alpha, v => target.alpha = v, endValue, Lerp);

        public static Tweener DOColor(this Light target, Color endValue, float duration) =>
            To(target, duration, () => target.color, v => target.color = v, endValue, Color.Lerp);

        /// <summary>
        /// Progress is applied linearly here, while DOTween eases tweens with OutQuad unless
        /// another ease is set.
        /// </summary>
        private static Tweener To<T>(Object target, float duration, Func<T> getter, Action<T> setter, T endValue, Func<T, T, float, T> lerp) =>
            new Tweener(target, duration, () =>
            {
                var start = getter();
                return t => setter(lerp(start, endValue, t));
            });

        private static float Lerp(float from, float to, float t) => from * (1 - t) + to * t;
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        // Loops -1: for ever.
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.Loops = loops;
            return tween;
        }
    }
}
