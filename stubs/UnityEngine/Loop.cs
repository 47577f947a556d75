// Stand-in for Unity's player loop: frames on simulated time, messages, coroutines, Invoke, Time (Unity does not run here).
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
        public static MethodInfo Find(Type t, string name)
        {
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject); x = x.BaseType)
            {
                var mi = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) return mi;
            }
            return null;
        }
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
        public static void Call(MonoBehaviour target, string name) => Send(target, Find(target.GetType(), name));
    }

    public static class EngineLoop
    {
        public static float FixedStep = 0.02f;
        public static readonly List<Func<bool>> WaitChecks = new List<Func<bool>>();
        public static event Action OnReset;

        internal static int loading;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
        sealed class Timed { public MonoBehaviour target; public string method; public float at, repeat; public Object obj; }
        static readonly List<Timed> invokes = new List<Timed>();
        static readonly List<Timed> destroys = new List<Timed>();
        static readonly List<Object> destroyNow = new List<Object>();

        public static bool IsWaiting
        {
            get
            {
                foreach (var c in coroutines) if (!c.done && c.owner) return true;
                foreach (var i in invokes) if (i.target) return true;
                if (SceneManager.pending.Count > 0) return true;
                foreach (var w in WaitChecks) if (w()) return true;
                return false;
            }
        }

        internal static void Register(MonoBehaviour mb) { mb.messages = Messages.Of(mb.GetType()); behaviours.Add(mb); }

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FixedStep;
            Time.deltaTime = FixedStep * Time.timeScale;
            Time.timeD += Time.deltaTime;
            Time.unscaledD += FixedStep;
            Screen.ApplyPending();
            SceneManager.LoadPending();

            var snapshot = behaviours.ToArray();
            foreach (var b in snapshot) if (b.running && !b.started && !b.destroyed) { b.started = true; Messages.Send(b, b.messages.Start); }
            foreach (var b in snapshot) if (b.running && b.started && b.messages.FixedUpdate != null) Messages.Send(b, b.messages.FixedUpdate);
            foreach (var b in snapshot) if (b.running && b.started && b.messages.Update != null) Messages.Send(b, b.messages.Update);
            RunInvokes();
            foreach (var c in coroutines.ToArray()) c.Tick(false);
            foreach (var b in snapshot) if (b.running && b.started && b.messages.LateUpdate != null) Messages.Send(b, b.messages.LateUpdate);
            var eof = endOfFrame.ToArray(); endOfFrame.Clear();
            foreach (var c in eof) c.Tick(true);
            ProcessDestroys();
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(b => b.destroyed);
        }

        public static void Reset()
        {
            SceneManager.pending.Clear();
            foreach (var o in Object.live.ToArray()) if (o is GameObject g && !g.destroyed && g.transform.parent == null) g.DestroyNow();
            Object.live.Clear();
            behaviours.Clear(); coroutines.Clear(); endOfFrame.Clear(); invokes.Clear(); destroys.Clear(); destroyNow.Clear();
            loading = 0;
            Time.Reset();
            Random.InitState(0);
            Application.Reset();
            Screen.Reset();
            SceneManager.Reset();
            OnReset?.Invoke();
        }

        // ---- destroy queue ----
        internal static void QueueDestroy(Object o, float t)
        {
            if (t <= 0f) destroyNow.Add(o);
            else destroys.Add(new Timed { obj = o, at = Time.time + t });
        }
        static void ProcessDestroys()
        {
            for (int i = 0; i < destroys.Count; i++) if (destroys[i].at <= Time.time) { destroyNow.Add(destroys[i].obj); destroys.RemoveAt(i--); }
            while (destroyNow.Count > 0)
            {
                var a = destroyNow.ToArray(); destroyNow.Clear();
                foreach (var o in a) o.DestroyNow();
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float t, float repeat) => invokes.Add(new Timed { target = mb, method = method, at = Time.time + t, repeat = repeat });
        internal static void CancelInvokes(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => invokes.Exists(i => i.target == (object)mb && (method == null || i.method == method));
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!i.target) { invokes.Remove(i); continue; }
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                Messages.Call(i.target, i.method);
            }
        }

        // ---- coroutines ----
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        internal static void StopCoroutinesOf(MonoBehaviour mb) { foreach (var c in coroutines) if (c.owner == (object)mb) c.Stop(); }
        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine) { foreach (var c in coroutines) if (c.owner == (object)mb && c.root == routine) c.Stop(); }
        internal static void StopCoroutine(MonoBehaviour mb, string method)
        {
            foreach (var c in coroutines) if (c.owner == (object)mb && c.root.GetType().Name.StartsWith("<" + method + ">")) c.Stop();
        }
        internal static void WaitEndOfFrame(Coroutine c) => endOfFrame.Add(c);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, atEndOfFrame;
        int readyFrame;
        float resumeAt;
        Coroutine waitFor;

        internal void Stop() { done = true; stack.Clear(); }

        internal void Tick(bool endOfFrame)
        {
            if (done) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            if (endOfFrame != atEndOfFrame) return;
            if (!endOfFrame && (Time.frameCount < readyFrame || Time.time < resumeAt)) return;
            if (waitFor != null && !waitFor.done) return;
            Step();
        }

        internal void Step()
        {
            atEndOfFrame = false; waitFor = null; resumeAt = 0f; readyFrame = Time.frameCount + 1;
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
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: atEndOfFrame = true; EngineLoop.WaitEndOfFrame(this); return;
                    default: return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f; return false;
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

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        internal static double timeD, unscaledD;
        public static float time => (float)timeD;
        public static float unscaledTime => (float)unscaledD;
        public static float realtimeSinceStartup => (float)unscaledD;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime { get => EngineLoop.FixedStep; set { } }
        public static float fixedTime => time;
        public static float smoothDeltaTime => deltaTime;
        internal static void Reset() { deltaTime = unscaledDeltaTime = levelLoadTime = 0f; timeD = unscaledD = 0.0; frameCount = 0; timeScale = 1f; }
    }
}
