// Stands in for Unity's engine API: UnityEngine.GameObject; components, activation, the GetComponent family, AddComponent with [RequireComponent], BroadcastMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroyOnLoad;
        internal string m_scene;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, false, false)
        {
        }

        internal GameObject(string name, bool asset, bool rect)
        {
            this.name = name;
            m_isAsset = asset;
            Transform t = rect ? new RectTransform() : new Transform();
            t.m_gameObject = this;
            m_transform = t;
            m_components.Add(t);
            EngineHost.RegisterGameObject(this);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf)
                {
                    return false;
                }
                Transform parent = m_transform.m_parent;
                return parent == null || parent.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now && !m_isAsset)
            {
                if (now)
                {
                    EngineHost.ActivateTree(this);
                }
                else
                {
                    EngineHost.DeactivateTree(this);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T), true);
        }

        internal Component AddComponent(Type type, bool runLifecycle)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(m_transform))
                {
                    SwapTransform(type);
                }
                return m_transform;
            }
            foreach (Type required in RequiredComponents(type))
            {
                if (GetComponent(required) == null && (!required.IsAbstract || typeof(Transform).IsAssignableFrom(required)))
                {
                    AddComponent(required, runLifecycle);
                }
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: can't add " + type.Name + " to " + name);
                return null;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            UnitySerializer.FillDefaults(c);
            EngineHost.RegisterComponent(c);
            if (runLifecycle && !m_isAsset && activeInHierarchy)
            {
                EngineHost.ActivateComponent(c);
            }
            return c;
        }

        private static IEnumerable<Type> RequiredComponents(Type type)
        {
            foreach (object attr in type.GetCustomAttributes(true))
            {
                if (attr.GetType().Name != "RequireComponent")
                {
                    continue;
                }
                foreach (FieldInfo f in attr.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType == typeof(Type) && f.GetValue(attr) is Type t)
                    {
                        yield return t;
                    }
                }
            }
        }

        private void SwapTransform(Type type)
        {
            Transform old = m_transform;
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.CopyFrom(old);
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            old.m_destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T found && !c.m_destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T found && !c.m_destroyed)
                {
                    list.Add(found);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default(T);
            }
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in m_transform.m_children)
            {
                found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_components)
            {
                if (c is T found && !c.m_destroyed)
                {
                    list.Add(found);
                }
            }
            foreach (Transform child in m_transform.m_children)
            {
                child.m_gameObject.CollectInChildren(list, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !c.m_destroyed)
                {
                    received |= Messages.Send(mb, methodName, parameter);
                }
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                child.m_gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver on " + name);
            }
        }
    }
}
