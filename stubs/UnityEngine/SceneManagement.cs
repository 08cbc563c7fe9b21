// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes built from the host's scene table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public GameObject[] GetRootGameObjects() => Engine.Roots().Where(g => !g.keepOnLoad).ToArray();
    }

    public static class SceneManager
    {
        internal static Scene active;
        private static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, op));
            return op;
        }

        internal static void RunPendingLoads()
        {
            foreach ((string name, AsyncOperation op) in pending.ToArray())
            {
                pending.RemoveAt(0);
                Host.LoadScene(name);
                op.Finish();
            }
        }

        /// <summary>
        /// Always reports LoadSceneMode.Single, because this stub has no additive loading.
        /// </summary>
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        internal static void Clear()
        {
            active = default;
            pending.Clear();
            sceneLoaded = null;
        }
    }
}
