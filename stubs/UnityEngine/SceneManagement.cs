// Stands in for the Unity engine's UnityEngine.SceneManagement: scenes are names that hold nothing; the
// first active scene is "Loading" (a plain stand-in that lets the scripts run off the engine).
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; private set; }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene("Loading");
        private static string pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() { return active; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { pending = sceneName; }

        // At the end of a frame: every root object not kept with DontDestroyOnLoad goes, then the new
        // scene is active and sceneUnloaded / sceneLoaded are raised.
        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            foreach (GameObject go in EngineLoop.Roots())
                if (!go.keep) EngineLoop.DestroyNow(go);
            Scene old = active;
            active = new Scene(name);
            Debug.Log("Scene loaded: " + name);
            sceneUnloaded?.Invoke(old);
            // As in Unity, a handler that throws is logged and the others still run.
            if (sceneLoaded != null)
                foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
                    try { handler(active, LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetScenes()
        {
            active = new Scene("Loading");
            pending = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
