// Stand-in for UnityEngine's Object: names, fake null, Instantiate, Destroy, Find (Unity does not run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        internal static List<Object> live = new List<Object>();
        static int compactAt = 1024;
        internal bool destroyed, destroyQueued;
        readonly int id = ++nextId;
        internal string m_name = "";
        public HideFlags hideFlags;

        public Object()
        {
            live.Add(this);
            if (live.Count > compactAt) { live.RemoveAll(o => o.destroyed); compactAt = Math.Max(1024, live.Count * 2); }
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string v) => m_name = v;
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is Component || original is GameObject)
            {
                GameObject src = original is Component c ? c.gameObject : (GameObject)original;
                var copy = GameObject.CloneTree(src, map);
                copy.m_name = src.m_name + "(Clone)";
                foreach (var kv in map) if (kv.Key is Component oc) SerializedCopy.CopyFields(oc, kv.Value, map);
                var t = copy.transform;
                if (parent != null) t.SetParent(parent, worldStays, false);
                else copy.scene = SceneManagement.SceneManager.activeSceneInternal;
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                GameObject.RefreshTree(copy);
                return map[original];
            }
            var clone = SerializedCopy.NewInstance(original.GetType());
            map[original] = (Object)clone;
            SerializedCopy.CopyFields(original, (Object)clone, map);
            var o = (Object)clone;
            o.m_name = original.m_name + "(Clone)";
            if (o is ScriptableObject so) so.Init();
            return o;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj || obj.destroyQueued) return;
            if (t <= 0f) obj.destroyQueued = true;
            EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (obj) obj.DestroyNow(); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            go.SetSceneTree(SceneManagement.SceneManager.ddolScene);
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in live) if (Matches(o, type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var r = new List<T>();
            foreach (var o in live.ToArray()) if (Matches(o, typeof(T), includeInactive)) r.Add((T)o);
            return r.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var r = new List<Object>();
            foreach (var o in live.ToArray()) if (Matches(o, type, includeInactive)) r.Add(o);
            return r.ToArray();
        }
        static bool Matches(Object o, Type type, bool includeInactive)
        {
            if (o.destroyed || !type.IsInstanceOfType(o)) return false;
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null || !go.scene.isLoaded) return false;
            return includeInactive || (go.activeInHierarchy && (!(o is Behaviour b) || b.enabled));
        }
    }

    // Unity's serialization rule, used by Instantiate copies.
    internal static class SerializedCopy
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static object NewInstance(Type t)
        {
            if (t.IsArray) return null;
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Stand-in types keep their state in private fields (Unity would serialize it), so all of theirs count.
        static bool IsStandIn(Type t) => t.Assembly == typeof(Object).Assembly && t.Namespace != null && StandInNamespace(t.Namespace);
        static bool StandInNamespace(string ns) => ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro") || ns.StartsWith("DG.") || ns.StartsWith("I2") || ns.StartsWith("Febucci") || ns.StartsWith("LeTai") || ns.StartsWith("Steamworks");

        internal static FieldInfo[] Fields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var r)) return r;
                var list = new List<FieldInfo>();
                for (var x = t; x != null && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                {
                    if (x == typeof(Component) || x == typeof(MonoBehaviour) || x == typeof(ScriptableObject) || x == typeof(Transform)) continue;
                    foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true) || IsStandIn(x)) list.Add(f);
                    }
                }
                return fieldCache[t] = list.ToArray();
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = Copy(f.GetValue(src), f.FieldType, map, depth, out bool ok);
                if (ok) f.SetValue(dst, v);
            }
        }

        static object Copy(object v, Type declared, Dictionary<Object, Object> map, int depth, out bool ok)
        {
            ok = true;
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 10) { ok = false; return null; }
            if (v is Array a)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), et, map, depth + 1, out _), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) nl.Add(Copy(e, et, map, depth + 1, out _));
                return nl;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || (t.Namespace != null && t.Namespace.StartsWith("System")) || !t.IsDefined(typeof(SerializableAttribute), false))
            { ok = false; return null; }
            var n = NewInstance(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
