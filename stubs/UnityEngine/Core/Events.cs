// Stands in for Unity's engine API: UnityEngine.Events; UnityEvent with runtime listeners and the persistent calls that views set.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private sealed class PersistentCall
        {
            internal Object m_target;
            internal MethodInfo m_method;
            internal object m_argument;
            internal bool m_dynamic;
        }

        [NonSerialized]
        private List<PersistentCall> m_persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return m_persistentCalls.Count;
        }

        public string GetPersistentMethodName(int index)
        {
            return m_persistentCalls[index].m_method.Name;
        }

        public Object GetPersistentTarget(int index)
        {
            return m_persistentCalls[index].m_target;
        }

        internal void ClearPersistentCalls()
        {
            m_persistentCalls.Clear();
        }

        internal virtual Type DynamicArgumentType
        {
            get { return null; }
        }

        internal void AddPersistentCall(JObject json)
        {
            string path = (string)json["target"] ?? ".";
            string methodName = (string)json["method"];
            GameObject go = null;
            if (ViewBuilder.Current != null)
            {
                go = ViewBuilder.Current.Find(path, typeof(GameObject), true) as GameObject;
            }
            if (go == null || string.IsNullOrEmpty(methodName))
            {
                Debug.LogWarning("UnityEvent call '" + path + "." + methodName + "' has no target");
                return;
            }
            List<Object> candidates = new List<Object>();
            string typeName = (string)json["type"];
            if (typeName != null)
            {
                Type type = UnitySerializer.FindType(typeName, typeof(Component));
                Component c = type != null ? go.GetComponent(type) : null;
                if (c != null)
                {
                    candidates.Add(c);
                }
            }
            else
            {
                foreach (Component c in go.m_components)
                {
                    candidates.Add(c);
                }
                candidates.Add(go);
            }
            JToken argument = json["argument"];
            foreach (bool wantArgument in argument != null ? new[] { true } : new[] { false, true })
            {
                foreach (Object candidate in candidates)
                {
                    MethodInfo method = FindMethod(candidate.GetType(), methodName, wantArgument ? 1 : 0);
                    if (method == null)
                    {
                        continue;
                    }
                    PersistentCall call = new PersistentCall();
                    call.m_target = candidate;
                    call.m_method = method;
                    if (wantArgument)
                    {
                        Type parameterType = method.GetParameters()[0].ParameterType;
                        if (argument != null)
                        {
                            call.m_argument = UnitySerializer.ToObject(argument, parameterType);
                        }
                        else if (DynamicArgumentType != null && parameterType.IsAssignableFrom(DynamicArgumentType))
                        {
                            call.m_dynamic = true;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    m_persistentCalls.Add(call);
                    return;
                }
            }
            Debug.LogWarning("UnityEvent call '" + path + "." + methodName + "' matches no method");
        }

        private static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)UnitySerializer.NewInstance(GetType());
            if (copy.m_persistentCalls == null)
            {
                copy.m_persistentCalls = new List<PersistentCall>();
            }
            foreach (PersistentCall call in m_persistentCalls)
            {
                PersistentCall c = new PersistentCall();
                c.m_target = call.m_target != null && map.TryGetValue(call.m_target, out Object mapped) ? mapped : call.m_target;
                c.m_method = call.m_method;
                c.m_argument = call.m_argument is Object o && map.TryGetValue(o, out Object mappedArgument) ? mappedArgument : call.m_argument;
                c.m_dynamic = call.m_dynamic;
                copy.m_persistentCalls.Add(c);
            }
            return copy;
        }

        protected void InvokePersistent(object dynamicArgument)
        {
            foreach (PersistentCall call in m_persistentCalls.ToArray())
            {
                if (!call.m_target)
                {
                    continue;
                }
                object[] args = call.m_method.GetParameters().Length == 0 ? null : new[] { call.m_dynamic ? dynamicArgument : call.m_argument };
                try
                {
                    call.m_method.Invoke(call.m_target, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction> m_listeners = new List<UnityAction>();

        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (UnityAction listener in m_listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        internal override Type DynamicArgumentType
        {
            get { return typeof(T0); }
        }

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> listener in m_listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
