// The content loader: reads data/ (the game's assets as JSON, the name tables, the I2 term table) into ScriptableObjects and the scenes' components.
//
// Use: each scene builder calls Content.Load(components) with the components it placed, after their placeholders are
// filled and before the scene wakes (Awake/Start read the lists). Every component whose type a data file names gets
// those fields: the Global* databases (PersistentObjects), CharacterSelection (MainMenu), MapEventManager (Map),
// SkillController, AI, UnitBattleManager, BattleMapManager, AudienceManager (Battle). The first call after
// EngineLoop.Reset creates every asset anew (the game changes some templates at run time); the first call ever also
// loads data/I2Languages.tsv into I2's LocalizationManager. Content.DataDir is the data folder (found by walking up
// from the program's folder, then from the current folder).
//
// Data files (data/*.json): an object whose keys are the game's type names.
//   "SomeComponent": { "Field": value, ... }   fields of that scene component (files may share a component);
//   "SomeAssetType": [ asset, ... ]            free-standing assets of that ScriptableObject type, placed in no list.
// An asset is an object with "name" and fields by the class's own names ([SerializeField] private ones too). Values:
// numbers, true/false, text; enum members by name; Color "#RRGGBB" or "#RRGGBBAA"; Vector2/3(Int) [x, y(, z)];
// a Stat field a number (its BaseValue); lists as arrays; a [Serializable] class as an object. Where a
// UnityEngine.Object goes: an object is a new asset of that type defined right there, a text the asset of that name
// (any file), null none; art, sound and tiles are blank placeholders of that name (one per type and name, so the
// same Tile object marks the map data and BattleMapManager's marker fields), a TextAsset holds the text of that file
// in data/. Fields left out keep their initial values; lists, strings and [Serializable] classes still null become
// empty, as Unity's serializer leaves them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Object = UnityEngine.Object;

public static class Content
{
    public static string DataDir = FindDataDir();

    static readonly Dictionary<string, JObject> components = new Dictionary<string, JObject>();
    static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>();
    static bool loaded, termsLoaded;

    static Content() { EngineLoop.OnReset += () => loaded = false; }

    public static void Load(IEnumerable<Component> sceneComponents)
    {
        if (!loaded) LoadAll();
        foreach (var c in sceneComponents)
            if (c && components.TryGetValue(c.GetType().Name, out var data)) Fill(c, data);
    }

    static void LoadAll()
    {
        if (!termsLoaded) { I2.Loc.LocalizationManager.LoadTermTable(Path.Combine(DataDir, "I2Languages.tsv")); termsLoaded = true; }
        components.Clear();
        assets.Clear();
        var created = new List<(Object asset, JObject data)>();
        foreach (var file in Directory.GetFiles(DataDir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
        {
            foreach (var entry in JObject.Parse(File.ReadAllText(file)).Properties())
            {
                var type = typeof(ProgressManager).Assembly.GetType(entry.Name) ?? throw new InvalidDataException(file + ": no type " + entry.Name);
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                    foreach (var a in (JArray)entry.Value) Create(type, (JObject)a, created);
                else
                {
                    var fields = (JObject)entry.Value;
                    if (components.TryGetValue(entry.Name, out var before)) before.Merge(fields); else components[entry.Name] = fields;
                    Scan(type, fields, created);
                }
            }
        }
        // References by name resolve once every asset exists.
        foreach (var (asset, data) in created) Fill(asset, data);
        loaded = true;
    }

    // ---- pass 1: create the assets written out in the data (wherever an object stands for a UnityEngine.Object) ----

    static void Create(Type type, JObject data, List<(Object, JObject)> created)
    {
        var asset = ScriptableObject.CreateInstance(type);
        asset.name = (string)data["name"] ?? throw new InvalidDataException("a " + type.Name + " without a name");
        Register(asset);
        created.Add((asset, data));
        Scan(type, data, created);
    }

    static void Scan(Type type, JObject data, List<(Object, JObject)> created)
    {
        foreach (var p in data.Properties())
            if (p.Name != "name") ScanValue(Field(type, p.Name).FieldType, p.Value, created);
    }

    static void ScanValue(Type type, JToken value, List<(Object, JObject)> created)
    {
        if (value is JArray array) { foreach (var v in array) ScanValue(ElementType(type), v, created); }
        else if (value is JObject obj)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type)) Create(type, obj, created);
            else if (type != typeof(Stat) && !typeof(Object).IsAssignableFrom(type)) Scan(type, obj, created);
        }
    }

    // ---- pass 2: set the fields ----

    static void Fill(object target, JObject data)
    {
        foreach (var p in data.Properties())
            if (p.Name != "name") { var f = Field(target.GetType(), p.Name); f.SetValue(target, Value(f.FieldType, p.Value)); }
        Defaults(target, 0);
    }

    static object Value(Type type, JToken v)
    {
        if (v.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (typeof(Object).IsAssignableFrom(type)) return Find(type, v is JObject o ? (string)o["name"] : (string)v);
        if (type == typeof(Stat) && v.Type != JTokenType.Object) return new Stat { BaseValue = (int)v };
        if (type.IsEnum) return Enum.Parse(type, (string)v);
        if (type == typeof(Color)) return HexColor((string)v);
        if (type == typeof(Vector2)) return new Vector2((float)v[0], (float)v[1]);
        if (type == typeof(Vector3)) return new Vector3((float)v[0], (float)v[1], v.Count() > 2 ? (float)v[2] : 0f);
        if (type == typeof(Vector2Int)) return new Vector2Int((int)v[0], (int)v[1]);
        if (type == typeof(Vector3Int)) return new Vector3Int((int)v[0], (int)v[1], v.Count() > 2 ? (int)v[2] : 0);
        if (type.IsArray || IsList(type))
        {
            var items = v.Select(x => Value(ElementType(type), x)).ToList();
            IList list = type.IsArray ? Array.CreateInstance(type.GetElementType(), items.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; i++) { if (type.IsArray) list[i] = items[i]; else list.Add(items[i]); }
            return list;
        }
        if (v is JObject fields)
        {
            var o = Activator.CreateInstance(type, true);
            Fill(o, fields);
            return o;
        }
        return v.ToObject(type);
    }

    // A loaded asset of that type and name, or a placeholder (art, sound, tiles, text files).
    static Object Find(Type type, string name)
    {
        if (assets.TryGetValue(name, out var list) && list.FirstOrDefault(type.IsInstanceOfType) is Object found) return found;
        if (IsGame(type)) throw new InvalidDataException("no " + type.Name + " named " + name);
        Object a;
        if (type == typeof(TextAsset)) a = new TextAsset { text = File.ReadAllText(Path.Combine(DataDir, name)) };
        else if (type == typeof(TileBase) || type == typeof(Tile)) a = ScriptableObject.CreateInstance<Tile>();
        else if (typeof(ScriptableObject).IsAssignableFrom(type)) a = ScriptableObject.CreateInstance(type);
        else a = (Object)Activator.CreateInstance(type);
        a.name = name;
        Register(a);
        return a;
    }

    static void Register(Object a)
    {
        if (!assets.TryGetValue(a.name, out var list)) assets[a.name] = list = new List<Object>();
        if (list.Any(o => o.GetType() == a.GetType())) throw new InvalidDataException("two " + a.GetType().Name + "s named " + a.name);
        list.Add(a);
    }

    // What Unity's serializer gives a field left null: empty text and lists, a new [Serializable] class.
    static void Defaults(object o, int depth)
    {
        if (depth > 7) return;
        foreach (var f in SerializedFields(o.GetType()))
        {
            var t = f.FieldType;
            var v = f.GetValue(o);
            if (v != null) { if (IsPlainClass(t)) Defaults(v, depth + 1); continue; }
            if (t == typeof(string)) f.SetValue(o, "");
            else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
            else if (IsList(t) && !IsList(ElementType(t))) f.SetValue(o, Activator.CreateInstance(t));
            else if (IsPlainClass(t)) { var n = Activator.CreateInstance(t, true); Defaults(n, depth + 1); f.SetValue(o, n); }
        }
    }

    // ---- reflection ----

    static FieldInfo Field(Type type, string name)
    {
        var f = SerializedFields(type).FirstOrDefault(x => x.Name == name);
        return f ?? throw new InvalidDataException(type.Name + " has no serialized field " + name);
    }

    // Unity's rule: public or [SerializeField] instance fields, not [NonSerialized], static, const or readonly (the game's own classes).
    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && IsGame(t); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsNotSerialized && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    yield return f;
    }

    static bool IsGame(Type t) => t.Namespace == null && t.Assembly == typeof(ProgressManager).Assembly;
    static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
    static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : t;
    static bool IsPlainClass(Type t) => IsGame(t) && t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t);

    static Color HexColor(string s)
    {
        s = s.TrimStart('#');
        float C(int i) => i < s.Length ? int.Parse(s.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
        return new Color(C(0), C(2), C(4), C(6));
    }

    static string FindDataDir()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "data", "I2Languages.tsv"))) return Path.Combine(d.FullName, "data");
        return Path.Combine(Directory.GetCurrentDirectory(), "data");
    }
}
