// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime listeners, and the persistent ones a scene or
// prefab builder sets, which Instantiate points at the clone's objects).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Listeners = new List<Delegate>();
        readonly List<Delegate> m_Persistent = new List<Delegate>();
        /// <summary>Stand-in only: a listener as a scene or prefab file holds it, a method of one of its objects.</summary>
        public void AddPersistentListener(Delegate call) { if (call?.Target is Object) m_Persistent.Add(call); }
        internal void CopyPersistent(UnityEventBase from, Func<object, object> map)
        {
            m_Persistent.Clear();
            foreach (var d in from.m_Persistent) m_Persistent.Add(Delegate.CreateDelegate(d.GetType(), map(d.Target), d.Method));
        }
        protected void AddCall(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected void RemoveCall(Delegate d)
        {
            // Only the last listener equal to d is removed, so a listener added twice needs two
            // removals in this stub, while Unity's RemoveListener drops every matching call at
            // once.
            int i = m_Listeners.FindLastIndex(x => x.Equals(d));
            if (i >= 0) m_Listeners.RemoveAt(i);
        }
        protected void Call(params object[] args)
        {
            foreach (var d in Calls)
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
        protected Delegate[] Calls => m_Persistent.Concat(m_Listeners).ToArray();
        public void RemoveAllListeners() => m_Listeners.Clear();
        /// <summary>Stand-in only: the number of runtime listeners.</summary>
        public int ListenerCount => m_Listeners.Count;
        public int GetPersistentEventCount() => m_Persistent.Count;
        public Object GetPersistentTarget(int index) => (Object)m_Persistent[index].Target;
        public string GetPersistentMethodName(int index) => m_Persistent[index].Method.Name;
        /// <summary>
        /// This stub ignores the index and state, unlike Unity, which stores the call state for
        /// that persistent listener; GetPersistentListenerState below therefore always reports
        /// RuntimeOnly and persistent listeners are always invoked.
        /// </summary>
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        public UnityEventCallState GetPersistentListenerState(int index) => UnityEventCallState.RuntimeOnly;
        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { foreach (UnityAction a in Calls) Safe(() => a()); }
        internal static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls) UnityEvent.Safe(() => a(arg0)); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Calls) UnityEvent.Safe(() => a(arg0, arg1)); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Calls) UnityEvent.Safe(() => a(arg0, arg1, arg2)); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (UnityAction<T0, T1, T2, T3> a in Calls) UnityEvent.Safe(() => a(arg0, arg1, arg2, arg3)); }
    }
}
