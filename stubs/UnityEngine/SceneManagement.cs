// Stand-in for Unity's engine: scenes. Scenes are not written; a scene is what EngineHost.RegisterScene says it holds.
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
        public static void LoadScene(string sceneName) => Engine.RequestSceneLoad(sceneName, IndexOf(sceneName), null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex));
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.RequestSceneLoad(sceneName, IndexOf(sceneName), op);
            return op;
        }

        /// <summary>A build index names EngineHost.SceneNames[i] when the host set it, else "Scene&lt;i&gt;".</summary>
        static string NameOf(int index) =>
            index >= 0 && index < EngineHost.SceneNames.Count && EngineHost.SceneNames[index] != null ? EngineHost.SceneNames[index] : "Scene" + index;
        static int IndexOf(string name)
        {
            var i = EngineHost.SceneNames.IndexOf(name);
            return i >= 0 ? i : name.StartsWith("Scene") && int.TryParse(name.Substring(5), out var n) ? n : -1;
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
