// Stand-in for the DOTween tweening library (DG.Tweening): a small replacement written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutSine, OutCubic, InBack }

    public enum LoopType { Restart, Yoyo }

    /// <summary>Only FastBeyond360 is used: euler angles go from start to end without wrapping.</summary>
    public enum RotateMode { FastBeyond360 }

    /// <summary>
    /// A timed animation. It reads its start values on its first update, advances by scaled time
    /// (unscaled if made so) and, when its last loop ends, is removed and fires onComplete once.
    /// </summary>
    public class Tween
    {
        public TweenCallback onComplete;

        internal object target;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool unscaled;
        internal bool active = true;
        internal bool started;
        internal float elapsed;
        internal float lastTime = -1f;

        /// <summary>Reads the start values.</summary>
        internal virtual void Startup() { }

        /// <summary>Shows the state at position p (0..1) of one loop.</summary>
        internal virtual void Goto(float p) { }

        /// <summary>Length of all loops; endless loops count as one here (used inside sequences).</summary>
        internal float FullDuration => duration * Math.Max(loops, 1);

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        /// <summary>Shows the state at a time from the start, counting loops.</summary>
        internal void Render(float time)
        {
            if (duration <= 0f || time >= FullDuration && loops >= 0)
            {
                RenderEnd();
                return;
            }
            Begin();
            lastTime = time;
            int loop = (int)Math.Floor(time / duration);
            float p = (time - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            Goto(p);
        }

        /// <summary>Shows the end of the last loop (of the first loop when endless).</summary>
        internal void RenderEnd()
        {
            Begin();
            lastTime = FullDuration;
            Goto(loopType == LoopType.Yoyo && loops > 1 && loops % 2 == 0 ? 0f : 1f);
        }

        void Begin()
        {
            if (started) return;
            started = true;
            Startup();
        }

        /// <summary>One frame of a top-level tween.</summary>
        internal void Step(float dt)
        {
            if (TargetDestroyed)
            {
                Drop();
                return;
            }
            elapsed += dt;
            float full = duration <= 0f ? 0f : loops < 0 ? float.PositiveInfinity : duration * loops;
            if (elapsed >= full - 1e-5f) // float sums of frame times fall just short
            {
                Complete(true);
                return;
            }
            Render(elapsed);
        }

        internal void Drop()
        {
            active = false;
            DOTween.Remove(this);
        }

        /// <summary>Stops the tween; with complete it first goes to its end and fires onComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete(true);
            else Drop();
        }

        /// <summary>Goes to the end at once and is removed; onComplete fires if withCallbacks.</summary>
        public void Complete(bool withCallbacks)
        {
            if (!active) return;
            if (TargetDestroyed)
            {
                Drop();
                return;
            }
            RenderEnd();
            Drop();
            if (withCallbacks) onComplete?.Invoke();
        }
    }

    /// <summary>A tween of one value of one target.</summary>
    public class Tweener : Tween
    {
        /// <summary>Reads the start values and returns what applies an eased progress.</summary>
        internal Func<Action<float>> begin;
        internal Action<float> setFloat;
        internal float? from;
        Action<float> apply;

        internal override void Startup() => apply = begin();

        internal override void Goto(float p) => apply(EaseMath.Evaluate(ease, p));

        /// <summary>Float tweens: starts from this value instead of the current one, set at once.</summary>
        public Tweener From(float value)
        {
            from = value;
            setFloat?.Invoke(value);
            return this;
        }
    }

    /// <summary>Tweens played on one timeline; the children are driven by the sequence only.</summary>
    public class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        readonly List<float> starts = new List<float>();
        float lastAppendAt;
        float lastSeqTime;

        public Sequence Append(Tween t)
        {
            lastAppendAt = duration;
            Insert(t, duration);
            return this;
        }

        /// <summary>Plays t at the same time as the last appended item.</summary>
        public Sequence Join(Tween t)
        {
            Insert(t, lastAppendAt);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastAppendAt = duration;
            duration += interval;
            return this;
        }

        void Insert(Tween t, float at)
        {
            DOTween.Remove(t);
            children.Add(t);
            starts.Add(at);
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal override void Goto(float p)
        {
            float time = p * duration;
            bool forward = time >= lastSeqTime;
            lastSeqTime = time;
            for (int n = 0; n < children.Count; n++)
            {
                int i = forward ? n : children.Count - 1 - n;
                Tween child = children[i];
                if (!child.active || child.TargetDestroyed) continue;
                if (!child.started && time < starts[i]) continue;
                float local = Math.Clamp(time - starts[i], 0f, child.FullDuration);
                if (child.started && local == child.lastTime) continue;
                if (local >= child.FullDuration) child.RenderEnd();
                else child.Render(local);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>loops -1 plays endlessly.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static GameObject runner;

        /// <summary>Hidden object kept across scenes whose Update advances the tweens.</summary>
        class Runner : MonoBehaviour
        {
            void Update() => StepAll();
        }

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills the tweens whose target is this object; with complete they end first.</summary>
        public static void Kill(object target, bool complete)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (ReferenceEquals(t.target, target)) t.Kill(complete);
            }
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (runner == null)
            {
                runner = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(runner);
                runner.AddComponent<Runner>();
            }
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        /// <summary>Drops all tweens (the engine's reset).</summary>
        internal static void Clear() => tweens.Clear();

        static void StepAll()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active) t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = false)
        {
            return DOTween.Add(new Tween { duration = delay, unscaled = ignoreTimeScale, onComplete = callback });
        }
    }

    static class EaseMath
    {
        public static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * p) - 1f) / 2f;
                case Ease.OutCubic: return 1f - (1f - p) * (1f - p) * (1f - p);
                case Ease.InBack:
                    const float c1 = 1.70158f;
                    return (c1 + 1f) * p * p * p - c1 * p * p;
                default: return p * (2f - p); // OutQuad
            }
        }
    }

    /// <summary>The shortcut methods the game calls on engine objects.</summary>
    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Func<Action<float>> begin)
        {
            return DOTween.Add(new Tweener { target = target, duration = duration, begin = begin });
        }

        static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            Tweener t = null;
            t = Make(target, duration, () =>
            {
                float s = t.from ?? get();
                return e => set(s + (end - s) * e);
            });
            t.setFloat = set;
            return t;
        }

        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return Make(target, duration, () =>
            {
                Vector3 s = get();
                Vector3 d = end - s;
                return e => set(s + d * e);
            });
        }

        public static void DOKill(this Component target) => DOTween.Kill(target, false);

        public static Tweener DOFloat(this Material m, float endValue, int propertyId, float duration)
        {
            return Float(m, () => m.GetFloat(propertyId), v => m.SetFloat(propertyId, v), endValue, duration);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Vector(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            return Vector(t, () => t.position, v => t.position = v, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
        {
            return Float(t, () => t.position.y, v =>
            {
                Vector3 p = t.position;
                t.position = new Vector3(p.x, v, p.z);
            }, endValue, duration);
        }

        /// <summary>Euler angles go from the start ones to endValue without wrapping at 360.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode)
        {
            return Vector(t, () => t.eulerAngles, v => t.rotation = Quaternion.Euler(v), endValue, duration);
        }

        /// <summary>Relative: each update rotates by the increment since the last one, so several blend.</summary>
        public static Tweener DOBlendableLocalRotateBy(this Transform t, Vector3 byValue, float duration)
        {
            return Make(t, duration, () =>
            {
                Vector3 applied = Vector3.zero;
                return e =>
                {
                    Vector3 now = byValue * e;
                    t.localRotation = t.localRotation * Quaternion.Euler(now - applied);
                    applied = now;
                };
            });
        }

        /// <summary>
        /// The scale goes out by punch and back, then (vibrato > 1) swings around the start with
        /// amplitude elasticity, shrinking, and ends at the start scale.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return Make(t, duration, () =>
            {
                Vector3 s = t.localScale;
                int n = Math.Max(1, vibrato);
                return e =>
                {
                    if (e >= 1f)
                    {
                        t.localScale = s;
                        return;
                    }
                    int k = Math.Min((int)(e * n), n - 1);
                    float amplitude = k == 0 ? 1f : elasticity * (1f - (float)k / n);
                    t.localScale = s + punch * (Mathf.Sin(n * Mathf.PI * e) * amplitude);
                };
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration)
        {
            return Float(t, () => t.anchoredPosition.y, v =>
            {
                Vector2 p = t.anchoredPosition;
                t.anchoredPosition = new Vector2(p.x, v);
            }, endValue, duration);
        }

        public static Tweener DOColor(this Image image, Color endValue, float duration)
        {
            return Make(image, duration, () =>
            {
                Color s = image.color;
                return e => image.color = new Color(
                    s.r + (endValue.r - s.r) * e,
                    s.g + (endValue.g - s.g) * e,
                    s.b + (endValue.b - s.b) * e,
                    s.a + (endValue.a - s.a) * e);
            });
        }

        public static Tweener DOFade(this CanvasGroup group, float endValue, float duration)
        {
            return Float(group, () => group.alpha, v => group.alpha = v, endValue, duration);
        }

        public static Tweener DOOrthoSize(this Camera camera, float endValue, float duration)
        {
            return Float(camera, () => camera.orthographicSize, v => camera.orthographicSize = v, endValue, duration);
        }
    }
}
