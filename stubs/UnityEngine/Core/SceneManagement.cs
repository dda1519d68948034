// Stand-in for the engine's UnityEngine.SceneManagement: scenes are named, empty containers; a load takes effect at the start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        internal int handle { get { return m_Data == null ? 0 : m_Data.handle; } }
        public string name { get { return m_Data?.name; } }
        public int buildIndex { get { return m_Data == null ? -1 : m_Data.buildIndex; } }
        public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
        public bool IsValid() { return m_Data != null && (m_Data.loaded || m_Data == World.s_DontDestroy); }

        public GameObject[] GetRootGameObjects()
        {
            if (!IsValid()) throw new ArgumentException("The scene is not loaded.");
            var r = new List<GameObject>();
            foreach (var t in World.RootsOf(m_Data)) r.Add(t.gameObject);
            return r.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.handle == rhs.handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.handle != rhs.handle; }
        public bool Equals(Scene other) { return handle == other.handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal static Action<Scene, LoadSceneMode> sceneLoadedHandlers;
        internal static Action<Scene> sceneUnloadedHandlers;
        internal static Action<Scene, Scene> activeSceneChangedHandlers;

        public static event Action<Scene, LoadSceneMode> sceneLoaded { add { sceneLoadedHandlers += value; } remove { sceneLoadedHandlers -= value; } }
        public static event Action<Scene> sceneUnloaded { add { sceneUnloadedHandlers += value; } remove { sceneUnloadedHandlers -= value; } }
        public static event Action<Scene, Scene> activeSceneChanged { add { activeSceneChangedHandlers += value; } remove { activeSceneChangedHandlers -= value; } }

        public static int sceneCount { get { return World.s_Scenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(World.s_Active); }
        public static Scene GetSceneAt(int index) { return new Scene(World.s_Scenes[index]); }
        public static Scene GetSceneByName(string name)
        {
            // Only the name is compared in this stub; Unity's GetSceneByName also accepts the
            // scene's path.
            foreach (var s in World.s_Scenes) if (s.name == name) return new Scene(s);
            return default;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { World.RequestLoad(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { World.RequestLoad(World.BuildSceneName(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return World.RequestLoad(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return World.RequestLoad(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return World.RequestLoad(World.BuildSceneName(sceneBuildIndex), mode); }

        public static AsyncOperation UnloadSceneAsync(Scene scene) { return World.RequestUnload(scene.m_Data); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static bool UnloadScene(string sceneName)
        {
            var s = GetSceneByName(sceneName);
            if (!s.isLoaded || World.s_Scenes.Count <= 1) return false;
            World.UnloadNow(s.m_Data);
            return true;
        }
    }
}
