// Stands in for Unity's engine API: UnityEngine.Resources, TextAsset, ScriptableObject; data assets and views read from JSON under EngineHost.ResourcesFolder; art and audio are blank placeholders named after their path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)UnitySerializer.NewInstance(type);
            UnitySerializer.FillDefaults(so);
            EngineHost.RegisterAsset(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_bytes = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        private static readonly string[] k_textExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml" };
        private static readonly Dictionary<string, string> k_artExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".png", "UnityEngine.Texture2D" }, { ".jpg", "UnityEngine.Texture2D" }, { ".jpeg", "UnityEngine.Texture2D" },
            { ".tga", "UnityEngine.Texture2D" }, { ".psd", "UnityEngine.Texture2D" },
            { ".wav", "UnityEngine.AudioClip" }, { ".mp3", "UnityEngine.AudioClip" }, { ".ogg", "UnityEngine.AudioClip" },
            { ".ttf", "UnityEngine.Font" }, { ".otf", "UnityEngine.Font" },
            { ".mat", "UnityEngine.Material" }, { ".shader", "UnityEngine.Shader" },
            { ".controller", "UnityEngine.RuntimeAnimatorController" },
        };
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync<Object>(path);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest request = new ResourceRequest();
            request.m_asset = Load(path, typeof(T));
            request.m_isDone = true;
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.m_isDone = true;
            return operation;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>(EngineHost.AllObjects(type));
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                result.SetValue(found[i], i);
            }
            return (Object[])result;
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
        }

        internal static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            path = path.Replace('\\', '/').Trim().Trim('/');
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Load(path, typeof(GameObject)) as GameObject;
                return prefab != null ? prefab.GetComponent(type) : null;
            }
            string key = path.ToLowerInvariant() + "|" + type.FullName;
            if (s_cache.TryGetValue(key, out Object cached) && cached)
            {
                return cached;
            }
            Object asset = Create(path, type);
            if (asset != null)
            {
                s_cache[key] = asset;
            }
            return asset;
        }

        private static Object Create(string path, Type type)
        {
            string file = FindFile(path);
            string extension = file != null ? Path.GetExtension(file).ToLowerInvariant() : null;
            string assetName = path.Substring(path.LastIndexOf('/') + 1);
            bool isText = file != null && Array.IndexOf(k_textExtensions, extension) >= 0;

            if (type == typeof(GameObject))
            {
                JObject view = extension == ".json" ? ReadJson(file) as JObject : null;
                return view != null ? ViewBuilder.BuildPrefab(view, assetName) : null;
            }
            if (typeof(TextAsset).IsAssignableFrom(type))
            {
                return isText ? Register(new TextAsset(assetName, File.ReadAllBytes(file))) : null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                JObject data = extension == ".json" ? ReadJson(file) as JObject : null;
                return data != null ? CreateScriptableObject(data, type, assetName) : null;
            }
            if (type == typeof(Object))
            {
                if (extension == ".json")
                {
                    JObject json = ReadJson(file) as JObject;
                    if (json != null && (json["components"] != null || json["children"] != null))
                    {
                        return Load(path, typeof(GameObject));
                    }
                    if (json != null && json["$type"] != null)
                    {
                        return Load(path, typeof(ScriptableObject));
                    }
                }
                if (isText)
                {
                    return Load(path, typeof(TextAsset));
                }
                if (extension != null && k_artExtensions.TryGetValue(extension, out string artType))
                {
                    Type t = typeof(Object).Assembly.GetType(artType);
                    return t != null ? Load(path, t) : null;
                }
                return null;
            }
            if (type.IsAbstract)
            {
                return null;
            }
            Object placeholder = (Object)UnitySerializer.NewInstance(type);
            placeholder.name = assetName;
            return Register(placeholder);
        }

        private static Object Register(Object asset)
        {
            EngineHost.RegisterAsset(asset);
            return asset;
        }

        private static ScriptableObject CreateScriptableObject(JObject data, Type type, string assetName)
        {
            Type concrete = type;
            string typeName = (string)data["$type"];
            if (typeName != null)
            {
                Type named = UnitySerializer.FindType(typeName.Split(',')[0].Trim(), typeof(ScriptableObject));
                if (named != null && type.IsAssignableFrom(named))
                {
                    concrete = named;
                }
            }
            if (concrete.IsAbstract)
            {
                Debug.LogError("Resources: " + assetName + " names no concrete " + type.Name);
                return null;
            }
            ScriptableObject so = (ScriptableObject)UnitySerializer.NewInstance(concrete);
            so.name = assetName;
            UnitySerializer.FillDefaults(so);
            UnitySerializer.Populate(so, data);
            UnitySerializer.FillDefaults(so);
            EngineHost.RegisterAsset(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }

        internal static JToken ReadView(string path)
        {
            string file = FindFile(path);
            return file != null && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? ReadJson(file) : null;
        }

        private static JToken ReadJson(string file)
        {
            try
            {
                return JToken.Parse(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: can't read " + file + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Finds RESOURCES/path.EXT, matching names without regard to case as Unity does.</summary>
        private static string FindFile(string path)
        {
            string dir = EngineHost.ResourcesFolder;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir))
                {
                    return null;
                }
                string next = Path.Combine(dir, parts[i]);
                if (!Directory.Exists(next))
                {
                    next = null;
                    foreach (string d in Directory.GetDirectories(dir))
                    {
                        if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
                        {
                            next = d;
                            break;
                        }
                    }
                    if (next == null)
                    {
                        return null;
                    }
                }
                dir = next;
            }
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string last = parts[parts.Length - 1];
            string best = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase) || f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (best == null || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase) || Path.GetFileNameWithoutExtension(f) == last && Path.GetFileNameWithoutExtension(best) != last)
                {
                    best = f;
                }
            }
            return best;
        }
    }
}
