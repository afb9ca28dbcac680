/*
 * Static wrappers that forward each log call unchanged to UnityEngine.Debug.
 */
namespace QuaroLia
{
    public class HDebug
    {
        public HDebug ()
        {
        }

        public static void Log (string log)
        {
            UnityEngine.Debug.Log(log);
        }
        public static void LogWarning (string log)
        {
            UnityEngine.Debug.LogWarning(log);
        }
        public static void LogError (string log)
        {
            UnityEngine.Debug.LogError(log);
        }

        /// <summary>
        /// The params array is passed through as the format arguments, so {0} in log takes
        /// strings[0].
        /// </summary>
        public static void LogFormat (string log, params object[] strings)
        {
            UnityEngine.Debug.LogFormat(log, strings);
        }
        public static void LogWarningFormat (string log, params object[] strings)
        {
            UnityEngine.Debug.LogWarningFormat(log, strings);
        }
        public static void LogErrorFormat (string log, params object[] strings)
        {
            UnityEngine.Debug.LogErrorFormat(log, strings);
        }
    }
}
