// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) and the UnityAction delegates.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public readonly Slots<Transform> roots = new Slots<Transform>(t => t.m_Slot, (t, i) => t.m_Slot = i);
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        SceneData Data { get { return SceneManager.Find(m_Handle); } }

        public string name { get { var d = Data; return d == null ? null : d.name; } }
        public bool isLoaded { get { return Data != null; } }

        public GameObject[] GetRootGameObjects()
        {
            var d = Data;
            if (d == null) return new GameObject[0];
            var roots = d.roots.Items;
            var gos = new GameObject[roots.Count];
            for (int i = 0; i < gos.Length; i++) gos[i] = roots[i].gameObject;
            return gos;
        }
    }

    public static class SceneManager
    {
        // The stand-in's world is built once and kept: one active scene, plus the
        // DontDestroyOnLoad scene once something is sent there.
        static readonly List<SceneData> s_Scenes = new List<SceneData> { new SceneData { handle = 1, name = "Main" } };
        static SceneData s_DontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in only: how many handlers are subscribed to sceneLoaded.
        public static int SceneLoadedHandlers { get { return sceneLoaded == null ? 0 : sceneLoaded.GetInvocationList().Length; } }

        internal static SceneData ActiveData { get { return s_Scenes[0]; } }

        internal static SceneData DontDestroyData
        {
            get
            {
                if (s_DontDestroy == null)
                {
                    s_DontDestroy = new SceneData { handle = 2, name = "DontDestroyOnLoad" };
                    s_Scenes.Add(s_DontDestroy);
                }
                return s_DontDestroy;
            }
        }

        internal static SceneData Find(int handle)
        {
            foreach (var d in s_Scenes) if (d.handle == handle) return d;
            return null;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            scene.roots.Add(go.transform);
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.m_Scene == null) return;
            go.m_Scene.roots.Remove(go.transform);
            go.m_Scene = null;
        }

        /// <summary>
        /// Unlike Unity, whose sceneCount leaves out the DontDestroyOnLoad scene, this count
        /// includes it once DontDestroyData has created it, so GetSceneAt can return it.
        /// </summary>
        public static int sceneCount { get { return s_Scenes.Count; } }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) throw new System.ArgumentException("Invalid scene index " + index);
            return new Scene(s_Scenes[index].handle);
        }

        public static Scene GetActiveScene() { return new Scene(ActiveData.handle); }

        // Stand-in: nothing is destroyed; the active scene takes the name and reports itself loaded at once.
        public static void LoadScene(string sceneName)
        {
            ActiveData.name = sceneName;
            var handler = sceneLoaded;
            if (handler != null) handler(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
