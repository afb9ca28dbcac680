// Stands in for Unity's engine API: the script messages (Awake, Start, Update, ...) found by reflection, private methods included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        internal sealed class Cache
        {
            internal Action Update;
            internal Action LateUpdate;
            internal Action FixedUpdate;
            internal Action OnGUI;
        }

        private const BindingFlags k_flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            if (s_methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(k_flags))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_methods[key] = found;
            return found;
        }

        internal static Cache For(MonoBehaviour mb)
        {
            if (mb.m_messages == null)
            {
                Cache cache = new Cache();
                cache.Update = Bind(mb, "Update");
                cache.LateUpdate = Bind(mb, "LateUpdate");
                cache.FixedUpdate = Bind(mb, "FixedUpdate");
                cache.OnGUI = Bind(mb, "OnGUI");
                mb.m_messages = cache;
            }
            return mb.m_messages;
        }

        private static Action Bind(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null || m.ReturnType != typeof(void))
            {
                return null;
            }
            return (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                EngineHost.ReportException(e);
            }
        }

        internal static void Call(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m == null)
            {
                return;
            }
            object result;
            try
            {
                result = m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                EngineHost.ReportException(e.InnerException);
                return;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.isActiveAndEnabled)
            {
                mb.StartCoroutine(routine);
            }
        }

        internal static bool Send(MonoBehaviour target, string name, object parameter)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 1);
            object[] args = new object[] { parameter };
            if (m == null || (parameter != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(parameter)))
            {
                m = FindMethod(target.GetType(), name, 0);
                args = null;
            }
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target.isActiveAndEnabled)
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                EngineHost.ReportException(e.InnerException);
            }
            return true;
        }
    }
}
