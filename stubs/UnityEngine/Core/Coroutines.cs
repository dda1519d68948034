// Stand-in for the engine's coroutine types: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // Yielded, it is stepped like a nested IEnumerator: it holds the coroutine while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
        public override void Reset() { m_Until = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 here, whereas Unity reports values between 0 and 1
        /// while the operation runs.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            World.Raise(completed, this);
        }
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside their parent) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Other, Operation }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal float m_Until;
        internal int m_Frame;
        internal AsyncOperation m_Op;
        List<Coroutine> m_Waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal void Stop() { m_Done = true; }

        // Runs the coroutine until its next yield.
        internal void Step()
        {
            m_Wait = Wait.None;
            while (!m_Done)
            {
                if (m_Owner.m_Destroyed || !m_Owner.m_GameObject.activeInHierarchy) { m_Done = true; return; }
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { m_Done = true; Debug.LogException(e, m_Owner); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Finish(); return; }
                    continue;
                }
                m_Frame = Time.frameCount;
                switch (top.Current)
                {
                    case Coroutine c:
                        if (c.m_Done) continue;
                        (c.m_Waiters ??= new List<Coroutine>()).Add(this);
                        m_Wait = Wait.Other;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        m_Op = op; m_Wait = Wait.Operation;
                        return;
                    case WaitForSeconds w:
                        m_Until = Time.time + w.m_Seconds; m_Wait = Wait.Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        m_Wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        m_Wait = Wait.FixedUpdate;
                        return;
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    default:
                        m_Wait = Wait.NextFrame;
                        return;
                }
            }
        }

        void Finish()
        {
            m_Done = true;
            if (m_Waiters == null) return;
            var waiters = m_Waiters;
            m_Waiters = null;
            foreach (var w in waiters) if (!w.m_Done && w.m_Wait == Wait.Other) w.Step();
        }

        // Whether the wait set by the last yield is over (checked by the frame loop in the given phase).
        internal bool Ready(Wait phase)
        {
            switch (m_Wait)
            {
                case Wait.NextFrame: return phase == Wait.NextFrame && Time.frameCount > m_Frame;
                case Wait.Seconds: return phase == Wait.NextFrame && Time.frameCount > m_Frame && Time.time >= m_Until;
                case Wait.Operation: return phase == Wait.NextFrame && Time.frameCount > m_Frame && m_Op.isDone;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
                default: return false;
            }
        }
    }
}
