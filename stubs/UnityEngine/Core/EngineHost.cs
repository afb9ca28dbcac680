// Stands in for Unity's engine API: the player loop that a host (stubs/Player, tests) drives: settings, scenes, frames, destruction.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        private const string k_dataPathVariable = "UNITY_PERSISTENT_DATA_PATH";
        private const string k_resourcesPathVariable = "UNITY_RESOURCES_PATH";

        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<Transform> s_roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> s_assets = new List<Object>();
        private static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> s_invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Action> s_endOfFrameActions = new List<Action>();
        private static readonly List<Action> s_clicks = new List<Action>();
        internal static int s_fixedStepCount;
        private static string s_resourcesFolder;
        private static string s_persistentDataPath;
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static double s_lastFrameSeconds;

        /// <summary>Exceptions thrown by scripts that the frame loop caught (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static event Action<Exception> ExceptionThrown;

        /// <summary>Scene names in build order: SceneManager.LoadScene(index) loads the view "Scenes/NAME" from the Resources folder.</summary>
        public static readonly List<string> BuildScenes = new List<string>();

        /// <summary>When true, RunFrame waits until dt of wall-clock time has passed since the last frame.</summary>
        public static bool RealTimeFrames;

        public static bool QuitRequested { get; internal set; }

        /// <summary>What Application.internetReachability reports (the device's network switch).</summary>
        public static bool InternetReachable = true;

        public static string ResourcesFolder
        {
            get
            {
                if (s_resourcesFolder == null)
                {
                    s_resourcesFolder = Environment.GetEnvironmentVariable(k_resourcesPathVariable);
                    if (string.IsNullOrEmpty(s_resourcesFolder))
                    {
                        s_resourcesFolder = FindResourcesFolder();
                    }
                }
                return s_resourcesFolder;
            }
            set
            {
                s_resourcesFolder = value;
                Resources.ClearCache();
            }
        }

        public static string PersistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Environment.GetEnvironmentVariable(k_dataPathVariable);
                    if (string.IsNullOrEmpty(s_persistentDataPath))
                    {
                        s_persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                    }
                    s_persistentDataPath = Path.GetFullPath(s_persistentDataPath);
                }
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set
            {
                s_persistentDataPath = value == null ? null : Path.GetFullPath(value);
                PlayerPrefs.Unload();
            }
        }

        private static string FindResourcesFolder()
        {
            string local = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(local))
            {
                return local;
            }
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "001_Assets", "Resources");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return local;
        }

        /// <summary>Loads a scene view (Resources "Scenes/NAME") as the single open scene; its objects wake at once.</summary>
        public static void LoadScene(string sceneName)
        {
            SceneManager.LoadNow(sceneName, LoadSceneMode.Single);
        }

        public static void RunFrames(int count, float dt = 1f / 30f)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame(dt);
            }
        }

        /// <summary>Runs frames until the condition holds (true) or maxSeconds of game time pass (false).</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float dt = 1f / 30f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end)
                {
                    return false;
                }
                RunFrame(dt);
            }
            return true;
        }

        public static void RunFrame(float dt = 1f / 30f)
        {
            if (RealTimeFrames)
            {
                double wait = s_lastFrameSeconds + dt - s_clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                s_lastFrameSeconds = s_clock.Elapsed.TotalSeconds;
            }
            Time.BeginFrame(dt);
            RunStarts();

            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-5f)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                s_fixedStepCount++;
                Time.s_inFixedStep = true;
                foreach (MonoBehaviour mb in UpdateOrder())
                {
                    Action a = Updatable(mb) ? Messages.For(mb).FixedUpdate : null;
                    if (a != null)
                    {
                        Messages.Run(a);
                    }
                }
                ResumeCoroutines(Coroutine.Wait.Fixed);
                Time.s_inFixedStep = false;
            }

            foreach (MonoBehaviour mb in UpdateOrder())
            {
                Action a = Updatable(mb) ? Messages.For(mb).Update : null;
                if (a != null)
                {
                    Messages.Run(a);
                }
            }
            foreach (Action click in s_clicks.ToArray())
            {
                s_clicks.Remove(click);
                Messages.Run(click);
            }

            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);

            foreach (MonoBehaviour mb in UpdateOrder())
            {
                Action a = Updatable(mb) ? Messages.For(mb).LateUpdate : null;
                if (a != null)
                {
                    Messages.Run(a);
                }
            }

            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                Action a = Updatable(mb) ? Messages.For(mb).OnGUI : null;
                if (a != null)
                {
                    Messages.Run(a);
                }
            }
            GUILayout.EndPass();

            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            foreach (Action action in s_endOfFrameActions.ToArray())
            {
                s_endOfFrameActions.Remove(action);
                Messages.Run(action);
            }
            RunDestroyQueue();
            Compact();
        }

        /// <summary>The live root objects of the open scenes (and those kept with DontDestroyOnLoad), inactive ones included, in sibling order.</summary>
        public static GameObject[] RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (Transform t in s_roots)
            {
                if (!t.m_gameObject.m_destroyed)
                {
                    roots.Add(t.m_gameObject);
                }
            }
            return roots.ToArray();
        }

        /// <summary>The device pauses or resumes the app: OnApplicationPause and OnApplicationFocus reach every awake script.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_awoken)
                {
                    Messages.Send(mb, "OnApplicationPause", paused);
                    Messages.Send(mb, "OnApplicationFocus", !paused);
                }
            }
        }

        /// <summary>Destroys every object, forgets loaded assets, coroutines and time, and reloads PlayerPrefs on next use.</summary>
        public static void Reset()
        {
            foreach (Transform root in s_roots.ToArray())
            {
                DestroyNow(root.m_gameObject);
            }
            s_gameObjects.Clear();
            s_roots.Clear();
            s_behaviours.Clear();
            s_assets.Clear();
            s_startQueue.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_endOfFrameActions.Clear();
            s_clicks.Clear();
            Exceptions.Clear();
            BuildScenes.Clear();
            s_fixedStepCount = 0;
            QuitRequested = false;
            Time.Reset();
            Input.s_pointerTarget = null;
            Resources.ClearCache();
            SceneManager.Reset();
            PlayerPrefs.Unload();
        }

        internal static void ReportException(Exception e)
        {
            Debug.LogException(e);
            Exceptions.Add(e);
            ExceptionThrown?.Invoke(e);
        }

        /// <summary>
        /// The player's finger goes down on target in the next frame: Input.GetMouseButtonDown(0) is true in that frame and
        /// EventSystem.RaycastAll hits target; click runs in that frame after the scripts' Update, as the event system handles a
        /// tap inside a frame, so what it destroys is gone at that frame's end.
        /// </summary>
        public static void PressPointer(GameObject target, Action click)
        {
            Input.s_pointerTarget = target;
            Input.s_pointerDownFrame = Time.frameCount + 1;
            s_clicks.Add(click);
        }

        internal static void AtEndOfFrame(Action action)
        {
            s_endOfFrameActions.Add(action);
        }

        // Unity leaves the order of scripts' updates open: here the newest scripts update first
        private static MonoBehaviour[] UpdateOrder()
        {
            MonoBehaviour[] order = s_behaviours.ToArray();
            Array.Reverse(order);
            return order;
        }

        private static bool Updatable(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.m_started && mb.m_enableCalled;
        }

        // ---- registration ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (go.m_isAsset)
            {
                return;
            }
            go.m_scene = SceneManager.LoadingSceneName;
            s_gameObjects.Add(go);
            s_roots.Add(go.m_transform);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour mb && !c.m_gameObject.m_isAsset)
            {
                s_behaviours.Add(mb);
            }
        }

        internal static void RegisterAsset(Object asset)
        {
            s_assets.Add(asset);
        }

        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || go.m_isAsset || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<Object> AllObjects(Type type)
        {
            foreach (Object o in SceneObjects(type, true))
            {
                yield return o;
            }
            foreach (Object o in s_assets.ToArray())
            {
                if (!o.m_destroyed && type.IsInstanceOfType(o))
                {
                    yield return o;
                }
            }
        }

        // ---- lifecycle ----

        internal static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy || go.m_destroyed)
                {
                    return;
                }
                ActivateComponent(c);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy)
                {
                    ActivateTree(child.m_gameObject);
                }
            }
        }

        internal static void ActivateComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed)
            {
                return;
            }
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_enableCalled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
            {
                CallOnEnable(mb);
            }
        }

        private static void CallOnEnable(MonoBehaviour mb)
        {
            mb.m_enableCalled = true;
            Messages.Call(mb, "OnEnable");
            if (!mb.m_started)
            {
                s_startQueue.Add(mb);
            }
        }

        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.m_enableCalled)
                    {
                        mb.m_enableCalled = false;
                        Messages.Call(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf)
                {
                    DeactivateTree(child.m_gameObject);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_destroyed || mb.m_gameObject.m_isAsset || !mb.m_awoken || !mb.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.m_enabled && !mb.m_enableCalled)
            {
                CallOnEnable(mb);
            }
            else if (!mb.m_enabled && mb.m_enableCalled)
            {
                mb.m_enableCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        private static void RunStarts()
        {
            while (s_startQueue.Count > 0)
            {
                MonoBehaviour[] queue = s_startQueue.ToArray();
                s_startQueue.Clear();
                foreach (MonoBehaviour mb in queue)
                {
                    if (!mb.m_destroyed && !mb.m_started && mb.m_enableCalled)
                    {
                        mb.m_started = true;
                        Messages.Call(mb, "Start");
                    }
                }
            }
        }

        // ---- invokes and coroutines ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            s_invokes.Add((owner, method, Time.s_time + delay));
        }

        private static void RunInvokes()
        {
            foreach (var invoke in s_invokes.ToArray())
            {
                if (invoke.time > Time.s_time)
                {
                    continue;
                }
                s_invokes.Remove(invoke);
                if (invoke.owner)
                {
                    if (Messages.FindMethod(invoke.owner.GetType(), invoke.method, 0) == null)
                    {
                        Debug.LogError("Trying to Invoke method: " + invoke.owner.GetType().Name + "." + invoke.method + " couldn't be called.");
                        continue;
                    }
                    Messages.Call(invoke.owner, invoke.method);
                }
            }
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            s_coroutines.Add(coroutine);
        }

        internal static List<Coroutine> CoroutinesOf(MonoBehaviour owner)
        {
            List<Coroutine> list = new List<Coroutine>();
            foreach (Coroutine c in s_coroutines)
            {
                if (c.m_owner == (object)owner && !c.m_done)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        private static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_owner.m_destroyed)
                {
                    c.Stop();
                }
                if (c.IsReady(phase))
                {
                    c.Step();
                }
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj)
        {
            s_destroyQueue.Add(obj);
        }

        private static void RunDestroyQueue()
        {
            for (int pass = 0; pass < 8 && s_destroyQueue.Count > 0; pass++)
            {
                Object[] queue = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in queue)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go.m_isAsset)
                {
                    DeactivateTree(go);
                }
                DestroyTree(go);
                Transform t = go.m_transform;
                if (t.m_parent != null)
                {
                    t.m_parent.m_children.Remove(t);
                }
                else
                {
                    s_roots.Remove(t);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                obj.m_destroyQueued = false;
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_gameObject.m_components.Remove(c);
            }
            else
            {
                Messages.Call(obj, "OnDisable");
                Messages.Call(obj, "OnDestroy");
                obj.m_destroyed = true;
                s_assets.Remove(obj);
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                DestroyTree(child.m_gameObject);
            }
            foreach (Component c in go.m_components.ToArray())
            {
                DestroyComponent(c);
            }
            go.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                if (mb.m_enableCalled)
                {
                    mb.m_enableCalled = false;
                    Messages.Call(mb, "OnDisable");
                }
                mb.StopAllCoroutines();
                if (mb.m_awoken)
                {
                    Messages.Call(mb, "OnDestroy");
                }
            }
            c.m_destroyed = true;
        }

        private static void Compact()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            s_invokes.RemoveAll(i => i.owner.m_destroyed);
        }
    }
}
