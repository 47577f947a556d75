// Stand-in for UnityEngine's GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject (Unity does not run here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_active = true;
        internal Scene scene_;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            scene_ = SceneManager.activeSceneInternal;
            Add(typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }
        GameObject(string name, bool rect) { m_name = name; Add(rect ? typeof(RectTransform) : typeof(Transform)); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene { get => scene_; internal set => SetSceneTree(value); }
        internal void SetSceneTree(Scene s) { scene_ = s; foreach (var c in transform.children) c.gameObject.SetSceneTree(s); }
        public bool activeSelf => m_active;
        public bool activeInHierarchy { get { for (var t = transform; t != null; t = t.parent) if (!t.gameObject.m_active) return false; return true; } }
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_active == value || destroyed) return;
            m_active = value;
            RefreshTree(this);
        }

        Component Add(Type t)
        {
            var c = (Component)SerializedCopy.NewInstance(t);
            c.go = this;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t == typeof(RectTransform) && !(transform is RectTransform)) { var old = transform; var rt = new RectTransform(); rt.go = this; rt.TakeOver(old); components[0] = rt; old.destroyed = true; return rt; }
                return transform;
            }
            var c = Add(t);
            if (c is MonoBehaviour mb) EngineLoop.Register(mb);
            Refresh(this);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) { foreach (var c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && !o); }
        public T[] GetComponents<T>() { var r = new List<T>(); Collect(this, r, false, false); return r.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); Collect(this, results, false, false); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var r = new List<T>(); Collect(this, r, true, includeInactive, true); return r.Count > 0 ? r[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var r = new List<T>(); Collect(this, r, true, includeInactive); return r.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = transform; t != null; t = t.parent) if (includeInactive || t.gameObject.activeInHierarchy) Collect(t.gameObject, r, false, true);
            return r.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> r, bool children, bool includeInactive, bool firstOnly = false)
        {
            if (children && !includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T x && !c.destroyed) { r.Add(x); if (firstOnly) return; }
            if (children) foreach (var ch in go.transform.children.ToArray()) { Collect(ch.gameObject, r, true, includeInactive, firstOnly); if (firstOnly && r.Count > 0) return; }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/")) return null;
            foreach (var o in live.ToArray()) if (o is GameObject g && !g.destroyed && g.m_name == name && g.scene_.isLoaded && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var r = new List<GameObject>();
            foreach (var o in live.ToArray()) if (o is GameObject g && !g.destroyed && g.tag == tag && g.scene_.isLoaded && g.activeInHierarchy) r.Add(g);
            return r.ToArray();
        }

        public void SendMessage(string methodName) { foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) Messages.Call(mb, methodName); }

        // Copies this hierarchy (objects and components; fields are copied by the caller once the map is complete).
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.m_name, src.transform is RectTransform);
            g.m_active = src.m_active; g.tag = src.tag; g.layer = src.layer; g.scene_ = src.scene_;
            map[src] = g;
            src.transform.CopyTo(g.transform);
            map[src.transform] = g.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = g.Add(c.GetType());
                map[c] = nc;
                if (nc is MonoBehaviour mb) EngineLoop.Register(mb);
            }
            foreach (var ch in src.transform.children)
            {
                var cc = CloneTree(ch.gameObject, map);
                cc.transform.parentInternal = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        // Sends Awake/OnEnable/OnDisable as this object's activity now requires (and its children's).
        internal static void RefreshTree(GameObject go)
        {
            if (EngineLoop.loading > 0 || go.destroyed) return;
            Refresh(go);
            foreach (var ch in go.transform.children.ToArray()) RefreshTree(ch.gameObject);
        }
        internal static void Refresh(GameObject go)
        {
            if (EngineLoop.loading > 0) return;
            bool active = go.activeInHierarchy && !go.destroyed && go.scene_.isLoaded;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) mb.RefreshState(active);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in transform.children.ToArray()) ch.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            transform.parentInternal?.children.Remove(transform);
            transform.parentInternal = null;
            transform.destroyed = true;
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go != null ? go.m_name : m_name;
        internal override void SetName(string v) { if (go != null) go.m_name = v; else m_name = v; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        internal override void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            go?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour mb && go != null) mb.RefreshState(go.activeInHierarchy && go.scene_.isLoaded); }
        }
        public bool isActiveAndEnabled => m_Enabled && go != null && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, running, started;
        internal Messages messages;

        internal void RefreshState(bool active)
        {
            if (EngineLoop.loading > 0 || destroyed) return;
            if (active && !awoken) { awoken = true; Messages.Send(this, messages.Awake); if (destroyed || !go.activeInHierarchy) return; }
            if (!active) EngineLoop.StopCoroutinesOf(this);
            bool should = active && enabled && awoken;
            if (should == running) return;
            running = should;
            Messages.Send(this, should ? messages.OnEnable : messages.OnDisable);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (running) { running = false; Messages.Send(this, messages.OnDisable); }
            EngineLoop.StopCoroutinesOf(this);
            EngineLoop.CancelInvokes(this, null);
            base.DestroyNow();
            if (awoken) Messages.Send(this, messages.OnDestroy);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy || destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.Start(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutine(this, methodName);
        public void StopAllCoroutines() => EngineLoop.StopCoroutinesOf(this);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        bool inited;
        public ScriptableObject() { }
        internal void Init()
        {
            if (inited) return;
            inited = true;
            var m = Messages.Of(GetType());
            Messages.Send(this, m.Awake);
            Messages.Send(this, m.OnEnable);
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)SerializedCopy.NewInstance(type);
            so.Init();
            return so;
        }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            var m = Messages.Of(GetType());
            Messages.Send(this, m.OnDisable);
            Messages.Send(this, m.OnDestroy);
            destroyed = true;
        }
    }
}
