// Stand-in for UnityEngine.SceneManagement: scenes built by registered builders instead of loaded assets (Unity does not run here).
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
        public bool isLoaded => SceneManager.loaded.Contains(handle);
        public bool IsValid() => handle != 0;
        public int buildIndex => SceneManager.buildIndex.TryGetValue(name, out var i) ? i : -1;
        public GameObject[] GetRootGameObjects() => SceneManager.Roots(this).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, int> buildIndex = new Dictionary<string, int>();
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal static readonly HashSet<int> loaded = new HashSet<int>();
        internal static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();
        static int nextHandle;
        internal static Scene activeSceneInternal, ddolScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager() { Reset(); }

        public static void RegisterSceneBuilder(string sceneName, Action build)
        {
            builders[sceneName] = build;
            if (!buildIndex.ContainsKey(sceneName)) buildIndex[sceneName] = buildIndex.Count;
        }

        internal static void Reset()
        {
            names.Clear(); loaded.Clear(); pending.Clear();
            sceneLoaded = null; sceneUnloaded = null;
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
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; activeSceneInternal = scene; return true; }
        public static int sceneCount => loaded.Count - 1;
        public static Scene GetSceneByName(string name) { foreach (var h in loaded) if (names[h] == name && h != ddolScene.handle) return new Scene(h); return default; }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            pending.Add((sceneName, mode));
        }
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (var kv in buildIndex) if (kv.Value == sceneBuildIndex) { LoadScene(kv.Key); return; }
        }

        internal static List<GameObject> Roots(Scene s)
        {
            var r = new List<GameObject>();
            foreach (var o in Object.live.ToArray()) if (o is GameObject g && !g.destroyed && g.scene_ == s && g.transform.parent == null) r.Add(g);
            return r;
        }

        // Runs the loads asked for since the last frame (and those their objects ask for while waking).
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
            {
                foreach (var h in new List<int>(loaded))
                {
                    if (h == ddolScene.handle) continue;
                    var s = new Scene(h);
                    foreach (var g in Roots(s)) g.DestroyNow();
                    loaded.Remove(h);
                    sceneUnloaded?.Invoke(s);
                }
            }
            var scene = NewScene(name);
            if (mode == LoadSceneMode.Single) { activeSceneInternal = scene; Time.levelLoadTime = Time.time; }
            var prevActive = activeSceneInternal;
            activeSceneInternal = scene;
            EngineLoop.loading++;
            try { builders[name](); }
            finally { EngineLoop.loading--; activeSceneInternal = mode == LoadSceneMode.Single ? scene : prevActive; }
            foreach (var g in Roots(scene)) GameObject.RefreshTree(g);
            foreach (var g in Roots(ddolScene)) GameObject.RefreshTree(g);
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
