// Stand-in for the Unity engine: scene loading. A load takes effect at the end of the frame: every
// object not kept by DontDestroyOnLoad goes, and the host builds the new scene on sceneLoaded.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        private static Scene active;
        private static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { pending = sceneName; }

        internal static void endOfFrame()
        {
            if (pending == null) return;
            active = new Scene { name = pending };
            pending = null;
            foreach (GameObject o in World.objects.ToArray())
                if (!o.kept && o.transform.parent == null) Object.DestroyImmediate(o);
            World.objects.RemoveAll(o => o.destroyed);
            Debug.Log("Scene loaded: " + active.name);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void reset()
        {
            pending = null;
            active = new Scene { name = "" };
        }

        /// <summary>For the host: names the scene it builds first.</summary>
        public static void setActiveScene(string sceneName) { active = new Scene { name = sceneName }; }
    }
}
