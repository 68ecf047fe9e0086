// Stand-in for UnityEngine.SceneManagement: scenes are built by methods the host registers with Engine.RegisterScene.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal const int DontDestroyHandle = -1, AssetHandle = -2;
        readonly int handle;
        internal Scene(int handle) => this.handle = handle;
        public string name => handle == DontDestroyHandle ? "DontDestroyOnLoad" : Engine.loadedScenes.TryGetValue(handle, out var s) ? s.name : null;
        public int buildIndex => Engine.loadedScenes.TryGetValue(handle, out var s) ? s.index : -1;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>
        /// Subscribers are dropped whenever Engine.onReset fires, which Unity does not do; the hook
        /// is only registered once SceneManager is first used.
        /// </summary>
        static SceneManager() => Engine.onReset += () => sceneLoaded = null;
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);

        public static Scene GetActiveScene() => new Scene(Engine.CurrentSceneHandle);
        // Like Unity, the load happens at the end of the current frame.
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int buildIndex) => LoadSceneAsync(buildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.sceneLoads.Add((sceneName, op));
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int buildIndex)
            => LoadSceneAsync(Engine.scenes.FirstOrDefault(s => s.Value.index == buildIndex).Key);
    }
}
