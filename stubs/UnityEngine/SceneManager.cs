// Stand-in for the Unity engine: scenes and SceneManager; a scene is made by a builder registered under its name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene values point at SceneData records that SceneManager keeps in its loaded list. Scenes
    /// are not read from files: the builder registered under a scene's name fills the new scene.
    /// Load and unload requests only queue an AsyncOperation, and nothing changes until the frame
    /// loop calls ProcessPending for loads and ProcessPendingUnloads for unloads.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    internal sealed class SceneData
    {
        public int Handle; public string Name; public int BuildIndex = -1; public bool IsLoaded;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal SceneData Data;
        internal Scene(SceneData d) { Data = d; }
        public int handle => Data?.Handle ?? 0;
        public string name { get => Data?.Name; set { if (Data != null) Data.Name = value; } }
        public string path => Data == null ? null : "Assets/Scenes/" + Data.Name + ".unity";
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data?.IsLoaded ?? false;
        public bool isDirty => false;
        public bool isSubScene { get; set; }
        public int rootCount => Data?.Roots.Count(g => !g.m_Destroyed) ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.Roots.Where(g => !g.m_Destroyed).ToArray() ?? new GameObject[0];
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public bool Equals(Scene other) => Data == other.Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.Data == b.Data;
        public static bool operator !=(Scene a, Scene b) => a.Data != b.Data;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly Dictionary<string, Action<Scene>> s_Builders = new Dictionary<string, Action<Scene>>();
        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static readonly List<(SceneData scene, AsyncOperation op)> s_PendingUnloads = new List<(SceneData, AsyncOperation)>();
        static readonly SceneData s_DontDestroy = new SceneData { Handle = -1, Name = "DontDestroyOnLoad", IsLoaded = true };
        static SceneData s_Active;
        static int s_NextHandle;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event Events.UnityAction<Scene> sceneUnloaded;
        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            s_Active = new SceneData { Handle = ++s_NextHandle, Name = "Untitled", IsLoaded = true };
            s_Loaded.Add(s_Active);
        }

        internal static Scene DontDestroyScene => new Scene(s_DontDestroy);
        /// <summary>Stand-in only: the scene that DontDestroyOnLoad moves objects into.</summary>
        public static Scene DontDestroyOnLoadScene => new Scene(s_DontDestroy);
        internal static IEnumerable<SceneData> AllScenes() => s_Loaded.Concat(new[] { s_DontDestroy }).ToArray();

        /// <summary>Stand-in only: registers the builder that makes the scene of this name (scenes are not written as files).</summary>
        public static void RegisterBuilder(string sceneName, Action<Scene> build)
        {
            s_Builders[sceneName] = build;
            if (!s_BuildOrder.Contains(sceneName)) s_BuildOrder.Add(sceneName);
        }

        public static int sceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => s_BuildOrder.Count;
        public static int loadedSceneCount => s_Loaded.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !s_Loaded.Contains(scene.Data)) return false;
            var old = s_Active; s_Active = scene.Data;
            if (old != s_Active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(s => s.Name == name));
        public static Scene GetSceneByBuildIndex(int index) => new Scene(s_Loaded.FirstOrDefault(s => s.BuildIndex == index));
        public static Scene GetSceneByPath(string path) => new Scene(s_Loaded.FirstOrDefault(s => new Scene(s).path == path));
        public static Scene CreateScene(string sceneName)
        {
            var d = new SceneData { Handle = ++s_NextHandle, Name = sceneName, IsLoaded = true };
            s_Loaded.Add(d);
            return new Scene(d);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            go.transform.Detach();
            go.m_Scene = scene;
            scene.Data?.Roots.Add(go);
        }
        public static void MergeScenes(Scene source, Scene destination)
        {
            foreach (var g in source.GetRootGameObjects()) MoveGameObjectToScene(g, destination);
            UnloadNow(source.Data);
        }

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_BuildOrder.Count ? s_BuildOrder[buildIndex] : throw new ArgumentException($"Scene with build index {buildIndex} couldn't be loaded");

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        /// <summary>
        /// The scene is only queued here and an invalid default Scene is returned; Unity returns
        /// the Scene that is being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters p) { LoadSceneAsync(sceneName, p.loadSceneMode); return default; }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters p) => LoadSceneAsync(sceneName, p.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int buildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(buildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            if (scene.Data == null || !s_Loaded.Contains(scene.Data) || s_Loaded.Count == 1 || s_PendingUnloads.Any(u => u.scene == scene.Data)) return null;
            // As in Unity, the scene unloads in the frame loop, not within the call (see ProcessPendingUnloads).
            var op = new AsyncOperation();
            s_PendingUnloads.Add((scene.Data, op));
            return op;
        }
        [Obsolete] public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;

        static void UnloadNow(SceneData d)
        {
            foreach (var g in d.Roots.ToArray()) if (!g.m_Destroyed) g.DestroyNow();
            d.Roots.Clear();
            d.IsLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d && s_Loaded.Count > 0) SetActiveScene(new Scene(s_Loaded[0]));
            sceneUnloaded?.Invoke(new Scene(d));
        }

        /// <summary>Unloads what was asked for, after the scripts' Update, where awaits of operations resume (through coroutines).</summary>
        internal static void ProcessPendingUnloads()
        {
            foreach (var u in s_PendingUnloads.ToArray())
            {
                s_PendingUnloads.Remove(u);
                if (s_Loaded.Contains(u.scene)) UnloadNow(u.scene);
                u.op.Complete();
            }
        }

        /// <summary>Loads what was asked for (Unity loads scenes at the start of the next frame).</summary>
        internal static void ProcessPending()
        {
            var pending = s_Pending.Where(p => p.op.allowSceneActivation).ToList();
            foreach (var p in pending)
            {
                s_Pending.Remove(p);
                var d = new SceneData { Handle = ++s_NextHandle, Name = p.name, BuildIndex = s_BuildOrder.IndexOf(p.name), IsLoaded = true };
                if (p.mode == LoadSceneMode.Single)
                    foreach (var old in s_Loaded.ToArray()) { s_Loaded.Remove(old); old.IsLoaded = false; foreach (var g in old.Roots.ToArray()) if (!g.m_Destroyed) g.DestroyNow(); sceneUnloaded?.Invoke(new Scene(old)); }
                s_Loaded.Add(d);
                var prevActive = s_Active;
                s_Active = d;   // objects the builder makes go into the new scene
                try { s_Builders[p.name](new Scene(d)); }
                catch (Exception e) { Debug.LogException(e); }
                if (p.mode == LoadSceneMode.Additive && prevActive != null && s_Loaded.Contains(prevActive)) s_Active = prevActive;
                else if (prevActive != d) activeSceneChanged?.Invoke(new Scene(prevActive), new Scene(d));
                p.op.Complete();
                sceneLoaded?.Invoke(new Scene(d), p.mode);
            }
            foreach (var p in s_Pending) p.op.progress = 0.9f;
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// Always -1 here, even for scenes that have a registered builder; Unity returns the
        /// scene's index in the build settings.
        /// </summary>
        public static int GetBuildIndexByScenePath(string scenePath) => -1;
        /// <summary>
        /// Always null here, while Unity returns the path of the scene at that build index.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) => null;
    }
}
