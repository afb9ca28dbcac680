// Stands in for Unity's engine API: UnityEngine.Coroutine and the yield instructions; coroutines stepped by EngineHost's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_seconds;
        private float m_until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            m_seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f)
                {
                    m_until = Time.realtimeSinceStartup + m_seconds;
                }
                if (Time.realtimeSinceStartup < m_until)
                {
                    return true;
                }
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal Func<bool> m_poll;

        public bool isDone
        {
            get { return m_isDone || (m_poll != null && m_poll()); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;

        public Object asset
        {
            get { return m_asset; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            Frame,
            Seconds,
            EndOfFrame,
            Fixed,
            Coroutine,
            Async,
        }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_methodName;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private Wait m_wait;
        private float m_until;
        private Coroutine m_waitCoroutine;
        private AsyncOperation m_waitAsync;
        private int m_yieldFrame;
        private int m_yieldFixedStep;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_root = routine;
            m_methodName = methodName;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
        }

        internal bool IsReady(Wait phase)
        {
            if (m_done)
            {
                return false;
            }
            switch (m_wait)
            {
                case Wait.EndOfFrame:
                    return phase == Wait.EndOfFrame;
                case Wait.Fixed:
                    return phase == Wait.Fixed && EngineHost.s_fixedStepCount != m_yieldFixedStep;
                case Wait.Seconds:
                    return phase == Wait.Frame && Time.frameCount != m_yieldFrame && Time.s_time >= m_until;
                case Wait.Coroutine:
                    return phase == Wait.Frame && m_waitCoroutine.m_done;
                case Wait.Async:
                    return phase == Wait.Frame && m_waitAsync.isDone;
                default:
                    return phase == Wait.Frame && Time.frameCount != m_yieldFrame;
            }
        }

        internal void Step()
        {
            while (!m_done)
            {
                if (m_stack.Count == 0)
                {
                    m_done = true;
                    return;
                }
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop();
                    EngineHost.ReportException(e);
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                m_yieldFrame = Time.frameCount;
                m_yieldFixedStep = EngineHost.s_fixedStepCount;
                if (current == null)
                {
                    m_wait = Wait.Frame;
                    return;
                }
                if (current is WaitForSeconds seconds)
                {
                    m_wait = Wait.Seconds;
                    m_until = Time.s_time + seconds.m_seconds;
                    return;
                }
                if (current is WaitForEndOfFrame)
                {
                    m_wait = Wait.EndOfFrame;
                    return;
                }
                if (current is WaitForFixedUpdate)
                {
                    m_wait = Wait.Fixed;
                    return;
                }
                if (current is Coroutine other)
                {
                    if (other.m_done)
                    {
                        continue;
                    }
                    m_wait = Wait.Coroutine;
                    m_waitCoroutine = other;
                    return;
                }
                if (current is AsyncOperation operation)
                {
                    m_wait = Wait.Async;
                    m_waitAsync = operation;
                    return;
                }
                if (current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_wait = Wait.Frame;
                return;
            }
        }
    }
}
