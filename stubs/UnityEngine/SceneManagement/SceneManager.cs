// Stand-in for the Unity engine's scene manager: scenes are not written, so a scene loads by name
// as an empty scene that the game's objects can be moved into.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// (none)
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int m_handle;
        internal string m_name;
        public string name { get { return m_name; } }
        public bool isLoaded { get { var self = this; return m_name != null && SceneManager.s_loaded.Any(s => s.m_handle == self.m_handle); } }
        public bool IsValid() { return m_name != null; }
        /// <summary>
        /// Gives the load handle (1, 2, 3… in load order), unlike Unity, where buildIndex is the
        /// scene's place in the build settings.
        /// </summary>
        public int buildIndex { get { return m_handle; } }
        public GameObject[] GetRootGameObjects()
        {
            int handle = m_handle;
            return GameObject.s_all.Where(g => g.transform.parent == null && g.scene.m_handle == handle && g.scene.m_name != null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle && a.m_name == b.m_name; }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return m_handle; }
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> s_loaded = new List<Scene>();
        private static int s_nextHandle = 1;
        private static Scene s_active;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        public static int sceneCount { get { return s_loaded.Count; } }
        public static Scene GetActiveScene() { return s_active; }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; s_active = scene; return true; }
        public static Scene GetSceneAt(int index) { return s_loaded[index]; }
        public static Scene GetSceneByName(string name) { return s_loaded.FirstOrDefault(s => s.m_name == name); }

        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) { Load(name, mode); }
        /// <summary>
        /// The load and the sceneLoaded event finish before this returns, unlike Unity, where an
        /// async load completes on a later frame.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            var scene = Load(name, mode);
            op.Complete();
            return op;
        }

        static Scene Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) foreach (var s in s_loaded.ToArray()) Unload(s);
            var scene = new Scene { m_handle = s_nextHandle++, m_name = name };
            s_loaded.Add(scene);
            if (s_active.m_name == null || mode == LoadSceneMode.Single) s_active = scene;
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        public static AsyncOperation UnloadSceneAsync(string name) { return UnloadSceneAsync(GetSceneByName(name)); }
        /// <summary>
        /// Unloads even the last loaded scene, which Unity refuses to do.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            Unload(scene);
            op.Complete();
            return op;
        }

        static void Unload(Scene scene)
        {
            if (!s_loaded.Remove(scene)) return;
            foreach (var go in scene.GetRootGameObjects()) Object.Destroy(go);
            if (s_active == scene) s_active = s_loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(scene);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.scene = scene; }

        internal static void ResetScenes() { s_loaded.Clear(); s_active = default(Scene); }
    }
}
