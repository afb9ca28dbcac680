// Stands in for Unity's engine API: UnityEngine.PlayerPrefs; keys kept in playerprefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string k_fileName = "playerprefs.json";
        private static Dictionary<string, JToken> s_values;

        private static string FilePath
        {
            get { return Path.Combine(EngineHost.PersistentDataPath, k_fileName); }
        }

        private static Dictionary<string, JToken> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, JToken>();
                    if (File.Exists(FilePath))
                    {
                        JObject json = JObject.Parse(File.ReadAllText(FilePath));
                        foreach (JProperty p in json.Properties())
                        {
                            s_values[p.Name] = p.Value;
                        }
                    }
                }
                return s_values;
            }
        }

        internal static void Unload()
        {
            s_values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return Values.TryGetValue(key, out JToken v) && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? (float)v : 0f;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = new JValue(value);
            Save();
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = new JValue(value);
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = new JValue((double)value);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            JObject json = new JObject();
            foreach (KeyValuePair<string, JToken> pair in Values)
            {
                json[pair.Key] = pair.Value;
            }
            File.WriteAllText(FilePath, json.ToString(Formatting.Indented));
        }
    }
}
