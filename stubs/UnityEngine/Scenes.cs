// Stand-in for UnityEngine.SceneManagement: scenes made by builders the host registers, instead of loaded assets (Unity does not run here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => SceneManager.names.TryGetValue(handle, out var n) ? n : "";
        internal bool isLoaded => SceneManager.loaded.Contains(handle);
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    // LoadScene waits for the next frame's start (Unity loads at the end of the frame). Single destroys every object
    // not under DontDestroyOnLoad first and makes the new scene active. The builder's objects wake (Awake/OnEnable)
    // when it is done, then sceneLoaded is raised.
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal static readonly HashSet<int> loaded = new HashSet<int>();
        internal static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();
        static int nextHandle;
        internal static Scene activeSceneInternal, ddolScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Reset(); }

        public static void RegisterSceneBuilder(string sceneName, Action build) => builders[sceneName] = build;

        internal static void Reset()
        {
            names.Clear(); loaded.Clear(); pending.Clear();
            sceneLoaded = null;
            ddolScene = NewScene("DontDestroyOnLoad");
            activeSceneInternal = NewScene("");
        }
        static Scene NewScene(string name)
        {
            var s = new Scene(++nextHandle);
            names[s.handle] = name; loaded.Add(s.handle);
            return s;
        }

        public static Scene GetActiveScene() => activeSceneInternal;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            pending.Add((sceneName, mode));
        }

        static List<GameObject> Roots(Scene s)
        {
            var r = new List<GameObject>();
            foreach (var o in Object.live.ToArray()) if (o is GameObject g && !g.destroyed && g.scene_ == s && g.transform.parent == null) r.Add(g);
            return r;
        }

        // The loads asked for since the last frame, and those their objects ask for while waking.
        internal static void LoadPending()
        {
            while (pending.Count > 0)
            {
                var (name, mode) = pending[0];
                pending.RemoveAt(0);
                Load(name, mode);
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var h in new List<int>(loaded))
                {
                    if (h == ddolScene.handle) continue;
                    foreach (var g in Roots(new Scene(h))) g.DestroyNow();
                    loaded.Remove(h);
                }
            var scene = NewScene(name);
            var before = activeSceneInternal;
            activeSceneInternal = scene;   // new objects of the builder go into this scene
            EngineLoop.loading++;
            try { builders[name](); }
            finally { EngineLoop.loading--; if (mode == LoadSceneMode.Additive) activeSceneInternal = before; }
            foreach (var g in Roots(scene)) GameObject.RefreshTree(g);
            foreach (var g in Roots(ddolScene)) GameObject.RefreshTree(g);
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
