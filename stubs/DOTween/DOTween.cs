// Stand-in for DOTween's static entry point and its settings/control extensions (DOTween does not run here).
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => TweenManager.Add(new DG.Tweening.Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => ShortcutExtensions.Make(null, () => getter(), v => setter(v), endValue, duration);

        // Tweens are kept in a plain list here, so there is nothing to reserve.
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        public static int CompleteAll()
        {
            int n = 0;
            foreach (var t in TweenManager.roots.ToArray()) if (t.active && t.loops != -1 && !t.isComplete) { TweenManager.Complete(t); n++; }
            return n;
        }

        public static int KillAll()
        {
            int n = 0;
            foreach (var t in TweenManager.roots.ToArray()) if (t.active) { TweenManager.Despawn(t); n++; }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        static bool Open(Tween t) => t != null && t.active && !t.creationLocked;

        /// <summary>
        /// In this stub the ease is ignored and the tween comes back unchanged, unlike DOTween,
        /// which stores the ease on the tween.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;
        public static T SetLoops<T>(this T t, int loops) where T : Tween => SetLoops(t, loops, t == null ? LoopType.Restart : t.loopType);
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!Open(t)) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!Open(t)) return t;
            t.delay = delay; t.delayComplete = delay <= 0f;
            return t;
        }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onKill = action; return t; }

        static bool CanAdd(Sequence s, Tween t) => Open(s) && t != null && t.active && t.sequenceParent == null && t != s;
        public static Sequence Append(this Sequence s, Tween t) { if (CanAdd(s, t)) s.DoInsert(s.duration, t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { if (CanAdd(s, t)) s.DoInsert(s.lastTweenInsertTime, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Open(s)) { s.lastTweenInsertTime = s.duration; s.duration += interval; }
            return s;
        }
        public static Sequence PrependInterval(this Sequence s, float interval) { if (Open(s)) s.DoPrependInterval(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Open(s) && callback != null) s.DoInsertCallback(s.duration, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        // Killing a missing or already killed tween does nothing, as in DOTween.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.sequenceParent != null) return;
            if (complete)
            {
                TweenManager.Complete(t);
                if (!t.active) return;
            }
            TweenManager.Despawn(t);
        }

        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.isPlaying = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active) t.isPlaying = false; return t; }
    }
}
