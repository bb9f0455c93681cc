// Stand-in for UnityEngine.SceneManagement: Scene and SceneManager. Scenes are not written, so a loaded scene starts empty; loading records the active scene, destroys the old scene's objects and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.Data D => SceneManager.Get(m_Handle);
        public int handle => m_Handle;
        public string name => D?.name;
        public int buildIndex => D?.buildIndex ?? -1;
        public bool isLoaded => D?.loaded ?? false;
        public bool IsValid() => D != null;
        public GameObject[] GetRootGameObjects() => World.Roots(m_Handle).Select(t => t.gameObject).ToArray();
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class Data { public int handle; public string name; public int buildIndex; public bool loaded; }
        sealed class Pending { public string name; public int buildIndex; public LoadSceneMode mode; public AsyncOperation op; }

        internal const int DontDestroyOnLoadHandle = 1;
        static readonly Dictionary<int, Data> s_All = new Dictionary<int, Data>();
        static readonly List<Data> s_Loaded = new List<Data>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static readonly List<string> s_Seen = new List<string>();
        static int s_NextHandle = 2;
        static int s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(null); }

        internal static Data Get(int handle) => s_All.TryGetValue(handle, out var d) ? d : null;
        internal static int ActiveHandle => s_Active;

        public static int sceneCountInBuildSettings => PlayerLoop.BuildScenes.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(d => d.name == name)?.handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            Data d = Get(scene.handle);
            if (d == null || !d.loaded || d.handle == DontDestroyOnLoadHandle) return false;
            var old = GetActiveScene();
            s_Active = d.handle;
            if (old != scene) World.Safe(() => activeSceneChanged?.Invoke(old, scene));
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(null, sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(sceneName, -1, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(sceneName, -1, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(null, sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(null, sceneBuildIndex, mode);

        // Resolves a scene name or build index against the build list (PlayerLoop.BuildScenes; when it is empty every name is accepted).
        internal static bool Resolve(ref string name, ref int buildIndex)
        {
            var build = PlayerLoop.BuildScenes;
            if (name == null)
            {
                if (buildIndex < 0 || buildIndex >= build.Count) return false;
                name = build[buildIndex];
                return true;
            }
            string n = name;
            buildIndex = build.FindIndex(s => s == n || System.IO.Path.GetFileNameWithoutExtension(s) == n);
            if (build.Count > 0) return buildIndex >= 0;
            // No build list given: every name is accepted and numbered in the order first seen.
            if (!s_Seen.Contains(n)) s_Seen.Add(n);
            // With an empty build list, loading "A", then "B", then "A" again gives build indexes
            // 0, 1 and 0, where Unity would refuse all three names.
            buildIndex = s_Seen.IndexOf(n);
            return true;
        }

        static AsyncOperation Request(string name, int buildIndex, LoadSceneMode mode)
        {
            string requested = name ?? "#" + buildIndex;
            if (!Resolve(ref name, ref buildIndex))
            {
                Debug.LogError("Scene '" + requested + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var p = new Pending { name = name, buildIndex = buildIndex, mode = mode, op = new AsyncOperation() };
            s_Pending.Add(p);
            return p.op;
        }

        // Carries out the requested loads; the frame loop calls this between frames.
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                if (!p.op.allowSceneActivation) return;
                s_Pending.RemoveAt(0);
                Load(p);
            }
        }

        static void Load(Pending p)
        {
            var old = GetActiveScene();
            if (p.mode == LoadSceneMode.Single)
                foreach (var d in s_Loaded.ToList()) Unload(d);
            var data = NewScene(p.name, p.buildIndex);
            Debug.Log("[scene] loaded " + p.name + (p.mode == LoadSceneMode.Additive ? " (additive)" : ""));
            var scene = new Scene(data.handle);
            if (p.mode == LoadSceneMode.Single)
            {
                s_Active = data.handle;
                Time.levelLoadTime = Time.time;
                World.Safe(() => activeSceneChanged?.Invoke(old, scene));
            }
            // The whole load runs in this one call, so the scene is opened and its operation
            // completed at once, where Unity spreads an async load over several frames.
            p.op.Complete();
            World.Safe(() => sceneLoaded?.Invoke(scene, p.mode));
        }

        static void Unload(Data d)
        {
            foreach (var t in World.Roots(d.handle)) World.DestroyNow(t.gameObject);
            d.loaded = false;
            s_Loaded.Remove(d);
            World.Safe(() => sceneUnloaded?.Invoke(new Scene(d.handle)));
        }

        static Data NewScene(string name, int buildIndex)
        {
            var d = new Data { handle = s_NextHandle++, name = name, buildIndex = buildIndex, loaded = true };
            s_All[d.handle] = d;
            s_Loaded.Add(d);
            return d;
        }

        // Forgets every scene and opens the first one (the world's objects are destroyed by the caller).
        internal static void Reset(string firstScene)
        {
            s_All.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            var ddol = new Data { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            s_All[ddol.handle] = ddol;
            s_Seen.Clear();
            int index = -1;
            // With no scene given and no build list, the opening scene is called "Main", and as
            // the first name seen it gets build index 0.
            string name = firstScene ?? (PlayerLoop.BuildScenes.Count > 0 ? PlayerLoop.BuildScenes[0] : "Main");
            if (!Resolve(ref name, ref index)) index = -1;
            s_Active = NewScene(name, index).handle;
        }

        internal static void ClearListeners() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
    }
}
