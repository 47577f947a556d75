// Stand-in for Easy Save 3 (ES3, ES3Settings, ES3Serializable): key-value files as plain JSON under Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ES3SerializableAttribute : Attribute { }

public class ES3Settings
{
    // The project's default settings: file "Data.es3", location Cache.
    public ES3.Location location = ES3.Location.Cache;
    public string path = "Data.es3";
    public ES3.EncryptionType encryptionType = ES3.EncryptionType.None; // accepted; files stay plain JSON
    public string encryptionPassword = "";

    public ES3Settings(string path = null, ES3Settings settings = null)
    {
        if (settings != null) { location = settings.location; this.path = settings.path; encryptionType = settings.encryptionType; encryptionPassword = settings.encryptionPassword; }
        if (path != null) this.path = path;
    }

    public ES3Settings(ES3.EncryptionType encryptionType, string encryptionPassword)
    {
        this.encryptionType = encryptionType;
        this.encryptionPassword = encryptionPassword;
    }

    internal string FullPath => Path.Combine(Application.persistentDataPath, path);
}

public static class ES3
{
    public enum Location { File, Cache }
    public enum EncryptionType { None, AES }

    // One file's keys (values as JSON, taken when saved) and the identities of the objects saved in or
    // loaded from it: an object keeps one id per file, so objects shared between keys come back shared.
    class FileData
    {
        public readonly Dictionary<string, JToken> values = new Dictionary<string, JToken>();
        public readonly Dictionary<object, string> ids = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        public readonly Dictionary<string, object> objects = new Dictionary<string, object>();
        public long nextId = 1;
    }

    static readonly Dictionary<string, FileData> cache = new Dictionary<string, FileData>();

    static ES3() { EngineLoop.OnReset += () => cache.Clear(); }

    public static void Save<T>(string key, T value) { Save(key, value, new ES3Settings()); }

    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        FileData file = Open(settings);
        var writer = new JTokenWriter();
        Serializer(file).Serialize(writer, value, typeof(T));
        // The key holds only the value's JSON. Easy Save stores each key as an object with
        // "__type" and "value" entries.
        file.values[key] = writer.Token;
        if (settings.location == Location.File) Write(file, settings);
    }

    public static T Load<T>(string key)
    {
        FileData file = Open(new ES3Settings());
        if (!file.values.TryGetValue(key, out JToken token))
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"Data.es3\". Use Load<T>(key, defaultValue) if you want to return a default value if the key does not exist.");
        return token.ToObject<T>(Serializer(file));
    }

    public static T Load<T>(string key, T defaultValue) { return Load(key, defaultValue, new ES3Settings()); }

    public static T Load<T>(string key, T defaultValue, ES3Settings settings)
    {
        FileData file = Open(settings);
        return file.values.TryGetValue(key, out JToken token) ? token.ToObject<T>(Serializer(file)) : defaultValue;
    }

    public static bool FileExists(string filePath, ES3Settings settings)
    {
        var s = new ES3Settings(filePath, settings);
        return s.location == Location.File ? File.Exists(s.FullPath) : cache.ContainsKey(s.path);
    }

    public static void DeleteFile() { DeleteFile(new ES3Settings()); }

    public static void DeleteFile(string filePath, ES3Settings settings) { DeleteFile(new ES3Settings(filePath, settings)); }

    public static void DeleteFile(ES3Settings settings)
    {
        if (settings.location == Location.File) { if (File.Exists(settings.FullPath)) File.Delete(settings.FullPath); }
        else cache.Remove(settings.path);
    }

    public static void CacheFile() { CacheFile(new ES3Settings()); }

    public static void CacheFile(string filePath) { CacheFile(new ES3Settings(filePath)); }

    // Reads the file from disk into the cache; a missing file leaves the cache as it is (as Easy Save does).
    static void CacheFile(ES3Settings settings)
    {
        if (File.Exists(settings.FullPath)) cache[settings.path] = Read(settings);
    }

    public static void StoreCachedFile() { StoreCachedFile(new ES3Settings()); }

    public static void StoreCachedFile(string filePath) { StoreCachedFile(new ES3Settings(filePath)); }

    static void StoreCachedFile(ES3Settings settings)
    {
        if (!cache.TryGetValue(settings.path, out FileData file))
            throw new FileNotFoundException("The file '" + settings.path + "' could not be stored because it could not be found in the cache.");
        Write(file, settings);
    }

    static FileData Open(ES3Settings settings)
    {
        if (settings.location == Location.File) return File.Exists(settings.FullPath) ? Read(settings) : new FileData();
        if (!cache.TryGetValue(settings.path, out FileData file)) cache[settings.path] = file = new FileData();
        return file;
    }

    static FileData Read(ES3Settings settings)
    {
        var file = new FileData();
        JObject root;
        using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(settings.FullPath))) { DateParseHandling = DateParseHandling.None })
            root = JObject.Load(reader);
        foreach (var p in root.Properties()) file.values[p.Name] = p.Value;
        // Ids saved later into this file continue after the ones already in it.
        foreach (var t in root.Descendants())
            if (t is JProperty jp && jp.Name == "$id" && long.TryParse((string)jp.Value, out long n) && n >= file.nextId) file.nextId = n + 1;
        return file;
    }

    static void Write(FileData file, ES3Settings settings)
    {
        var root = new JObject();
        foreach (var kv in file.values) root[kv.Key] = kv.Value.DeepClone();
        string dir = Path.GetDirectoryName(settings.FullPath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllText(settings.FullPath, root.ToString(Formatting.Indented));
    }

    static JsonSerializer Serializer(FileData file)
    {
        var s = new JsonSerializer { ContractResolver = FieldResolver.Instance, ReferenceLoopHandling = ReferenceLoopHandling.Serialize };
        s.Converters.Add(new StringEnumConverter());
        s.Converters.Add(new ObjectConverter(file));
        return s;
    }

    // Unity's serialization rule: instance fields that are public or [SerializeField], not [NonSerialized],
    // static, const or readonly, base classes included (up to the engine's ScriptableObject). Engine structs
    // (Vector3, Color, ...) keep all their fields.
    static readonly Dictionary<Type, Dictionary<string, FieldInfo>> fieldCache = new Dictionary<Type, Dictionary<string, FieldInfo>>();

    static Dictionary<string, FieldInfo> Fields(Type type)
    {
        if (fieldCache.TryGetValue(type, out var fields)) return fields;
        fields = new Dictionary<string, FieldInfo>();
        bool engineStruct = type.IsValueType && type.Namespace == "UnityEngine";
        for (Type t = type; t != null && t != typeof(object) && t != typeof(ScriptableObject) && t != typeof(UnityEngine.Object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (engineStruct || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !fields.ContainsKey(f.Name))
                    fields.Add(f.Name, f);
        fieldCache[type] = fields;
        return fields;
    }

    // Structs (Vector2/3/Int, Color, Quaternion, the game's own) as their fields.
    class FieldResolver : DefaultContractResolver
    {
        public static readonly FieldResolver Instance = new FieldResolver();

        protected override List<MemberInfo> GetSerializableMembers(Type objectType) => new List<MemberInfo>(Fields(objectType).Values);

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            p.Ignored = false;
            return p;
        }
    }

    // Every class value: MonoBehaviours are not saved (null); other engine objects (sprites, clips, materials,
    // prefabs) by name, found again by name and type among the loaded objects; ScriptableObjects and plain
    // classes by value with an id ({"$id","$type",fields}; later in the same key {"$ref"}), created anew
    // (ScriptableObject.CreateInstance) unless the file already produced the object with that id.
    class ObjectConverter : JsonConverter
    {
        readonly FileData file;
        readonly HashSet<object> written = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public ObjectConverter(FileData file) { this.file = file; }

        public override bool CanConvert(Type t) =>
            typeof(UnityEngine.Object).IsAssignableFrom(t) ||
            ((t.IsClass || t.IsInterface) && t != typeof(string) && t != typeof(object) && !typeof(Type).IsAssignableFrom(t)
             && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t));

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // In this stub a MonoBehaviour is always written as null. Easy Save can save a
            // component by reference or by its fields.
            if (value is MonoBehaviour || (value is UnityEngine.Object uo && uo == null)) { writer.WriteNull(); return; }
            string typeName = value.GetType().FullName + ", " + value.GetType().Assembly.GetName().Name;
            writer.WriteStartObject();
            // Engine objects are saved here by type and name and are found again by name. Easy
            // Save saves such references by an id from its reference manager, under "_ES3Ref".
            if (value is UnityEngine.Object art && !(value is ScriptableObject))
            {
                writer.WritePropertyName("$type"); writer.WriteValue(typeName);
                writer.WritePropertyName("name"); writer.WriteValue(art.name);
                writer.WriteEndObject();
                return;
            }
            if (!file.ids.TryGetValue(value, out string id))
            {
                id = (file.nextId++).ToString();
                file.ids[value] = id;
                file.objects[id] = value;
            }
            if (!written.Add(value))
            {
                writer.WritePropertyName("$ref"); writer.WriteValue(id);
                writer.WriteEndObject();
                return;
            }
            writer.WritePropertyName("$id"); writer.WriteValue(id);
            writer.WritePropertyName("$type"); writer.WriteValue(typeName);
            if (value is ScriptableObject so) { writer.WritePropertyName("name"); writer.WriteValue(so.name); }
            foreach (var f in Fields(value.GetType()).Values)
            {
                writer.WritePropertyName(f.Name);
                serializer.Serialize(writer, f.GetValue(value), f.FieldType);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject jo = JObject.Load(reader);
            if (jo.TryGetValue("$ref", out JToken r)) return file.objects[(string)r];
            Type type = jo.TryGetValue("$type", out JToken tn) ? FindType((string)tn) : objectType;
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string name = (string)jo["name"];
                foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(type))
                    if (o.name == name) return o;
                return null;
            }
            string id = (string)jo["$id"];
            if (id == null || !file.objects.TryGetValue(id, out object obj))
            {
                obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type)
                    : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                if (id != null) { file.objects[id] = obj; file.ids[obj] = id; }
            }
            if (obj is ScriptableObject so && jo.TryGetValue("name", out JToken n)) so.name = (string)n;
            var fields = Fields(type);
            foreach (var p in jo.Properties())
                if (fields.TryGetValue(p.Name, out FieldInfo f)) f.SetValue(obj, p.Value.ToObject(f.FieldType, serializer));
            return obj;
        }

        static Type FindType(string name)
        {
            Type t = Type.GetType(name);
            if (t != null) return t;
            string fullName = name.Substring(0, name.LastIndexOf(", "));
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = a.GetType(fullName)) != null) return t;
            throw new JsonSerializationException("Type " + name + " could not be found.");
        }
    }
}
