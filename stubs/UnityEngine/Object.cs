// Stand-in for UnityEngine's Object: names, fake null, Instantiate, Destroy, Find (Unity does not run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal static List<Object> live = new List<Object>();
        static int compactAt = 1024;
        internal bool destroyed;
        readonly int id = ++nextId;
        internal string m_name = "";

        // Every object joins the registry of live objects (Resources.FindObjectsOfTypeAll, FindObjectsOfType).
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

        // Unity's fake null: a destroyed object equals null (its fields stay readable).
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- Instantiate: a copy by Unity's serialization rule (GameObjects with their hierarchy) ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot)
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
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
                GameObject.RefreshTree(copy);
                return map[original];
            }
            var o = (Object)SerializedCopy.NewInstance(original.GetType());
            map[original] = o;
            SerializedCopy.CopyFields(original, o, map);
            o.m_name = original.m_name + "(Clone)";
            if (o is Material mat) mat.CopyFrom((Material)original);
            if (o is ScriptableObject so) so.Wake();
            return o;
        }

        // ---- Destroy: at the end of the frame ----
        public static void Destroy(Object obj) { if (obj) EngineLoop.QueueDestroy(obj); }
        internal virtual void DestroyNow()
        {
            if (destroyed) return;
            if (this is ScriptableObject) { var m = Messages.Of(GetType()); Messages.Send(this, m.OnDisable); Messages.Send(this, m.OnDestroy); }
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // Moves the whole root hierarchy of whatever object is passed, whereas Unity applies
            // DontDestroyOnLoad only to root GameObjects or components on them and logs a warning
            // for any other.
            if (go != null) go.transform.root.gameObject.scene = SceneManagement.SceneManager.ddolScene;
        }

        // ---- Find: objects in loaded scenes, active ones only ----
        public static T FindObjectOfType<T>() where T : Object { foreach (var o in live) if (o is T t && IsActive(o)) return t; return null; }
        public static T[] FindObjectsOfType<T>() where T : Object { var r = new List<T>(); foreach (var o in live.ToArray()) if (o is T t && IsActive(o)) r.Add(t); return r.ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { var r = new List<Object>(); foreach (var o in live.ToArray()) if (type.IsInstanceOfType(o) && IsActive(o)) r.Add(o); return r.ToArray(); }
        static bool IsActive(Object o)
        {
            if (o.destroyed) return false;
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            return go != null && go.scene_.isLoaded && go.activeInHierarchy;
        }
    }

    // Unity's serialization rule, used by Instantiate copies.
    internal static class SerializedCopy
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static object NewInstance(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Stand-in types (the packages' namespaces; the game's types have none) keep their state in private fields that
        // Unity would serialize, so all of theirs count.
        static bool IsStandIn(Type t) => t.Namespace != null && t.Assembly == typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(Object) && x != typeof(object); x = x.BaseType)
            {
                if (x == typeof(Component) || x == typeof(MonoBehaviour) || x == typeof(ScriptableObject) || x == typeof(Transform)) continue;
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && CanSerialize(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || IsStandIn(x)))
                        list.Add(f);
            }
            return fieldCache[t] = list.ToArray();
        }

        // What Unity's serializer keeps: plain values, references to engine objects, [Serializable] classes, and arrays or lists of those.
        static bool CanSerialize(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerialize(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsInterface && !t.IsAbstract;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        // References to objects of the copied hierarchy point at the copies; other engine objects are shared.
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList src)
            {
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) nl.Add(Copy(e, map, depth + 1));
                return nl;
            }
            if (depth > 10) return null;   // Unity's depth limit for nested plain classes
            var n = NewInstance(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
