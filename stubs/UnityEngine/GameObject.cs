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

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { scene_ = SceneManager.activeSceneInternal; }
        GameObject(string name, bool rect) { m_name = name; Add(rect ? typeof(RectTransform) : typeof(Transform)); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        internal Scene scene { get => scene_; set => SetSceneTree(value); }
        internal void SetSceneTree(Scene s) { scene_ = s; foreach (var c in transform.children) c.gameObject.SetSceneTree(s); }
        public bool activeSelf => m_active;
        public bool activeInHierarchy { get { for (var t = transform; t != null; t = t.parentInternal) if (!t.go.m_active) return false; return true; } }

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive here; Unity throws a MissingReferenceException.
            if (m_active == value || destroyed) return;
            m_active = value;
            RefreshTree(this);
        }

        Component Add(Type t)
        {
            var c = (Component)SerializedCopy.NewInstance(t);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.Register(mb);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t == typeof(RectTransform) && !(transform is RectTransform))
                {
                    var old = transform; var rt = new RectTransform { go = this };
                    rt.TakeOver(old); components[0] = rt; old.destroyed = true;
                }
                return transform;
            }
            var c = Add(t);
            Refresh(this);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) { foreach (var c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in components) if (c is T x && !c.destroyed) results.Add(x); }
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var ch in transform.children) { c = ch.go.GetComponentInChildren<T>(); if (c != null) return c; }
            return default;
        }

        // Copies this hierarchy: objects and components (their fields are copied by the caller once the map is complete).
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.m_name, src.transform is RectTransform) { m_active = src.m_active, tag = src.tag, scene_ = src.scene_ };
            map[src] = g;
            src.transform.CopyTo(g.transform);
            map[src.transform] = g.transform;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = g.Add(c.GetType());
            foreach (var ch in src.transform.children)
            {
                var cc = CloneTree(ch.go, map);
                cc.transform.parentInternal = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        // Sends Awake/OnEnable/OnDisable as the activity of this object and its children now requires.
        internal static void RefreshTree(GameObject go)
        {
            if (EngineLoop.loading > 0 || go.destroyed) return;
            Refresh(go);
            foreach (var ch in go.transform.children.ToArray()) RefreshTree(ch.go);
        }
        static void Refresh(GameObject go)
        {
            if (EngineLoop.loading > 0) return;
            bool active = go.activeInHierarchy && !go.destroyed && go.scene_.isLoaded;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) mb.RefreshState(active);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in transform.children.ToArray()) ch.go.DestroyNow();
            foreach (var c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            transform.parentInternal?.children.Remove(transform);
            transform.parentInternal = null;
            transform.destroyed = true;
            destroyed = true;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        internal GameObject go;
        // As in Unity, a destroyed component's fields stay readable but its engine side is gone.
        public GameObject gameObject => destroyed ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : go;
        /// <summary>
        /// Unlike gameObject, transform does not throw once the component is destroyed; Unity's
        /// does.
        /// </summary>
        public Transform transform => go?.transform;
        internal override string GetName() => go != null ? go.m_name : m_name;
        internal override void SetName(string v) { if (go != null) go.m_name = v; else m_name = v; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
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

    // Unity's messages reach a script by reflection, at any access level (see EngineLoop).
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, running, started;
        internal Messages messages;

        // Awake once first active; OnEnable/OnDisable as the script starts or stops running; coroutines end with the activity.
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
            base.DestroyNow();
            if (awoken) Messages.Send(this, messages.OnDestroy);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || destroyed || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() => EngineLoop.StopCoroutinesOf(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)SerializedCopy.NewInstance(type);
            so.Wake();
            return so;
        }
        internal void Wake()
        {
            var m = Messages.Of(GetType());
            Messages.Send(this, m.Awake);
            Messages.Send(this, m.OnEnable);
        }
    }
}
