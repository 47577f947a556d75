// Stand-in for DOTween's tweens and sequences, played on the engine loop's simulated time (DOTween does not run here).
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    // Eases are accepted; every tween here interpolates linearly.
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InOutCubic, OutQuart, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal bool active = true, isPlaying = true, creationLocked, startupDone, playedOnce, delayComplete = true, isComplete, autoKill = true;
        internal float delay, elapsedDelay, duration, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Sequence sequenceParent;
        /// <summary>
        /// These three are the only callbacks a tween has in this stub. DOTween tweens also have
        /// OnPlay, OnUpdate, OnStepComplete, OnPause and OnRewind.
        /// </summary>
        internal TweenCallback onStart, onComplete, onKill;

        internal abstract bool Startup();
        // Renders the tween at its (already set) position; true if it must be killed.
        internal abstract bool ApplyTween(float prevPosition, int prevCompletedLoops, int newCompletedSteps, bool useInversePosition, bool update);
    }

    // A tween from the value found when it starts to an end value; begin() reads the start value and returns the setter of progress 0..1.
    public class Tweener : Tween
    {
        internal readonly UnityEngine.Object target;
        readonly Func<Action<float>> begin;
        Action<float> setAt;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target; this.duration = duration; this.begin = begin;
        }

        bool TargetGone => !(target is null) && !target;

        internal override bool Startup()
        {
            startupDone = true;
            if (TargetGone) return false;
            try { setAt = begin(); return true; }
            catch (Exception e) { TweenManager.LogCaught("Tween startup failed: the tween will now be killed", e); return false; }
        }

        internal override bool ApplyTween(float prevPosition, int prevCompletedLoops, int newCompletedSteps, bool useInversePosition, bool update)
        {
            if (TargetGone) return true;
            float p = useInversePosition ? duration - position : position;
            try { setAt(duration <= 0f ? (useInversePosition ? 0f : 1f) : p / duration); return false; }
            catch (Exception e) { TweenManager.LogCaught("Tween update failed: the tween will now be killed", e); return true; }
        }
    }

    public sealed class Sequence : Tween
    {
        // An entry is a nested tween or a callback, placed from pos to end on the sequence's time.
        internal sealed class Item { public Tween tween; public TweenCallback callback; public float pos, end; }
        internal readonly List<Item> items = new List<Item>();
        internal float lastTweenInsertTime;

        bool AnyCallbackSet => onStart != null || onComplete != null || onKill != null;

        internal void DoInsert(float at, Tween t)
        {
            TweenManager.roots.Remove(t);
            at += t.delay;
            lastTweenInsertTime = at;
            t.sequenceParent = this; t.creationLocked = true; t.autoKill = false;
            t.delay = t.elapsedDelay = 0f; t.delayComplete = true;
            float end = at + t.duration * t.loops;
            if (end > duration) duration = end;
            items.Add(new Item { tween = t, pos = at, end = end });
        }

        internal void DoInsertCallback(float at, TweenCallback callback)
        {
            lastTweenInsertTime = at;
            items.Add(new Item { callback = callback, pos = at, end = at });
            if (duration < at) duration = at;
        }

        internal void DoPrependInterval(float interval)
        {
            lastTweenInsertTime = 0f;
            duration += interval;
            foreach (var i in items) { i.pos += interval; i.end += interval; }
        }

        internal override bool Startup()
        {
            if (items.Count == 0 && !AnyCallbackSet) return false;
            startupDone = true;
            var sorted = new List<Item>(items);
            items.Clear();
            foreach (var i in sorted) { int k = items.Count; while (k > 0 && items[k - 1].pos > i.pos) k--; items.Insert(k, i); }
            return true;
        }

        internal override bool ApplyTween(float prevPosition, int prevCompletedLoops, int newCompletedSteps, bool useInversePosition, bool update)
        {
            float prevPos = prevPosition, newPos = position, from, to = 0f;
            bool prevPosIsInverse = loopType == LoopType.Yoyo && (prevPos < duration ? prevCompletedLoops % 2 != 0 : prevCompletedLoops % 2 == 0);
            if (newCompletedSteps > 0)
            {
                int cl = completedLoops; float pos = position;
                if (update)
                {
                    from = prevPos;
                    for (int done = 0; done < newCompletedSteps; done++)
                    {
                        if (done > 0) from = to;
                        else if (prevPosIsInverse) from = duration - from;
                        to = prevPosIsInverse ? 0f : duration;
                        if (ApplyInternalCycle(from, to, true, useInversePosition, prevPosIsInverse)) return true;
                        if (loopType == LoopType.Yoyo) prevPosIsInverse = !prevPosIsInverse;
                    }
                    if (cl != completedLoops || Math.Abs(pos - position) > float.Epsilon) return !active;
                }
                else
                {
                    if (loopType == LoopType.Yoyo && newCompletedSteps % 2 != 0) { prevPosIsInverse = !prevPosIsInverse; prevPos = duration - prevPos; }
                    newCompletedSteps = 0;
                }
            }
            if (newCompletedSteps == 1 && isComplete) return false;
            if (newCompletedSteps > 0 && !isComplete)
            {
                from = useInversePosition ? duration : 0f;
                // A Restart loop first puts every nested tween back to its start.
                if (loopType == LoopType.Restart && to > 0f) ApplyInternalCycle(duration, 0f, false, false, false);
            }
            else from = useInversePosition ? duration - prevPos : prevPos;
            return ApplyInternalCycle(from, useInversePosition ? duration - newPos : newPos, update, useInversePosition, prevPosIsInverse);
        }

        bool ApplyInternalCycle(float fromPos, float toPos, bool update, bool useInverse, bool prevPosIsInverse)
        {
            bool backwards = toPos < fromPos;
            int n = items.Count;
            for (int k = 0; k < n; k++)
            {
                if (!active) return true;
                int i = backwards ? n - 1 - k : k;
                var it = items[i];
                // Forward, an entry is reached within a ten-thousandth of a second (float steps add up short), once.
                if (backwards ? (it.end < toPos || it.pos > fromPos) : (it.pos > toPos + TweenManager.Eps || (fromPos > 0f || it.pos > 0f) && it.end <= fromPos + TweenManager.Eps)) continue;
                if (it.callback != null)
                {
                    if (update && (backwards ? prevPosIsInverse : !useInverse && !prevPosIsInverse)) TweenManager.Call(it.callback);
                    continue;
                }
                var t = it.tween;
                if (!t.active || backwards && !t.startupDone) continue;
                if (TweenManager.Goto(t, Math.Max(0f, toPos - it.pos), update))
                {
                    // A nested tween that failed (its target is gone) leaves the sequence, which goes on without it.
                    if (items.Count == 1 && !AnyCallbackSet) return true;
                    TweenManager.Despawn(t);
                    items.RemoveAt(i);
                    n--;
                    if (!backwards) k--;
                }
            }
            return false;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The hidden object whose Update advances every playing tween (made on the first tween, kept across scenes).
    public class DOTweenComponent : MonoBehaviour
    {
        /// <summary>
        /// Only Update advances tweens in this stub, by Time.deltaTime. DOTween's component also
        /// advances tweens set to LateUpdate, FixedUpdate or timescale-independent updates.
        /// </summary>
        void Update() => TweenManager.Update(Time.deltaTime);
    }

    internal static class TweenManager
    {
        internal const float Eps = 0.0001f;
        internal static readonly List<Tween> roots = new List<Tween>();
        static DOTweenComponent runner;
        static readonly Func<bool> waitCheck = () => roots.Exists(t => t.active && t.isPlaying && t.loops != -1);

        static TweenManager()
        {
            EngineLoop.OnReset += () => { roots.Clear(); runner = null; };
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
                if (!EngineLoop.WaitChecks.Contains(waitCheck)) EngineLoop.WaitChecks.Add(waitCheck);
            }
            roots.Add(t);
            return t;
        }

        internal static void Update(float deltaTime)
        {
            if (deltaTime <= 0f) return;
            foreach (var t in roots.ToArray())
            {
                if (!t.active || !t.isPlaying) continue;
                t.creationLocked = true;
                float dt = deltaTime;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay - Eps) continue;
                    dt = Math.Max(0f, t.elapsedDelay - t.delay);
                    t.elapsedDelay = t.delay; t.delayComplete = true;
                }
                if (!t.startupDone && !t.Startup()) { Despawn(t); continue; }
                float toPosition = t.position; int toLoops = t.completedLoops;
                if (t.duration <= 0f) { toPosition = 0f; toLoops = t.loops == -1 ? t.completedLoops + 1 : t.loops; }
                else
                {
                    bool wasEnd = toPosition >= t.duration;
                    toPosition += dt;
                    while (toPosition >= t.duration - Eps && (t.loops == -1 || toLoops < t.loops)) { toPosition = Math.Max(0f, toPosition - t.duration); toLoops++; }
                    if (wasEnd) toLoops--;
                    if (t.loops != -1 && toLoops >= t.loops) toPosition = t.duration;
                }
                if (DoGoto(t, toPosition, toLoops, true)) Despawn(t);
            }
        }

        // Sends a tween to a time measured from its start (all loops); update=false renders without OnStart or sequence callbacks.
        internal static bool Goto(Tween t, float to, bool update)
        {
            t.delayComplete = true; t.elapsedDelay = t.delay;
            int toLoops; float toPosition;
            if (t.duration <= 0f) { toLoops = 1; toPosition = 0f; }
            else { toLoops = (int)Math.Floor((to + Eps) / t.duration); toPosition = Math.Max(0f, to - toLoops * t.duration); }
            if (t.loops != -1 && toLoops >= t.loops) { toLoops = t.loops; toPosition = t.duration; }
            else if (toPosition >= t.duration) toPosition = 0f;
            return DoGoto(t, toPosition, toLoops, update);
        }

        internal static bool DoGoto(Tween t, float toPosition, int toCompletedLoops, bool update)
        {
            if (!t.startupDone && !t.Startup()) return true;
            if (!t.playedOnce && update)
            {
                t.playedOnce = true;
                if (t.onStart != null) { Call(t.onStart); if (!t.active) return true; }
            }
            float prevPosition = t.position; int prevCompletedLoops = t.completedLoops;
            t.completedLoops = toCompletedLoops;
            bool wasComplete = t.isComplete;
            if (t.loops != -1) t.isComplete = t.completedLoops == t.loops;
            int newCompletedSteps = 0;
            if (update) newCompletedSteps = t.completedLoops > prevCompletedLoops ? t.completedLoops - prevCompletedLoops : 0;
            else if (t is Sequence) newCompletedSteps = Math.Abs(prevCompletedLoops - toCompletedLoops);
            t.position = toPosition;
            if (t.position > t.duration) t.position = t.duration;
            else if (t.position <= 0f) t.position = t.completedLoops > 0 || t.isComplete ? t.duration : 0f;
            bool hasLoops = t.loops == -1 || t.loops > 1;
            bool useInversePosition = hasLoops && t.loopType == LoopType.Yoyo && (t.position < t.duration ? t.completedLoops % 2 != 0 : t.completedLoops % 2 == 0);
            if (t.ApplyTween(prevPosition, prevCompletedLoops, newCompletedSteps, useInversePosition, update)) return true;
            if (t.isComplete && !wasComplete && t.onComplete != null) Call(t.onComplete);
            return t.autoKill && t.isComplete;
        }

        internal static void Complete(Tween t)
        {
            if (t.loops == -1 || t.isComplete) return;
            bool kill = DoGoto(t, t.duration, t.loops, false);
            if (t.autoKill || kill) Despawn(t);
        }

        internal static void Despawn(Tween t)
        {
            if (!t.active) return;
            t.active = false;
            roots.Remove(t);
            if (t.onKill != null) Call(t.onKill);
            if (t is Sequence s) foreach (var i in s.items) if (i.tween != null) Despawn(i.tween);
        }

        // Like DOTween's safe mode: an error inside a callback is logged and the tweens go on.
        internal static void Call(TweenCallback callback)
        {
            try { callback(); }
            catch (Exception e) { LogCaught("An error inside a tween callback was taken care of", e); }
        }

        internal static void LogCaught(string what, Exception e) => Debug.LogWarning("DOTWEEN ► " + what + " ► " + e);
    }
}
