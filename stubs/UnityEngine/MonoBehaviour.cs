// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke) run by the headless frame loop.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_EnabledCalled, m_Started;
        internal int? m_Order;
        /// <summary>
        /// Only kept: this frame loop has no OnGUI pass, so the setting changes nothing.
        /// </summary>
        public bool useGUILayout { get; set; } = true;
        /// <summary>
        /// Only kept: nothing here runs in edit mode.
        /// </summary>
        public bool runInEditMode { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var co = StartCoroutine(e);
            if (co != null) co.MethodName = methodName;
            return co;
        }
        [Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.Routine == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.MethodName == methodName);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // A repeat rate of zero or less runs the method once, as Invoke does, whereas Unity's
            // InvokeRepeating rejects such a rate.
            HeadlessPlayer.Schedule(Time.time + time, () => { }, this, methodName, repeatRate);
        }
        public void CancelInvoke() => HeadlessPlayer.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => HeadlessPlayer.CancelInvoke(this, methodName);
        public bool IsInvoking() => HeadlessPlayer.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => HeadlessPlayer.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
