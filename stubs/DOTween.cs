// Stand-in for DOTween, which no registry serves: a small working tween engine with only the calls
// that the scripts make. Tweens advance by Time.deltaTime each frame, from one updater behaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuart, OutBack, OutExpo }

    public class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1;
        /// <summary>
        /// Left at Linear unless SetEase is called, whereas DOTween's default ease is OutQuad.
        /// </summary>
        internal Ease ease;
        internal bool relative, started;
        internal Vector3 start, end;
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal TweenCallback onComplete;
        internal GameObject link;

        // Moves the value on by dt; false once the tween is over.
        internal bool Advance(float dt)
        {
            if (!started && getter != null)
            {
                start = getter();
                end = relative ? start + end : end;
            }
            started = true;
            elapsed += dt;
            float t = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
            setter?.Invoke(t < 1f ? start + (end - start) * Eased(t) : end);
            if (t < 1f)
            {
                return true;
            }
            onComplete?.Invoke();
            elapsed -= duration;
            return loops == -1 || --loops > 0;
        }

        private float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutQuart:
                    return 1f - (float)Math.Pow(1f - t, 4);
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2, -10 * t);
                default:
                    return t;
            }
        }
    }

    public class Tweener : Tween
    {
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            // Advances by the scaled Time.deltaTime, so it stalls while timeScale is 0. DOTween's
            // DelayedCall ignores the time scale unless told otherwise.
            return TweenUpdater.Add(new Tween { duration = delay, onComplete = callback });
        }
    }

    public static class TweenExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(() => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(() => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return To(() => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration);
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetRelative<T>(this T tween, bool isRelative = true) where T : Tween
        {
            tween.relative = isRelative;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops) where T : Tween
        {
            tween.loops = loops;
            return tween;
        }

        // The tween is killed once the target leaves the scene.
        public static T SetLink<T>(this T tween, GameObject target) where T : Tween
        {
            tween.link = target;
            return tween;
        }

        private static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenUpdater.Add(new Tweener { getter = getter, setter = setter, end = endValue, duration = duration });
        }
    }

    // Made with the first tween and kept through scene loads.
    internal class TweenUpdater : MonoBehaviour
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static TweenUpdater instance;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TweenUpdater>();
            }
            tweens.Add(tween);
            return tween;
        }

        private void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if ((tween.link != null && !tween.link.inScene) || !tween.Advance(Time.deltaTime))
                {
                    tweens.Remove(tween);
                }
            }
        }
    }
}
