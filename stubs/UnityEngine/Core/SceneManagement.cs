// Stands in for Unity's engine API: UnityEngine.SceneManagement; scenes are views under Resources "Scenes/NAME"; loading builds and wakes their objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        internal string m_name;

        internal Scene(string name)
        {
            m_name = name;
        }

        public string name
        {
            get { return m_name; }
        }

        public bool isLoaded
        {
            get { return m_name != null && SceneManager.s_loaded.Contains(m_name); }
        }

        public bool IsValid()
        {
            return m_name != null;
        }
    }

    public static class SceneManager
    {
        internal const string k_scenePrefix = "Scenes/";
        internal static readonly List<string> s_loaded = new List<string>();
        private static string s_active;
        private static string s_loading;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static string LoadingSceneName
        {
            get { return s_loading ?? s_active; }
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= EngineHost.BuildScenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded: EngineHost.BuildScenes has " + EngineHost.BuildScenes.Count);
                return;
            }
            string name = EngineHost.BuildScenes[sceneBuildIndex];
            EngineHost.AtEndOfFrame(() => LoadNow(name, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!LoadNow(sceneName, mode))
            {
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            operation.m_isDone = true;
            return operation;
        }

        public static Scene GetSceneByName(string name)
        {
            return s_loaded.Contains(name) ? new Scene(name) : default(Scene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            s_active = scene.m_name;
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (!s_loaded.Contains(sceneName))
            {
                return null;
            }
            foreach (Transform root in EngineHost.s_roots.ToArray())
            {
                GameObject go = root.m_gameObject;
                if (go.m_scene == sceneName && !go.m_dontDestroyOnLoad)
                {
                    EngineHost.DestroyNow(go);
                }
            }
            s_loaded.Remove(sceneName);
            if (s_active == sceneName)
            {
                s_active = s_loaded.Count > 0 ? s_loaded[0] : null;
            }
            AsyncOperation operation = new AsyncOperation();
            operation.m_isDone = true;
            return operation;
        }

        internal static bool LoadNow(string sceneName, LoadSceneMode mode)
        {
            Newtonsoft.Json.Linq.JToken view = Resources.ReadView(k_scenePrefix + sceneName);
            if (view == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no view " + k_scenePrefix + sceneName + " under " + EngineHost.ResourcesFolder);
                return false;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (Transform root in EngineHost.s_roots.ToArray())
                {
                    if (!root.m_gameObject.m_dontDestroyOnLoad)
                    {
                        EngineHost.DestroyNow(root.m_gameObject);
                    }
                }
                s_loaded.Clear();
                s_active = sceneName;
            }
            if (!s_loaded.Contains(sceneName))
            {
                s_loaded.Add(sceneName);
            }
            if (s_active == null)
            {
                s_active = sceneName;
            }
            string previous = s_loading;
            s_loading = sceneName;
            try
            {
                ViewBuilder.BuildScene(view, sceneName);
            }
            finally
            {
                s_loading = previous;
            }
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
            return true;
        }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_active = null;
            s_loading = null;
            sceneLoaded = null;
        }
    }
}
