// The start: builds a scene's plainest form, as a saved Unity scene would load (objects, the game's components, every unassigned serialized field a blank placeholder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SceneBuilder
{
    static readonly Assembly Game = typeof(ProgressManager).Assembly;
    static readonly Dictionary<(Type, string), Object> assets = new Dictionary<(Type, string), Object>();
    // What a player sees change: the panels, controls and audio sources the scene wires, with their last reported state.
    public static readonly Dictionary<Object, string> Watched = new Dictionary<Object, string>();
    readonly List<Object> watch = new List<Object>();

    public readonly List<Component> Table = new List<Component>();   // the components the scene table places
    readonly Transform root;                                          // parent of every object (PersistentObjects) or null
    readonly Transform prefabRoot;                                    // inactive holder of prefab templates
    readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    readonly Queue<(Component c, List<Component> scope)> toFill = new Queue<(Component, List<Component>)>();
    readonly List<GameObject> objects = new List<GameObject>();

    // persistent: every object under one root that carries the game's DontDestroyOnLoad.
    public SceneBuilder(bool persistent)
    {
        if (persistent)
        {
            var r = NewObject("PersistentObjects", null, false);
            r.AddComponent(typeof(DontDestroyOnLoad));
            root = r.transform;
        }
        prefabRoot = NewObject("Prefabs", root, false).transform;
    }

    // One object of the scene table with these of the game's (or engine) components.
    public GameObject Add(string name, params Type[] types)
    {
        var go = NewObject(name, root, root != null);
        if (root == null) go.SetActive(false);
        foreach (var t in types) AddComponent(go, t, Table, Table);
        objects.Add(go);
        return go;
    }

    // One object per type, named after it.
    public void AddEach(params Type[] types) { foreach (var t in types) Add(t.Name, t); }

    public T Get<T>() where T : Component => (T)Table.FirstOrDefault(c => c is T);

    // Fills every unassigned field, then wakes the scene (Awake runs after the fields are set, as in Unity).
    public void Finish(Action<SceneBuilder> values)
    {
        while (toFill.Count > 0) { var (c, scope) = toFill.Dequeue(); Fill(c, scope); }
        values?.Invoke(this);
        if (root != null) root.gameObject.SetActive(true);
        else foreach (var go in objects) go.SetActive(true);
        foreach (var o in watch) Watched[o] = State(o);
    }

    // "opened"/"closed" for a panel, "enabled"/"disabled" for a shown control, "plays <clip>"/"stopped" for an audio source.
    public static string State(Object o)
    {
        switch (o)
        {
            case GameObject g: return g.activeInHierarchy ? "opened" : "closed";
            case Selectable c: return !c.gameObject.activeInHierarchy ? null : c.interactable ? "enabled" : "disabled";
            case AudioSource a: return a.isPlaying && a.clip ? "plays " + a.clip.name : "stopped";
        }
        return null;
    }

    public static GameObject NewObject(string name, Transform parent, bool active)
    {
        var go = new GameObject(name);
        go.AddComponent(typeof(RectTransform));
        go.SetActive(active);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    // addTo: the list the component joins (the scene table, a prefab's own list, or none for a placeholder);
    // scope: where its fields look for the objects they reference.
    Component AddComponent(GameObject go, Type t, List<Component> addTo, List<Component> scope)
    {
        var c = go.GetComponent(t) ?? go.AddComponent(t);
        addTo?.Add(c);
        if (IsGame(t)) toFill.Enqueue((c, scope));
        if (Scenes.Needs.TryGetValue(t, out var needs)) foreach (var n in needs) AddComponent(go, n, addTo, scope);
        // Renderers and graphics as the editor makes them: with the default material.
        if (c is Renderer r && !r.sharedMaterial) r.sharedMaterial = (Material)Asset(typeof(Material), "Sprites-Default");
        if (c is Graphic g && !g.material) g.material = (Material)Asset(typeof(Material), "Default UI Material");
        // A scroll view made in the editor comes with its content object.
        if (c is ScrollRect sr && !sr.content) sr.content = (RectTransform)NewObject("Content", go.transform, true).transform;
        // A control made in the editor comes with its Image as target graphic.
        if (c is Selectable s && !s.targetGraphic) s.targetGraphic = go.GetComponent<Graphic>() ?? (Graphic)go.AddComponent(typeof(Image));
        return c;
    }

    // ---- the generic filler ----

    // Unity's rule: public or [SerializeField] instance fields, not [NonSerialized], static, const or readonly.
    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && IsGame(t); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    yield return f;
    }

    void Fill(Component c, List<Component> scope)
    {
        // A manager with a main window keeps its other parts inside it (closed with it), as its panel is built.
        var inside = c.gameObject;
        if (Scenes.Windows.TryGetValue(c.GetType(), out var window))
        {
            var w = c.GetType().GetField(window);
            if (!(w.GetValue(c) as Object)) w.SetValue(c, Make(typeof(GameObject), window, c.GetType().Name + "." + window, c.gameObject, scope, false));
            inside = (GameObject)w.GetValue(c);
        }
        foreach (var f in SerializedFields(c.GetType()))
        {
            string key = f.DeclaringType.Name + "." + f.Name;
            if (Scenes.Unset.Contains(key)) continue;
            var owner = Scenes.Outside.Contains(key) ? c.gameObject : inside;
            var t = f.FieldType;
            var v = f.GetValue(c);
            if (typeof(Object).IsAssignableFrom(t)) { if (!(v as Object)) f.SetValue(c, Make(t, f.Name, key, owner, scope, false)); }
            else if (t.IsArray || IsList(t)) f.SetValue(c, FillList(t, v, f.Name, key, c, owner, scope));
            else if (v == null) f.SetValue(c, Plain(t, 0));
        }
    }

    object FillList(Type t, object v, string name, string key, Component c, GameObject owner, List<Component> scope)
    {
        var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        var list = (IList)v;
        int count = list?.Count ?? 0;
        if (Scenes.Counts.TryGetValue(key, out int n)) count = Math.Max(count, n);
        else if (count == 0 && (e == typeof(Color) || IsArt(e)) && !Array.Exists(Scenes.ContentHolders, h => h == c.GetType())) count = Scenes.ArtListSize;
        if (t.IsArray)
        {
            var a = Array.CreateInstance(e, count);
            if (list != null) for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
            list = a;
        }
        else if (list == null) list = (IList)Activator.CreateInstance(t);
        while (list.Count < count && !t.IsArray) list.Add(e.IsValueType ? Activator.CreateInstance(e) : null);
        if (list.Count == 0 || !(typeof(Object).IsAssignableFrom(e) || e == typeof(Color))) return list;
        if (!Scenes.Counts.ContainsKey(key) && !IsArt(e) && e != typeof(Color)) return list;
        for (int i = 0; i < list.Count; i++)
        {
            if (e == typeof(Color)) { if ((Color)list[i] == default(Color)) list[i] = Color.white; }
            else if (!(list[i] as Object)) list[i] = Make(e, name + i, key, owner, scope, true);
        }
        return list;
    }

    // A blank placeholder for a reference field named `name` (key: Class.Field) of a component on `owner`.
    object Make(Type t, string name, string key, GameObject owner, List<Component> scope, bool listElement)
    {
        if (Scenes.Prefabs.TryGetValue(key, out var parts))
        {
            var p = Prefab(key, name, parts);
            return t == typeof(GameObject) ? (object)p : p.GetComponent(t);
        }
        if (t == typeof(GameObject)) { var panel = Placeholder(owner, name, key, null, !Scenes.StartsClosed(name), scope); watch.Add(panel); return panel; }
        if (typeof(Transform).IsAssignableFrom(t)) return Placeholder(owner, name, key, null, true, scope).transform;
        if (typeof(Component).IsAssignableFrom(t))
        {
            if (IsGame(t) && !listElement && !Scenes.Parts.Contains(key))
            {
                for (var p = owner.transform.parent; p != null; p = p.parent) if (p.gameObject.GetComponent(t) is Component up) return up;
                return scope.FirstOrDefault(x => t.IsInstanceOfType(x));
            }
            if (t == typeof(Camera) && scope.FirstOrDefault(x => x is Camera) is Component cam) return cam;
            if (t.IsAbstract) return null;
            var part = Placeholder(owner, name, key, t, true, scope).GetComponent(t);
            if (part is Selectable || part is AudioSource) watch.Add(part);
            return part;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(t))
        {
            if (IsGame(t)) return null;   // content: data/ (the content loader)
            if (t == typeof(InputActionAsset)) return Scenes.Keybindings();
        }
        return Asset(t, name);
    }

    // A child of `owner` named `name`, carrying t (and its needs) and what Scenes.With and Scenes.Shapes add for this field.
    GameObject Placeholder(GameObject owner, string name, string key, Type t, bool active, List<Component> scope)
    {
        var go = NewObject(name, owner.transform, active);
        if (t != null) AddComponent(go, t, null, scope);
        if (Scenes.With.TryGetValue(key, out var with)) foreach (var w in with) AddComponent(go, w, null, scope);
        if (Scenes.Shapes.TryGetValue(key, out var shape)) shape(go);
        return go;
    }

    // A prefab template: active itself, under the inactive Prefabs holder, so Instantiate gives a live copy.
    GameObject Prefab(string key, string name, Type[] parts)
    {
        if (prefabs.TryGetValue(key, out var p)) return p;
        p = NewObject(name, prefabRoot, true);
        var scope = new List<Component>();
        foreach (var t in parts) AddComponent(p, t, scope, scope);
        if (Scenes.Shapes.TryGetValue(key, out var shape)) shape(p);
        return prefabs[key] = p;
    }

    // Art and sound: one blank named asset per type and name, shared as assets are.
    public static Object Asset(Type t, string name)
    {
        if (assets.TryGetValue((t, name), out var a) && a) return a;
        if (t.IsAbstract) return null;
        if (typeof(ScriptableObject).IsAssignableFrom(t)) a = ScriptableObject.CreateInstance(t);
        else
        {
            var ctor = t.GetConstructor(Type.EmptyTypes);
            if (ctor == null) return null;
            a = (Object)ctor.Invoke(null);
        }
        a.name = name;
        return assets[(t, name)] = a;
    }

    // What the serializer makes of an empty field: "" for a string, an empty list or array, a new [Serializable]
    // class or UnityEvent (its own fields likewise); anything else stays null.
    static object Plain(Type t, int depth)
    {
        if (t == typeof(string)) return "";
        if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
        if (IsList(t)) return Activator.CreateInstance(t);
        if (depth > 6 || t.IsValueType || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return null;
        if (!t.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(t)) return null;
        var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        var o = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        Defaults(o, depth + 1);
        return o;
    }

    // The serializer's empty values for o's null serialized fields (strings, lists, [Serializable] classes; references
    // stay null): what a ScriptableObject made with CreateInstance has once Unity has loaded it as an asset.
    public static void Defaults(object o, int depth = 0)
    {
        for (var x = o.GetType(); x != null && x != typeof(object) && x != typeof(Object); x = x.BaseType)
            foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(o) == null)
                    f.SetValue(o, Plain(f.FieldType, depth));
    }

    static bool IsGame(Type t) => t.Assembly == Game && t.Namespace == null;
    static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
    static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && !IsGame(t);
}
