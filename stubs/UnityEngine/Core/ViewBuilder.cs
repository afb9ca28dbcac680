// Stands in for Unity's engine API: prefabs and scenes, read from one JSON view each: { "name", "active", "components": [ { "type", fields... } ], "children": [...] }.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal sealed class ViewBuilder
    {
        private const int k_maxBlankDepth = 3;

        [ThreadStatic]
        private static ViewBuilder s_current;

        private readonly bool m_asset;
        private readonly List<GameObject> m_roots = new List<GameObject>();
        private readonly List<(Component component, JObject json)> m_pending = new List<(Component, JObject)>();

        private ViewBuilder(bool asset)
        {
            m_asset = asset;
        }

        internal static ViewBuilder Current
        {
            get { return s_current; }
        }

        /// <summary>Builds a prefab: an asset tree that never wakes; Instantiate makes live copies.</summary>
        internal static GameObject BuildPrefab(JObject json, string fallbackName)
        {
            ViewBuilder builder = new ViewBuilder(true);
            GameObject root = builder.Build(new[] { json }, fallbackName)[0];
            return root;
        }

        /// <summary>Builds a scene's root objects (a node or an array of nodes) and wakes them.</summary>
        internal static List<GameObject> BuildScene(JToken json, string fallbackName)
        {
            List<JObject> nodes = new List<JObject>();
            if (json is JArray array)
            {
                foreach (JToken t in array)
                {
                    nodes.Add((JObject)t);
                }
            }
            else if (json is JObject obj && obj["roots"] is JArray roots)
            {
                foreach (JToken t in roots)
                {
                    nodes.Add((JObject)t);
                }
            }
            else
            {
                nodes.Add((JObject)json);
            }
            ViewBuilder builder = new ViewBuilder(false);
            List<GameObject> built = builder.Build(nodes, fallbackName);
            foreach (GameObject go in built)
            {
                if (go.activeInHierarchy && !go.m_destroyed)
                {
                    EngineHost.ActivateTree(go);
                }
            }
            return built;
        }

        private List<GameObject> Build(IList<JObject> nodes, string fallbackName)
        {
            ViewBuilder previous = s_current;
            s_current = this;
            try
            {
                foreach (JObject node in nodes)
                {
                    m_roots.Add(CreateNode(node, null, fallbackName));
                }
                foreach ((Component component, JObject json) in m_pending)
                {
                    HashSet<string> keys = UnitySerializer.Populate(component, json);
                    if (json["enabled"] != null && component is Behaviour b)
                    {
                        b.m_enabled = (bool)json["enabled"];
                    }
                    AddBlankChildren(component, keys, 0);
                }
            }
            finally
            {
                s_current = previous;
            }
            return m_roots;
        }

        private GameObject CreateNode(JObject node, Transform parent, string fallbackName)
        {
            string name = (string)node["name"] ?? fallbackName ?? "GameObject";
            GameObject go;
            if (node["view"] != null)
            {
                GameObject prefab = Resources.Load((string)node["view"], typeof(GameObject)) as GameObject;
                if (prefab == null)
                {
                    Debug.LogError("View '" + (string)node["view"] + "' not found for " + name);
                    go = new GameObject(name, m_asset, true);
                }
                else
                {
                    go = Cloner.CloneTree(prefab, new Dictionary<Object, Object>(), m_asset);
                    go.name = name;
                }
            }
            else
            {
                bool rect = node["rect"] == null || (bool)node["rect"];
                go = new GameObject(name, m_asset, rect);
            }
            if (node["active"] != null)
            {
                go.m_activeSelf = (bool)node["active"];
            }
            if (node["tag"] != null)
            {
                go.tag = (string)node["tag"];
            }
            if (parent != null)
            {
                go.m_transform.AttachRaw(parent);
            }
            if (node["components"] is JArray components)
            {
                foreach (JToken entry in components)
                {
                    JObject json = (JObject)entry;
                    string typeName = (string)json["type"];
                    Type type = UnitySerializer.FindType(typeName, typeof(Component));
                    if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        Debug.LogError("View component type '" + typeName + "' not found on " + name);
                        continue;
                    }
                    Component c = typeof(Transform).IsAssignableFrom(type) ? go.AddComponent(type, false) : Unclaimed(go, type) ?? go.AddComponent(type, false);
                    m_pending.Add((c, json));
                }
            }
            if (node["children"] is JArray children)
            {
                foreach (JToken child in children)
                {
                    CreateNode((JObject)child, go.m_transform, null);
                }
            }
            return go;
        }

        private Component Unclaimed(GameObject go, Type type)
        {
            foreach (Component c in go.m_components)
            {
                if (c.GetType() == type && !m_pending.Exists(p => ReferenceEquals(p.component, c)))
                {
                    return c;
                }
            }
            return null;
        }

        private void AddBlankChildren(Component component, HashSet<string> keys, int depth)
        {
            if (depth >= k_maxBlankDepth || UnitySerializer.IsEngineType(component.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in UnitySerializer.SerializedFields(component.GetType()))
            {
                Type type = f.FieldType;
                if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || typeof(Transform).IsAssignableFrom(type) || (keys != null && keys.Contains(f.Name)))
                {
                    continue;
                }
                if (type.IsAssignableFrom(component.GetType()) || f.GetValue(component) is Object existing && existing != null)
                {
                    continue;
                }
                GameObject child = new GameObject(f.Name, m_asset, component.transform is RectTransform);
                child.m_transform.AttachRaw(component.transform);
                Component blank = child.AddComponent(type, false);
                f.SetValue(component, blank);
                foreach (Component c in child.m_components.ToArray())
                {
                    if (!(c is Transform))
                    {
                        AddBlankChildren(c, null, depth + 1);
                    }
                }
            }
        }

        internal Object Find(string path, Type type, bool warn)
        {
            GameObject go = null;
            foreach (GameObject root in m_roots)
            {
                go = FindFrom(root, path);
                if (go != null)
                {
                    break;
                }
            }
            if (go == null)
            {
                if (warn)
                {
                    Debug.LogWarning("View reference '" + path + "' not found");
                }
                return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return go;
            }
            Component c = go.GetComponent(type);
            if (c == null && warn)
            {
                Debug.LogWarning("View reference '" + path + "' has no " + type.Name);
            }
            return c;
        }

        private static GameObject FindFrom(GameObject root, string path)
        {
            if (path == "." || path == "/" || path == root.name)
            {
                return root;
            }
            string relative = path.TrimStart('/');
            if (relative.StartsWith(root.name + "/"))
            {
                Transform t = root.m_transform.Find(relative.Substring(root.name.Length + 1));
                if (t != null)
                {
                    return t.m_gameObject;
                }
            }
            Transform found = root.m_transform.Find(relative);
            return found != null ? found.m_gameObject : null;
        }
    }
}
