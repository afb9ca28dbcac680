// Stands in for Unity's engine API: Object.Instantiate; copies a GameObject tree with its components, or a ScriptableObject, with references inside the copy pointing at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int k_maxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source != null)
            {
                GameObject clone = CloneTree(source, map, false);
                clone.name = source.name + "(Clone)";
                if (parent != null)
                {
                    clone.m_transform.AttachRaw(parent);
                    if (worldSpace && !position.HasValue)
                    {
                        clone.m_transform.position = source.m_transform.position;
                        clone.m_transform.rotation = source.m_transform.rotation;
                    }
                }
                if (position.HasValue)
                {
                    clone.m_transform.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    clone.m_transform.rotation = rotation.Value;
                }
                if (clone.activeInHierarchy)
                {
                    EngineHost.ActivateTree(clone);
                }
                return map[original];
            }
            Object copy = original.ShallowClone();
            copy.m_destroyed = false;
            copy.m_destroyQueued = false;
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            EngineHost.RegisterAsset(copy);
            if (copy is ScriptableObject)
            {
                Messages.Call(copy, "Awake");
                Messages.Call(copy, "OnEnable");
            }
            return copy;
        }

        /// <summary>Copies the tree without waking anything; the caller attaches and activates it.</summary>
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, bool asset)
        {
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            GameObject root = CloneNode(source, map, pairs, asset);
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, map);
            }
            return root;
        }

        private static GameObject CloneNode(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs, bool asset)
        {
            GameObject go = new GameObject(source.name, asset, source.m_transform is RectTransform);
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            map[source] = go;
            map[source.m_transform] = go.m_transform;
            go.m_transform.CopyLocal(source.m_transform);
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed)
                {
                    continue;
                }
                Component copy = (Component)UnitySerializer.NewInstance(c.GetType());
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_enabled = b.m_enabled;
                }
                EngineHost.RegisterComponent(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.m_transform.m_children)
            {
                if (child.m_gameObject.m_destroyed)
                {
                    continue;
                }
                GameObject childCopy = CloneNode(child.m_gameObject, map, pairs, asset);
                childCopy.m_transform.AttachRaw(go.m_transform);
            }
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (FieldInfo f in UnitySerializer.SerializedFields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), map, copies, 0));
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, Dictionary<object, object> copies, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Type || type.IsPointer)
            {
                return value;
            }
            if (value is Delegate)
            {
                return null;
            }
            if (depth > k_maxDepth)
            {
                return value;
            }
            if (!type.IsValueType && copies.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is UnityEventBase unityEvent)
            {
                UnityEventBase e = unityEvent.CloneWith(map);
                copies[value] = e;
                return e;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                copies[value] = result;
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(Copy(array.GetValue(i), map, copies, depth + 1), i);
                }
                return result;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList result = (IList)Activator.CreateInstance(type);
                copies[value] = result;
                foreach (object item in list)
                {
                    result.Add(Copy(item, map, copies, depth + 1));
                }
                return result;
            }
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                IDictionary result = (IDictionary)Activator.CreateInstance(type);
                copies[value] = result;
                foreach (DictionaryEntry entry in dictionary)
                {
                    result[Copy(entry.Key, map, copies, depth + 1)] = Copy(entry.Value, map, copies, depth + 1);
                }
                return result;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return value;
            }
            if (type.IsValueType && UnitySerializer.IsEngineType(type))
            {
                return value;
            }
            object copy = type.IsValueType ? value : UnitySerializer.NewInstance(type);
            if (!type.IsValueType)
            {
                copies[value] = copy;
            }
            foreach (FieldInfo f in UnitySerializer.SerializedFields(type))
            {
                f.SetValue(copy, Copy(f.GetValue(value), map, copies, depth + 1));
            }
            return copy;
        }
    }
}
