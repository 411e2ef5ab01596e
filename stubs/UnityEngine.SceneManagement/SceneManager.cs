// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are builders that the start registers by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }
        internal Scene(string name) { this.name = name; }
        public bool IsValid() => name != null;
        /// <summary>
        /// Only the active scene counts as loaded in this stub, unlike Unity, where a scene loaded
        /// additively is loaded too.
        /// </summary>
        public bool isLoaded => name == SceneManager.activeName;
        public int buildIndex => SceneManager.IndexOf(name);
        public GameObject[] GetRootGameObjects() => Engine.objects.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToArray();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// This stub ignores the flag: the load still runs at the end of the frame, and progress
        /// jumps from 0 to 1. In Unity, false holds the load at 0.9 and keeps the scene from
        /// activating.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new();
        internal static string activeName = "";
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => scenes.Count;

        /// <summary>Registers the builder of a scene (the start does this for each scene it knows).</summary>
        public static void Register(string name, Action build) { scenes.RemoveAll(s => s.name == name); scenes.Add((name, build)); }
        internal static int IndexOf(string name) => scenes.FindIndex(s => s.name == name);
        public static Scene GetActiveScene() => new Scene(activeName);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Outside a frame this stub loads at once, unlike Unity, which always finishes
            // LoadScene in the next frame.
            if (Engine.InFrame) Engine.endOfFrame.Add(() => LoadNow(sceneName, mode)); else LoadNow(sceneName, mode);
        }
        public static void LoadScene(int index) => LoadScene(scenes[index].name);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.endOfFrame.Add(() => { LoadNow(sceneName, mode); op.Complete(); });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int index) => LoadSceneAsync(scenes[index].name);

        static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            int i = IndexOf(sceneName);
            if (i < 0) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return; }
            if (mode == LoadSceneMode.Single)
            {
                var old = new Scene(activeName);
                foreach (var go in Engine.objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) Engine.DestroyNow(go);
                if (old.name != "") sceneUnloaded?.Invoke(old);
                activeName = sceneName;
            }
            Engine.Load(scenes[i].build);
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }
    }
}
