// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions they wait on.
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

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f)
                    m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until)
                    return true;
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => !m_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        internal Action m_onAllow;

        public bool isDone
        {
            get => m_isDone;
            internal set
            {
                m_isDone = value;
                if (value)
                    m_completed?.Invoke(this);
            }
        }

        public float progress => m_isDone ? 1f : (allowSceneActivation ? 0f : 0.9f);
        public int priority { get; set; }
        public bool allowSceneActivation
        {
            get => m_allow;
            set
            {
                m_allow = value;
                if (value)
                    m_onAllow?.Invoke();
            }
        }
        bool m_allow = true;

        Action<AsyncOperation> m_completed;

        // a handler added once the operation is done runs at once
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_isDone)
                    value(this);
                else
                    m_completed += value;
            }
            remove => m_completed -= value;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_waitingOn;
        float m_waitUntil;
        int m_frame = -1;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
        }

        // whether the coroutine may run on in the phase given (null = after Update)
        internal bool IsReady(Type phase)
        {
            switch (m_waitingOn)
            {
                case WaitForFixedUpdate _:
                    return phase == typeof(WaitForFixedUpdate);
                case WaitForEndOfFrame _:
                    return phase == typeof(WaitForEndOfFrame);
                default:
                    // what waits after Update goes on in a later frame than the one it yielded in
                    if (phase != null || m_frame == Time.frameCount)
                        return false;
                    break;
            }
            switch (m_waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= m_waitUntil;
                case Coroutine other:
                    return other.m_done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        internal void Step()
        {
            while (!m_done && m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_done)
                    return;
                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_waitingOn = current;
                m_frame = Time.frameCount;
                if (current is WaitForSeconds wait)
                    m_waitUntil = Time.time + wait.m_seconds;
                return;
            }
            if (!m_done)
                Stop();
        }
    }
}
