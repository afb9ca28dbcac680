// Stands in for the Unity player's part: the data folder, the backend and race server on 127.0.0.1, the boot scene, the frame loop, presses, and what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using HCP.Requests;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalnovia.Backend;

namespace Zalnovia.Player
{
    public class StepFailedException : Exception
    {
        public StepFailedException(string message) : base(message)
        {
        }
    }

    public class PlayerHost : IDisposable
    {
        public const string k_bootScene = "Boot";
        public const string k_dataVariable = "UNITY_PERSISTENT_DATA_PATH";
        public const string k_racePortVariable = "ZALNOVIA_RACE_PORT";
        public const string k_sceneVariable = "ZALNOVIA_PLAYER_SCENE";
        public const float k_frameTime = 1f / 30f;
        private const float k_settleSeconds = 1f;
        private const float k_pressGapSeconds = 0.3f;
        private const float k_idleTimeout = 20f;
        private const double k_fastSpeedUp = 10.0;
        private static readonly Regex k_position = new Regex("^(.*?)(?:\\[(\\d+)\\])?$");
        private static readonly List<string> s_notifications = new List<string>();

        private BackendServer m_backend;
        private DedicatedServer.RaceHost m_raceHost;
        private int? m_racePort;
        private Thread m_raceThread;
        private float m_lastPressTime = -1f;
        private bool m_realTime;
        private readonly System.Diagnostics.Stopwatch m_clock = System.Diagnostics.Stopwatch.StartNew();
        private double m_nextFrameAt;

        public string DataFolder { get; private set; }

        public BackendServer Backend
        {
            get { return m_backend; }
        }

        /// <summary>
        /// Sets the data folder, starts the backend stand-in on backendPort (and, when racePort is not null, the dedicated
        /// race server on it; the game is pointed at those ports, where a backend or race server already there is used). Frames
        /// follow the wall clock when realTime, else they run ten times faster than it (the game's own clock still advances a
        /// frame's time per frame, so waits for answers from the servers keep their meaning).
        /// </summary>
        public static PlayerHost Start(string dataFolder, int backendPort, int? racePort, bool realTime)
        {
            PlayerHost host = new PlayerHost();
            EngineHost.Reset();
            // The engine's clock starts again from 0: so does the gap GestureController keeps after the last press
            typeof(GestureController).GetField("m_nextButtonPress", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
            typeof(GestureController).GetField("m_nextFrameTimer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
            EventRouter.Global = new EventRouter();
            EngineHost.PersistentDataPath = dataFolder;
            host.DataFolder = EngineHost.PersistentDataPath;
            EngineHost.RealTimeFrames = false;
            host.m_realTime = realTime;
            EngineHost.BuildScenes.Add(k_bootScene);

            string statePath = Environment.GetEnvironmentVariable(BackendServer.k_stateVariable) ?? Path.Combine(host.DataFolder, "backend.json");
            string matchKey = Environment.GetEnvironmentVariable(MatchKeys.k_matchKeyVariable) ?? Guid.NewGuid().ToString("N");
            string serverId = Environment.GetEnvironmentVariable(MatchKeys.k_serverIdVariable) ?? MatchKeys.k_defaultServerId;
            host.m_backend = new BackendServer(backendPort, matchKey, serverId, statePath);
            try
            {
                host.m_backend.Start();
            }
            catch (System.Net.HttpListenerException e)
            {
                Console.Error.WriteLine("[Player] backend not started on http://127.0.0.1:" + backendPort + "/: " + e.Message + "; the game uses the one there");
            }
            Environment.SetEnvironmentVariable(BackendServer.k_portVariable, backendPort.ToString());

            host.m_racePort = racePort;
            if (racePort.HasValue)
            {
                host.StartRaceServer(racePort.Value, matchKey, serverId);
            }
            return host;
        }

        private void StartRaceServer(int port, string matchKey, string serverId)
        {
            try
            {
                m_raceHost = new DedicatedServer.RaceHost(port, serverId, id => DedicatedServer.Program.CreateLiveRace(DedicatedServer.Program.CreateMatch(0), id, matchKey));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[Player] race server not started on udp://127.0.0.1:" + port + ": " + e.Message + "; the game uses the one there");
                return;
            }
            DedicatedServer.RaceHost raceHost = m_raceHost;
            m_raceThread = new Thread(() =>
            {
                try
                {
                    raceHost.Run(0);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[Player] race server stopped: " + e);
                }
            }) { IsBackground = true, Name = "RaceServer" };
            m_raceThread.Start();
        }

        /// <summary>Builds the boot scene and points its hosts at this machine's backend before its first frame (and again when the game reloads it).</summary>
        public void LoadBootScene()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => PointHostsAtBackend();
            EngineHost.LoadScene(k_bootScene);
        }

        private void PointHostsAtBackend()
        {
            FieldInfo hostField = typeof(LoginManager).GetField("m_prodHost", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (LoginManager login in UnityEngine.Object.FindObjectsOfType(typeof(LoginManager)))
            {
                string host = (string)hostField.GetValue(login);
                if (Uri.TryCreate(host, UriKind.Absolute, out Uri uri) && uri.Port != m_backend.Port)
                {
                    hostField.SetValue(login, new UriBuilder(uri) { Port = m_backend.Port }.Uri.ToString());
                }
            }
            FieldInfo portField = typeof(MatchMakingManager).GetField("m_port", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (MatchMakingManager matchMaking in UnityEngine.Object.FindObjectsOfType(typeof(MatchMakingManager)))
            {
                if (m_racePort.HasValue)
                {
                    portField.SetValue(matchMaking, m_racePort.Value);
                }
            }
        }

        public static bool IsBootScreen(ScreenNames name)
        {
            return name == ScreenNames.None || name == ScreenNames.SplashScreen || name == ScreenNames.BootScreen;
        }

        /// <summary>The boot has reached its first screen: Home (or where the boot sent a returning player), the tutorial's first step, or the upgrade-required popup of a version the backend refuses.</summary>
        public static bool HasBooted
        {
            get
            {
                if (!ZalnoviaSingleton<Game>.Exists || !(Game.IsLoaded || Game.LoginManager.UpgradeRequired) || Game.ScreenManager == null || !IsIdle)
                {
                    return false;
                }
                ZalnoviaScreenBase current = Game.ScreenManager.CurrentScreen;
                return Game.LoginManager.UpgradeRequired || (current != null && !IsBootScreen(current.ScreenName)) || (Game.FTUE != null && Game.FTUE.IsFTUEInProgress);
            }
        }

        public static bool IsIdle
        {
            get { return !GestureController.WaitingForScreens && (Game.ScreenManager == null || Game.ScreenManager.AllAssetsLoaded); }
        }

        /// <summary>
        /// Loads the boot scene and runs frames until the boot reaches its first screen (false: it didn't within maxSeconds).
        /// Then a work scene named by ZALNOVIA_PLAYER_SCENE (such as TrackTester) opens next to it, as in the editor.
        /// </summary>
        public bool Boot(float maxSeconds)
        {
            LoadBootScene();
            if (!RunUntil(() => ZalnoviaSingleton<Game>.Exists && HasBooted, maxSeconds))
            {
                return false;
            }
            RunUntilIdle(k_idleTimeout);
            string workScene = Environment.GetEnvironmentVariable(k_sceneVariable);
            if (!string.IsNullOrEmpty(workScene))
            {
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(workScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                RunUntilIdle(k_idleTimeout);
            }
            return true;
        }

        /// <summary>Runs one frame, paced to the wall clock (or ten times faster than it).</summary>
        public void Frame()
        {
            double wait = m_nextFrameAt - m_clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            m_nextFrameAt = Math.Max(m_nextFrameAt, m_clock.Elapsed.TotalSeconds - k_frameTime) + (m_realTime ? k_frameTime : k_frameTime / k_fastSpeedUp);
            EngineHost.RunFrame(k_frameTime);
        }

        public bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        public void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end)
            {
                Frame();
            }
        }

        /// <summary>The game's REST client has a request queued or waiting for its answer.</summary>
        private static bool HasBackendRequestInFlight
        {
            get
            {
                if (!ZalnoviaSingleton<ZalnoviaBackend>.Exists)
                {
                    return false;
                }
                const BindingFlags k_private = BindingFlags.Instance | BindingFlags.NonPublic;
                object client = typeof(ZalnoviaBackend).GetField("m_backend", k_private).GetValue(ZalnoviaSingleton<ZalnoviaBackend>.Get);
                if (!(client is ZalnoviaBackend_RESTAPI))
                {
                    return false;
                }
                return typeof(ZalnoviaBackend_RESTAPI).GetField("activeRequest", k_private).GetValue(client) != null
                    || ((System.Collections.ICollection)typeof(ZalnoviaBackend_RESTAPI).GetField("requests", k_private).GetValue(client)).Count > 0;
            }
        }

        /// <summary>Runs frames until the game has no backend request in flight, as a device's game runs on until its requests are answered (false: one is still open after maxSeconds).</summary>
        public bool RunUntilBackendAnswered(float maxSeconds)
        {
            return RunUntil(() => !HasBackendRequestInFlight, maxSeconds);
        }

        /// <summary>Runs frames until no screen is loading and what is open has not changed for a second.</summary>
        public void RunUntilIdle(float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            float settled = 0f;
            string last = OpenSignature();
            while (settled < k_settleSeconds && Time.unscaledTime < end)
            {
                Frame();
                string now = OpenSignature();
                settled = IsIdle && now == last ? settled + k_frameTime : 0f;
                last = now;
            }
        }

        public void Play(AppiumStep step)
        {
            s_notifications.Clear();
            if (step.DebugLabel != null)
            {
                PressDebug(step.DebugLabel);
            }
            else if (step.AlertLabel != null)
            {
                if (!Prime31.EtceteraAndroid.PressAlertButton(step.AlertLabel))
                {
                    throw new StepFailedException("no alert button \"" + step.AlertLabel + "\" is shown");
                }
            }
            else if (step.TypedText != null)
            {
                Type(step.Path, step.TypedText);
            }
            else if (step.Path != null)
            {
                Press(step.Path);
            }
            else if (step.Online.HasValue)
            {
                EngineHost.InternetReachable = step.Online.Value;
            }
            else
            {
                Leave(step.LeaveSeconds);
            }
            if (step.WaitSeconds > 0f)
            {
                RunFor(step.WaitSeconds);
            }
            else
            {
                RunUntilIdle(k_idleTimeout);
            }
        }

        /// <summary>Finds the object at the HCP path, checks it is active and clickable, and clicks it in the next frame.</summary>
        public void Press(string xpath)
        {
            if (m_lastPressTime >= 0f && Time.unscaledTime < m_lastPressTime + k_pressGapSeconds)
            {
                RunFor(m_lastPressTime + k_pressGapSeconds - Time.unscaledTime);
            }
            List<GameObject> found = Find(xpath);
            if (found.Count == 0)
            {
                throw new StepFailedException("no object at path " + xpath);
            }
            GameObject target = found.Find(go => go.activeInHierarchy && PageSourceRequest.IsGameObjectClickable(go));
            if (target == null)
            {
                GameObject first = found[0];
                throw new StepFailedException(xpath + (first.activeInHierarchy ? " is not clickable" : " is not active"));
            }
            m_lastPressTime = Time.unscaledTime;
            EngineHost.PressPointer(target, () =>
            {
                PointerEventData pointer = new PointerEventData(EventSystem.current);
                foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
                {
                    handler.OnPointerClick(pointer);
                }
            });
            Frame();
        }

        /// <summary>Types into the input field at the HCP path as the keyboard does: the first key replaces the text, each key changes it, then the edit ends.</summary>
        public void Type(string xpath, string typed)
        {
            InputField field = Find(xpath).Select(go => go.GetComponent<InputField>()).FirstOrDefault(f => f != null && f.IsActive() && f.IsInteractable());
            if (field == null)
            {
                throw new StepFailedException("no input field that can be typed into at path " + xpath);
            }
            for (int i = 1; i <= typed.Length; i++)
            {
                field.text = typed.Substring(0, i);
            }
            field.onEndEdit.Invoke(field.text);
        }

        /// <summary>
        /// The player leaves the game: it loses focus and is paused, the clocks run on for that long (the wall clock, which the
        /// device's notifications and the servers keep, whether the Player runs fast or not), then it has focus again.
        /// </summary>
        public void Leave(float seconds)
        {
            TextWriter log = Console.Out;
            StringWriter shown = new StringWriter();
            Console.SetOut(shown);
            EngineHost.Pause(true);
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            EngineHost.Pause(false);
            Console.SetOut(log);
            log.Write(shown.ToString());
            foreach (string line in shown.ToString().Split('\n'))
            {
                if (line.Contains("[Notifications]"))
                {
                    s_notifications.Add(line.Substring(line.IndexOf("[Notifications]")).TrimEnd());
                }
            }
            EngineHost.RunFrame(seconds);
        }

        /// <summary>Asks the debug panel's IMGUI for a press of the button with that label; fails if no such button is drawn.</summary>
        public void PressDebug(string label)
        {
            GUILayout.PressNext(label);
            if (!RunUntil(() => !GUILayout.IsPressPending(label), 3f))
            {
                throw new StepFailedException("no debug button \"" + label + "\" was drawn");
            }
        }

        /// <summary>The objects at the HCP path; a name may end in its XPath position among same-named siblings (Item(Clone)[2], from 1).</summary>
        public static List<GameObject> Find(string xpath)
        {
            List<GameObject> level = null;
            foreach (string step in xpath.Trim().Trim('/').Split('/'))
            {
                Match named = k_position.Match(step);
                int position = named.Groups[2].Success ? int.Parse(named.Groups[2].Value) : 0;
                List<GameObject> next = new List<GameObject>();
                foreach (IEnumerable<GameObject> siblings in level == null ? new[] { EngineHost.RootObjects() } : level.Select(go => go.transform.Cast<Transform>().Select(t => t.gameObject)))
                {
                    int seen = 0;
                    foreach (GameObject go in siblings)
                    {
                        if (go.name == named.Groups[1].Value && (position == 0 || ++seen == position))
                        {
                            next.Add(go);
                        }
                    }
                }
                level = next;
            }
            return level;
        }

        private static List<ZalnoviaScreenBase> OpenScreens()
        {
            List<ZalnoviaScreenBase> open = new List<ZalnoviaScreenBase>();
            ZalnoviaScreenManager manager = ZalnoviaSingleton<Game>.Exists ? Game.ScreenManager : null;
            if (manager == null)
            {
                return open;
            }
            foreach (Transform child in manager.transform)
            {
                ZalnoviaScreenBase screen = child.GetComponent<ZalnoviaScreenBase>();
                if (screen != null && screen.IsOpen && child.gameObject.activeInHierarchy)
                {
                    open.Add(screen);
                }
            }
            open.Sort((a, b) => Rank(a).CompareTo(Rank(b)));
            return open;
        }

        private static int Rank(ZalnoviaScreenBase screen)
        {
            return screen.IsPopup ? 2 : screen.IsOverlay ? 1 : 0;
        }

        private static string OpenSignature()
        {
            StringBuilder text = new StringBuilder();
            foreach (ZalnoviaScreenBase screen in OpenScreens())
            {
                text.Append(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(screen)).Append(';');
            }
            return text.ToString();
        }

        private static string Name(GameObject go)
        {
            return go.name.EndsWith("(Clone)") ? go.name.Substring(0, go.name.Length - "(Clone)".Length) : go.name;
        }

        private static string RelativePath(Transform t, Transform root)
        {
            List<string> names = new List<string>();
            for (; t != null && t != root; t = t.parent)
            {
                names.Add(t.name);
            }
            names.Reverse();
            return string.Join("/", names);
        }

        /// <summary>The open screen, overlays and popups, the texts they show and the buttons that can be pressed (by HCP path).</summary>
        public static string DescribeScreen()
        {
            StringBuilder text = new StringBuilder();
            List<ZalnoviaScreenBase> open = OpenScreens();
            ZalnoviaScreenBase current = ZalnoviaSingleton<Game>.Exists && Game.ScreenManager != null ? Game.ScreenManager.CurrentScreen : null;
            text.AppendLine("== screen: " + (current != null && current.IsOpen ? current.ScreenName + " (" + current.GetType().Name + ")" : "none open"));
            if (open.Count == 0)
            {
                text.AppendLine("   nothing open");
            }
            foreach (ZalnoviaScreenBase screen in open)
            {
                string kind = screen.IsPopup ? "popup" : screen.IsOverlay ? "overlay" : "screen";
                text.AppendLine(" [" + kind + "] " + Name(screen.gameObject) + " (" + screen.GetType().Name + ")");
                DescribeTree(screen.transform, text);
            }
            FTUEUI tutorial = UnityEngine.Object.FindObjectOfType<FTUEUI>();
            if (tutorial != null && Game.FTUE != null && Game.FTUE.IsStepVisible && Game.FTUE.IsFTUEInProgress)
            {
                text.AppendLine(" [tutorial] " + Name(tutorial.gameObject) + " (" + tutorial.GetType().Name + ")");
                DescribeTree(tutorial.transform, text);
            }
            if (Prime31.EtceteraAndroid.ShownAlert != null)
            {
                text.AppendLine(" [alert] " + Prime31.EtceteraAndroid.ShownAlert);
            }
            foreach (string notification in s_notifications)
            {
                text.AppendLine(" [device] " + notification);
            }
            if (DebugPanel.IsOpen)
            {
                text.AppendLine(" [debug panel]");
                foreach (string drawn in GUILayout.Drawn)
                {
                    text.AppendLine("     " + drawn.Replace("\n", "\\n").Replace("\t", string.Empty));
                }
            }
            return text.ToString();
        }

        private static void DescribeTree(Transform root, StringBuilder text)
        {
            foreach (Component label in root.GetComponentsInChildren<Component>())
            {
                string shown = label is Text t ? t.text : label is TMP_Text tmp ? tmp.text : null;
                if (!string.IsNullOrEmpty(shown) && ((Behaviour)label).isActiveAndEnabled)
                {
                    text.AppendLine("     \"" + shown.Replace("\n", "\\n").Replace("\r", string.Empty) + "\"  (" + RelativePath(label.transform, root) + ")");
                }
            }
            foreach (Transform t in root.GetComponentsInChildren<Transform>())
            {
                if (t.GetComponent<IPointerClickHandler>() != null && PageSourceRequest.IsGameObjectClickable(t.gameObject))
                {
                    text.AppendLine("     button " + HCP.Element.ConstructXPath(t));
                }
                InputField field = t.GetComponent<InputField>();
                if (field != null && field.IsActive() && field.IsInteractable())
                {
                    text.AppendLine("     field " + HCP.Element.ConstructXPath(t) + " \"" + field.text + "\"");
                }
            }
        }

        public void Dispose()
        {
            if (ZalnoviaSingleton<Game>.Exists && Game.MatchMaking != null)
            {
                Game.MatchMaking.EndMatch();
            }
            if (m_raceHost != null)
            {
                m_raceHost.Stop();
                m_raceThread.Join(1000);
                m_raceHost.Dispose();
                m_raceHost = null;
            }
            if (m_backend != null)
            {
                m_backend.Stop();
                m_backend = null;
            }
        }
    }
}
