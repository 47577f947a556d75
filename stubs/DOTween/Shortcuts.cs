// Stand-in for DOTween's shortcut extensions (DOMove, DOScale, DOFade, DOColor, DOFloat) on Unity components (DOTween does not run here).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // A tween of one value of target: start value read when the tween starts, the end value set exactly at the end.
        internal static Tweener Make<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T endValue, float duration, Func<T, T, float, T> lerp)
            => Core.TweenManager.Add(new Tweener(target, duration, () =>
            {
                T start = get();
                // Progress maps into the value linearly here, whatever ease is set. DOTween shapes
                // it with the tween's ease, which is OutQuad by default.
                return f => set(f >= 1f ? endValue : lerp(start, endValue, f));
            }));
        internal static Tweener Make(UnityEngine.Object target, Func<float> get, Action<float> set, float endValue, float duration)
            => Make(target, get, set, endValue, duration, (a, b, f) => a + (b - a) * f);
        static Tweener Make(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
            => Make(target, get, set, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.position,
                v => target.position = snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v,
                endValue, duration);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Make(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => Make(target, () => target.volume, v => target.volume = v, Math.Clamp(endValue, 0f, 1f), duration);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Make(target, () => target.color, v => target.color = v, endValue, duration,
                (a, b, f) => new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f));

        // Kills the tweens started on this component (not those nested in a sequence); returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            int n = 0;
            foreach (var t in Core.TweenManager.roots.ToArray())
                if (t is Tweener tw && tw.active && tw.target == (UnityEngine.Object)target) { tw.Kill(complete); n++; }
            return n;
        }

        /// <summary>
        /// This stub tweens the property without checking that the material has it. DOTween first
        /// calls HasProperty, and when the property is missing it logs a warning and returns null.
        /// </summary>
        public static Tweener DOFloat(this Material target, float endValue, int propertyID, float duration)
            => Make(target, () => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration);
    }
}
