// Stand-in for the Unity engine: coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal IEnumerator Routine;
        internal string MethodName;
        internal bool Done;
        internal object Waiting;   // what the routine waits for
        internal int WaitFrame;
        internal float ResumeAt;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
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
                bool wait = Time.realtimeSinceStartup < m_Until;
                if (!wait) m_Until = -1f;
                return wait;
            }
        }
        public override void Reset() { m_Until = -1f; }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        Action<AsyncOperation> m_Completed;
        public bool isDone => m_Done;
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true; progress = 1f;
            var c = m_Completed; m_Completed = null;
            c?.Invoke(this);
        }
    }

    static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static readonly object NextFrame = new object();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { Owner = owner, Routine = routine };
            co.Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_All.Where(c => c.Owner == (object)owner && which(c)).ToArray()) { c.Done = true; s_All.Remove(c); }
        }

        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.Owner); Finish(co); return; }
                if (co.Done) return;
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                switch (y)
                {
                    case IEnumerator e: co.Stack.Push(e); continue;
                    case WaitForSeconds ws: co.Waiting = ws; co.ResumeAt = Time.time + ws.m_Seconds; return;
                    case Coroutine other: if (other.Done) continue; co.Waiting = other; return;
                    case AsyncOperation op: if (op.isDone) { co.Waiting = NextFrame; co.WaitFrame = Time.frameCount; return; } co.Waiting = op; return;
                    case WaitForEndOfFrame eof: co.Waiting = eof; return;
                    // WaitForFixedUpdate has no case of its own and lands here, so it resumes in
                    // the next frame's update pass; in Unity it resumes after the next physics
                    // step.
                    default: co.Waiting = NextFrame; co.WaitFrame = Time.frameCount; return;
                }
            }
        }

        static void Finish(Coroutine co) { co.Done = true; s_All.Remove(co); }

        static bool Alive(Coroutine co)
        {
            if (co.Done) return false;
            var o = co.Owner;
            if (o == null || o.gameObject == null || !o.gameObject.activeInHierarchy) { Finish(co); return false; }
            return true;
        }

        internal static void ResumeUpdate()
        {
            foreach (var co in s_All.ToArray())
            {
                if (!Alive(co)) continue;
                bool ready = co.Waiting switch
                {
                    WaitForSeconds _ => Time.time >= co.ResumeAt,
                    Coroutine other => other.Done,
                    AsyncOperation op => op.isDone,
                    WaitForEndOfFrame _ => false,
                    _ => co.WaitFrame < Time.frameCount,
                };
                if (ready) Advance(co);
            }
        }

        internal static void ResumeEndOfFrame()
        {
            foreach (var co in s_All.ToArray())
                if (co.Waiting is WaitForEndOfFrame && Alive(co)) Advance(co);
        }
    }
}
