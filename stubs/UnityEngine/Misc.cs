// Stand-in for UnityEngine's Debug, Application, Screen, Display, QualitySettings, Cursor, Resources, events and inspector attributes (Unity does not run here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    // One line on Console.Out per message, and Application.logMessageReceived.
    public static class Debug
    {
        public static void Log(object message) => Write("[Log] ", message, LogType.Log);
        public static void LogWarning(object message) => Write("[Warning] ", message, LogType.Warning);
        public static void LogError(object message) => Write("[Error] ", message, LogType.Error);
        public static void LogAssertion(object message) => Write("[Assert] ", message, LogType.Assert);
        public static void LogException(Exception exception)
        {
            Console.Out.WriteLine("[Exception] " + exception);
            Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
        static void Write(string prefix, object message, LogType type)
        {
            string s = message?.ToString() ?? "Null";
            Console.Out.WriteLine(prefix + s);
            Application.Raise(s, type == LogType.Log ? "" : new System.Diagnostics.StackTrace(2, true).ToString(), type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Settable here and empty by default, whereas in Unity it is read-only and gives a folder
        /// that depends on the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = "";
        public static bool QuitRequested;
        public static readonly List<string> OpenedURLs = new List<string>();
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        /// <summary>
        /// This is always true here, whereas in Unity it is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        /// <summary>
        /// Only prints and records the URL, whereas Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL " + url); OpenedURLs.Add(url); }
        // OnApplicationQuit goes to every script first; the host ends its loop on QuitRequested.
        public static void Quit()
        {
            foreach (var o in Object.live.ToArray())
                if (o is MonoBehaviour mb && !mb.destroyed) Messages.Send(mb, Messages.Of(mb.GetType()).OnApplicationQuit);
            QuitRequested = true;
        }
        internal static void Reset() { QuitRequested = false; OpenedURLs.Clear(); targetFrameRate = -1; runInBackground = false; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    // A 1920x1080 monitor; SetResolution takes effect at the next frame, a size beyond the monitor clamped to it.
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; private set; } = true;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        static (int w, int h, bool fs)? pending;
        public static void SetResolution(int width, int height, bool fullscreen) =>
            pending = (Math.Min(width, currentResolution.width), Math.Min(height, currentResolution.height), fullscreen);
        internal static void ApplyPending()
        {
            if (pending == null) return;
            (width, height, fullScreen) = pending.Value;
            pending = null;
        }
        internal static void Reset() { width = 1920; height = 1080; fullScreen = true; pending = null; }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        public static Texture2D CurrentTexture;
        public static Vector2 CurrentHotspot;
        /// <summary>
        /// Only stores the texture and hotspot and ignores cursorMode, whereas Unity changes the
        /// cursor shown on screen.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { CurrentTexture = texture; CurrentHotspot = hotspot; }
    }

    public static class Resources
    {
        // Every live object of the type, in a scene or not (ScriptableObjects, Sprites, AudioClips, prefabs).
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o);
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var r = new List<Object>();
            foreach (var o in Object.live.ToArray()) if (type.IsInstanceOfType(o) && !o.destroyed) r.Add(o);
            return r.ToArray();
        }
    }

    // Inspector attributes: markers only.
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    /// <summary>
    /// The header text is dropped here, as is the tooltip text below, whereas Unity's
    /// HeaderAttribute and TooltipAttribute keep their text in public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Runtime listeners only: not serialized, so an Instantiate copy starts without them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Listeners can only be added here, whereas Unity's UnityEvent also has RemoveListener and
        /// RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
    }
}

// Namespaces the game imports; nothing of them is called (a type each, so that they exist).
namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform { }
}
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
