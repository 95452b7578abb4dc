// Stand-in for Unity's engine: scenes. Scenes are not written; a scene is what EngineHost.RegisterScene says it holds.
// Only a scene of the host's build list (EngineHost.SceneNames), a registered one or a loaded bundle's loads.
// LoadScene loads at the end of the frame, LoadSceneAsync at the end of the next: everything not DontDestroyOnLoad goes,
// the builder runs, sceneLoaded fires.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene : IEquatable<Scene>
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        public bool Equals(Scene o) => name == o.name && buildIndex == o.buildIndex;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(name, buildIndex);
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Engine.ActiveScene;
        public static void LoadScene(string sceneName)
        {
            if (CanLoad(sceneName)) Engine.RequestSceneLoad(sceneName, EngineHost.SceneNames.IndexOf(sceneName), null);
        }
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < EngineHost.SceneNames.Count) LoadScene(EngineHost.SceneNames[sceneBuildIndex]);
            else Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings.");
        }
        /// <summary>Null, as in Unity, for a scene that can't be loaded.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!CanLoad(sceneName)) return null;
            var op = new AsyncOperation();
            Engine.RequestSceneLoad(sceneName, EngineHost.SceneNames.IndexOf(sceneName), op);
            return op;
        }

        /// <summary>A scene loads when the host registered it (EngineHost.SceneNames, the build list, or RegisterScene)
        /// or a loaded AssetBundle holds it; otherwise Unity's error is logged and the current scene stays.</summary>
        static bool CanLoad(string name)
        {
            if (EngineHost.SceneNames.Contains(name) || Engine.SceneBuilders.ContainsKey(name) || AssetBundle.LoadedSceneNames().Contains(name)) return true;
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
            return false;
        }

        internal static void RaiseSceneLoaded(Scene scene)
        {
            try { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }
            catch (Exception e) { Debug.LogException(e); }
        }
        internal static void ResetState() => sceneLoaded = null;
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
