// The start: plays the Unity player's part (scenes, frames on simulated time, the player's clicks and keys as text commands).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class GameHost
{
    public const float MaxWaitSeconds = 60f;
    public readonly TextWriter Out;
    static readonly Assembly Game = typeof(ProgressManager).Assembly;

    // output: where the host's lines go; the game's log lines go there too (Console.Out is set to it).
    public GameHost(TextWriter output = null) { Out = output ?? Console.Out; }

    // A fresh start in saveDir (created if missing): the engine is reset, MainMenu loads (and with it
    // PersistentObjects), frames run until nothing waits.
    public void Start(string saveDir)
    {
        Console.SetOut(Out);
        EngineLoop.Reset();
        SceneBuilder.Watched.Clear();
        SceneManager.sceneLoaded += (scene, mode) => Out.WriteLine("[Scene] " + scene.name);
        Directory.CreateDirectory(saveDir);
        Application.persistentDataPath = Path.GetFullPath(saveDir);
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        RunUntilIdle();
        ReportChanges();
    }

    // One frame, then frames while anything waits (at most MaxWaitSeconds of simulated time).
    public void RunUntilIdle()
    {
        int max = (int)(MaxWaitSeconds / EngineLoop.FixedStep);
        for (int i = 0; i < max && !Application.QuitRequested; i++)
        {
            EngineLoop.RunFrame();
            NoteTexts();
            if (!EngineLoop.IsWaiting) break;
        }
    }

    public void Wait(float seconds)
    {
        int frames = Mathf.RoundToInt(seconds / EngineLoop.FixedStep);
        for (int i = 0; i < frames && !Application.QuitRequested; i++) { EngineLoop.RunFrame(); NoteTexts(); }
    }

    // One line of input: "Type.Method args", "Type[i].Method args", "Type.Field.Method args", "wait SECONDS" or "texts"; then frames run until idle.
    public void Execute(string line)
    {
        var words = Split(line);
        if (words.Count == 0) return;
        shownBefore = new HashSet<string>(Texts());
        try
        {
            if (words[0] == "texts") { foreach (var t in Texts()) Out.WriteLine(t); }
            else if (words[0] == "wait" && words.Count == 2) Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
            else Call(words[0], words.Skip(1).ToList());
        }
        catch (Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            var at = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => !l.StartsWith("at System."));
            Out.WriteLine("error: " + e.GetType().Name + ": " + e.Message + (at != null ? " (" + at + ")" : ""));
        }
        RunUntilIdle();
        ReportChanges();
        var stillShown = new HashSet<Component>(ShownTexts().Select(t => t.text));
        foreach (var t in shownDuring) if (!stillShown.Contains(t.text)) Out.WriteLine("[Shown] " + t.line);
        shownDuring.Clear();
        shownBefore = null;
    }

    // Texts that show and fade within one command (an error, a notification, floating damage, a goblin's line): every
    // tenth frame of a command (0.2 s; the shortest of them shows for half a second) notes the texts that were not
    // shown at its start, in the order they appear; those whose text component shows nothing at its end print.
    HashSet<string> shownBefore;
    readonly List<(Component text, string line)> shownDuring = new List<(Component, string)>();
    int framesRun;
    void NoteTexts()
    {
        if (shownBefore == null || ++framesRun % 10 != 0) return;
        foreach (var t in ShownTexts()) if (shownBefore.Add(t.line)) shownDuring.Add(t);
    }

    // "[Screen] CreditsPanel opened", "[Screen] ContinueGameButton disabled", "[Audio] MusicPlayer plays MainMenuMusic":
    // what changed for the player since the scene was built or the last report.
    public void ReportChanges()
    {
        foreach (var o in SceneBuilder.Watched.Keys.ToList())
        {
            if (!o) { SceneBuilder.Watched.Remove(o); continue; }
            var state = SceneBuilder.State(o);
            var was = SceneBuilder.Watched[o];
            if (state == null || state == was) continue;
            SceneBuilder.Watched[o] = state;
            if (was == null && state == "enabled") continue;   // a control first shown as it was built
            Out.WriteLine((o is AudioSource ? "[Audio] " : "[Screen] ") + o.name + " " + state);
        }
    }

    // What the screen shows: "object: text" for every active, non-empty text component.
    public List<string> Texts() => ShownTexts().Select(t => t.line).ToList();

    List<(Component text, string line)> ShownTexts()
    {
        var r = new List<(Component, string)>();
        foreach (var typeName in new[] { "TMPro.TMP_Text", "UnityEngine.UI.Text" })
        {
            var type = typeof(TMPro.TMP_Text).Assembly.GetType(typeName);
            if (type == null) continue;
            var text = type.GetProperty("text");
            foreach (var o in Object.FindObjectsOfType(type).OrderBy(o => o.GetInstanceID()))
            {
                var s = text.GetValue(o) as string;
                if (!string.IsNullOrEmpty(s) && !Faded(((Component)o).transform)) r.Add(((Component)o, o.name + ": " + s.Replace("\n", "\\n")));
            }
        }
        return r;
    }

    // Hidden by a CanvasGroup at alpha 0 or a zero scale on it or above it (as pooled tooltips and closed boxes are),
    // or parked off screen where the game's pools keep idle texts (tooltips, tips, notifications, taunts at -99 and beyond).
    static bool Faded(Transform t)
    {
        if (t.position.x <= -99f && t.position.y <= -99f) return true;
        for (; t != null; t = t.parent)
        {
            if (t.localScale.x == 0f || t.localScale.y == 0f) return true;
            var g = t.GetComponent<CanvasGroup>();
            if (g != null && g.alpha <= 0f) return true;
            if (g != null && g.ignoreParentGroups) return false;
        }
        return false;
    }

    // The i-th active object of a game type, in creation order.
    public static Object Find(Type type, int index = 0)
    {
        var all = Object.FindObjectsOfType(type).OrderBy(o => o.GetInstanceID()).ToArray();
        return index < all.Length ? all[index] : null;
    }

    // "Type" or "Type[i]": a game type and an index.
    static Type Parse(string word, out int index)
    {
        index = 0;
        int br = word.IndexOf('[');
        if (br >= 0 && word.EndsWith("]") && !int.TryParse(word.Substring(br + 1, word.Length - br - 2), out index)) return null;
        var type = Game.GetType(br >= 0 ? word.Substring(0, br) : word);
        return type != null && type.Namespace == null ? type : null;
    }

    static Object Target(string word) { var t = Parse(word, out int i); return t != null && typeof(Component).IsAssignableFrom(t) ? Find(t, i) : null; }

    void Call(string target, List<string> args)
    {
        int dot = target.LastIndexOf('.');
        if (dot < 0) { Out.WriteLine("error: unknown command " + target); return; }
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        // "Type.Field.Method": a click on the control that field holds (a toggle's OnPointerClick).
        int fd = typeName.IndexOf('.');
        string field = fd >= 0 ? typeName.Substring(fd + 1) : null;
        if (fd >= 0) typeName = typeName.Substring(0, fd);
        var type = Parse(typeName, out int index);
        if (type == null) { Out.WriteLine("error: unknown type " + typeName); return; }
        object held = null;
        if (field != null)
        {
            var owner = Find(type, index);
            held = owner == null ? null : type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(owner);
            if (held == null) { Out.WriteLine("error: nothing in " + typeName + "." + field); return; }
        }

        var methods = new List<MethodInfo>();
        if (held != null) methods.AddRange(held.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == methodName));
        for (var t = held == null ? type : null; t != null && t.Assembly == Game && t.Namespace == null; t = t.BaseType)
            methods.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == methodName));
        if (methods.Count == 0) { Out.WriteLine("error: unknown method " + typeName + "." + methodName); return; }
        MethodInfo method = null; object[] values = null;
        foreach (var m in methods) if ((values = Arguments(m.GetParameters(), args)) != null) { method = m; break; }
        if (method == null) { Out.WriteLine("error: no " + typeName + "." + methodName + " takes (" + string.Join(" ", args) + ")"); return; }

        object obj = held;
        if (!method.IsStatic && obj == null)
        {
            obj = Find(type, index);
            if (obj == null) { Out.WriteLine("error: no active " + typeName); return; }
        }
        var result = method.Invoke(obj, values);
        if (result is IEnumerator routine && obj is MonoBehaviour mb) mb.StartCoroutine(routine);
        else if (method.ReturnType != typeof(void)) Out.WriteLine("-> " + (result ?? "null"));
    }

    // Words to parameter values; a click's PointerEventData and a key's CallbackContext (Performed, or the phase named) are supplied.
    static object[] Arguments(ParameterInfo[] ps, List<string> args)
    {
        var values = new object[ps.Length];
        int a = 0;
        for (int i = 0; i < ps.Length; i++)
        {
            var t = ps[i].ParameterType;
            if (t == typeof(PointerEventData) || t == typeof(BaseEventData))
            {
                // A drop names what is dragged: "DragDropSlot[3].OnDrop DragDrop[7]".
                var dragged = a < args.Count ? Target(args[a]) as Component : null;
                if (dragged != null) a++;
                // A double click's second click: "DragDropSlot[3].OnPointerClick double".
                bool second = dragged == null && a < args.Count && args[a] == "double";
                if (second) a++;
                values[i] = new PointerEventData(null) { clickCount = second ? 2 : 1, pointerDrag = dragged?.gameObject };
                continue;
            }
            if (t == typeof(InputAction.CallbackContext))
            {
                var phase = a < args.Count ? Enum.GetNames(typeof(InputActionPhase)).FirstOrDefault(n => n.Equals(args[a], StringComparison.OrdinalIgnoreCase)) : null;
                if (phase != null) a++;
                values[i] = new InputAction.CallbackContext(phase != null ? Enum.Parse<InputActionPhase>(phase) : InputActionPhase.Performed);
                continue;
            }
            if (a >= args.Count)
            {
                if (!ps[i].HasDefaultValue) return null;
                values[i] = ps[i].DefaultValue;
                continue;
            }
            if (!TryParse(args[a++], t, out values[i])) return null;
        }
        return a == args.Count ? values : null;
    }

    // A number, true/false, an enum member or text, as the parameter wants; a point as "x,y"; a scene object as
    // "Type[i]" or an asset by name ("DEBUGTOOLS1.GivePlayerThisItem \"Iron Sword\"", as a tester's button names its argument).
    static bool TryParse(string s, Type t, out object value)
    {
        value = null;
        if (typeof(Object).IsAssignableFrom(t))
        {
            value = Target(s) is Component c && t.IsInstanceOfType(c) ? c : Resources.FindObjectsOfTypeAll(t).FirstOrDefault(o => o.name == s);
            return value != null;
        }
        var xy = s.Split(',');
        if ((t == typeof(Vector2Int) || t == typeof(Vector2)) && xy.Length == 2 && int.TryParse(xy[0], out int x) && int.TryParse(xy[1], out int y))
        {
            value = t == typeof(Vector2) ? (object)new Vector2(x, y) : new Vector2Int(x, y);
            return true;
        }
        try { value = t.IsEnum ? Enum.Parse(t, s, true) : Convert.ChangeType(s, t, CultureInfo.InvariantCulture); return true; }
        catch (Exception) { return false; }
    }

    // Words split on spaces; "quoted text" stays one word.
    static List<string> Split(string line)
    {
        var r = new List<string>();
        int i = 0;
        while (i < line.Length)
        {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            if (line[i] == '"') { int e = line.IndexOf('"', i + 1); if (e < 0) e = line.Length; r.Add(line.Substring(i + 1, e - i - 1)); i = e + 1; continue; }
            int s = i;
            while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
            r.Add(line.Substring(s, i - s));
        }
        return r;
    }
}
