// Stands in for Unity's engine API: UnityEngine.Application; an Android player with its build values, data folders that are settings, OpenURL printed, Quit recorded.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private const string k_versionVariable = "UNITY_APP_VERSION";

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isFocused
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static string persistentDataPath
        {
            get { return EngineHost.PersistentDataPath.Replace('\\', '/'); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.GetFullPath(Path.Combine(EngineHost.ResourcesFolder, "..", "StreamingAssets")).Replace('\\', '/'); }
        }

        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable(k_versionVariable);
                return string.IsNullOrEmpty(v) ? "1.0.0" : v;
            }
        }

        public static string identifier
        {
            get { return "com.example.game"; }
        }

        public static string productName
        {
            get { return "Zalnovia Racing Manager"; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static NetworkReachability internetReachability
        {
            get { return EngineHost.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            if (EngineHost.QuitRequested)
            {
                return;
            }
            EngineHost.QuitRequested = true;
            foreach (MonoBehaviour mb in EngineHost.s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_awoken)
                {
                    Messages.Call(mb, "OnApplicationQuit");
                }
            }
        }
    }
}
