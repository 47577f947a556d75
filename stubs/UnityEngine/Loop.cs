// Stand-in for Unity's player loop: frames on simulated time, messages, coroutines, Time (Unity does not run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Unity's messages of one script type, found by reflection at any access level.
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, FixedUpdate, OnDestroy, OnApplicationQuit;

        public static Messages Of(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            m = new Messages();
            foreach (var f in typeof(Messages).GetFields()) f.SetValue(m, Find(t, f.Name));
            return cache[t] = m;
        }
        static MethodInfo Find(Type t, string name)
        {
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject); x = x.BaseType)
            {
                var mi = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) return mi;
            }
            return null;
        }
        // As Unity: an exception is logged and the loop goes on; a message written as a coroutine (IEnumerator Start) runs as one.
        public static void Send(Object target, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, null);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
    }

    public static class EngineLoop
    {
        public static float FixedStep = 0.02f;
        public static readonly List<Func<bool>> WaitChecks = new List<Func<bool>>();
        public static event Action OnReset;

        internal static int loading;   // > 0 while a scene builder runs: its objects wake when it is done
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();

        public static bool IsWaiting
        {
            get
            {
                foreach (var c in coroutines) if (!c.done && c.owner) return true;
                if (SceneManager.pending.Count > 0) return true;
                foreach (var w in WaitChecks) if (w()) return true;
                return false;
            }
        }

        internal static void Register(MonoBehaviour mb) { mb.messages = Messages.Of(mb.GetType()); behaviours.Add(mb); }

        // One frame: time advances by FixedStep (scaled by Time.timeScale for game time); pending scene loads;
        // Start before a script's first Update; FixedUpdate; Update; coroutines; LateUpdate; WaitForEndOfFrame; destroys.
        public static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FixedStep;
            Time.deltaTime = FixedStep * Time.timeScale;
            Time.timeD += Time.deltaTime;
            Time.unscaledD += FixedStep;
            Screen.ApplyPending();
            SceneManager.LoadPending();
            ProcessDestroys();   // objects destroyed while a scene woke go before any Start, as in Unity

            var snapshot = behaviours.ToArray();
            foreach (var b in snapshot) if (b.running && !b.started) { b.started = true; Messages.Send(b, b.messages.Start); }
            foreach (var b in snapshot) if (b.running && b.started && b.messages.FixedUpdate != null) Messages.Send(b, b.messages.FixedUpdate);
            foreach (var b in snapshot) if (b.running && b.started && b.messages.Update != null) Messages.Send(b, b.messages.Update);
            foreach (var c in coroutines.ToArray()) c.Tick(false);
            foreach (var b in snapshot) if (b.running && b.started && b.messages.LateUpdate != null) Messages.Send(b, b.messages.LateUpdate);
            var eof = endOfFrame.ToArray(); endOfFrame.Clear();
            foreach (var c in eof) c.Tick(true);
            ProcessDestroys();
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // A fresh start: every object is destroyed (GameObjects with their messages, DontDestroyOnLoad ones too; assets
        // and ScriptableObjects silently) and the registry of live objects is emptied;
        // Time, Random, Screen, Application.QuitRequested and the scenes start over; registered scene builders stay.
        public static void Reset()
        {
            SceneManager.pending.Clear();
            foreach (var o in Object.live.ToArray()) if (o is GameObject g && !g.destroyed && g.transform.parent == null) g.DestroyNow();
            foreach (var o in Object.live) o.destroyed = true;
            Object.live.Clear();
            behaviours.Clear(); coroutines.Clear(); endOfFrame.Clear(); destroyQueue.Clear();
            loading = 0;
            Time.Reset();
            Random.InitState(0);
            Application.Reset();
            Screen.Reset();
            SceneManager.Reset();
            OnReset?.Invoke();
        }

        internal static void QueueDestroy(Object o) => destroyQueue.Add(o);
        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var a = destroyQueue.ToArray(); destroyQueue.Clear();
                foreach (var o in a) o.DestroyNow();
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        internal static void StopCoroutinesOf(MonoBehaviour mb) { foreach (var c in coroutines) if (c.owner == (object)mb) c.Stop(); }
        internal static void WaitEndOfFrame(Coroutine c) => endOfFrame.Add(c);
    }

    public class YieldInstruction { }

    // Runs its IEnumerator up to each yield: null waits a frame, WaitForSeconds game time, WaitForEndOfFrame the frame's end,
    // a Coroutine its end; a nested IEnumerator runs inside it. It ends with its script's activity.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        bool atEndOfFrame;
        int readyFrame;
        double resumeAt;
        Coroutine waitFor;

        internal void Stop() { done = true; stack.Clear(); }

        internal void Tick(bool endOfFrame)
        {
            if (done) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            if (endOfFrame != atEndOfFrame) return;
            if (!endOfFrame && (Time.frameCount < readyFrame || Time.timeD < resumeAt - 1e-6)) return;
            if (waitFor != null && !waitFor.done) return;
            Step();
        }

        internal void Step()
        {
            atEndOfFrame = false; waitFor = null; resumeAt = 0; readyFrame = Time.frameCount + 1;
            while (!done)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                switch (e.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine c: if (c.done) continue; waitFor = c; return;
                    case WaitForSeconds w: resumeAt = Time.timeD + w.seconds; return;
                    case WaitForEndOfFrame _: atEndOfFrame = true; EngineLoop.WaitEndOfFrame(this); return;
                    default: return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting (checked once a frame, as a nested IEnumerator).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float time;
        double until = -1;
        public WaitForSecondsRealtime(float time) { this.time = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledD + time;
                if (Time.unscaledD < until - 1e-6) return true;
                until = -1; return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // The loop's clock: each frame is FixedStep of real time, FixedStep * timeScale of game time.
    public static class Time
    {
        internal static double timeD, unscaledD;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => (float)timeD;
        public static float unscaledTime => (float)unscaledD;
        public static float realtimeSinceStartup => (float)unscaledD;
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
        internal static void Reset() { deltaTime = unscaledDeltaTime = 0f; timeD = unscaledD = 0.0; frameCount = 0; timeScale = 1f; }
    }
}
