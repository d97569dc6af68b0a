// Stand-in for the Unity engine: the script life cycle (Awake, OnEnable, Start, OnDisable, OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Lifecycle
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name, args), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                    if (m != null) break;
                }
                s_Methods[(type, name, args)] = m;
                return m;
            }
        }

        internal static bool Has(MonoBehaviour mb, string name) => FindMethod(mb.GetType(), name, 0) != null;

        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
        }

        internal static bool Invoke(MonoBehaviour mb, string name, object value)
        {
            var m = value != null ? FindMethod(mb.GetType(), name, 1) : null;
            m ??= FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { value } : null);
                if (r is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return true;
        }

        /// <summary>
        /// Only the DefaultExecutionOrder attribute sets the order here, and the result is cached
        /// per instance in m_Order on the first call. Unity also takes orders from the project's
        /// Script Execution Order settings.
        /// </summary>
        internal static int Order(MonoBehaviour mb) => mb.m_Order ??= mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.gameObject.Runs) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                HeadlessPlayer.Register(mb);
                Placeholders.Fill(mb);
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.m_EnabledCalled && !mb.m_Destroyed && mb.gameObject.Runs)
            {
                mb.m_EnabledCalled = true;
                Call(mb, "OnEnable");
                if (!mb.m_Started && !PendingStart.Contains(mb)) PendingStart.Add(mb);
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) Wake(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.Runs) return;
            if (b.enabled) Wake(mb); else Disable(mb);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            if (active)
            {
                foreach (var g in go.SelfAndDescendants(false).ToList())
                    foreach (var mb in g.ComponentsList.OfType<MonoBehaviour>().ToArray())
                        if (g.Runs) Wake(mb);
            }
            else
            {
                foreach (var g in go.SelfAndDescendants(true).ToList())
                    foreach (var mb in g.ComponentsList.OfType<MonoBehaviour>().ToArray())
                    {
                        Disable(mb);
                        Coroutines.Stop(mb, c => true);
                    }
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                Coroutines.Stop(mb, x => true);
                HeadlessPlayer.CancelInvoke(mb, null);
            }
            c.m_Destroyed = true;
            c.gameObject?.ComponentsList.Remove(c);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            var all = go.SelfAndDescendants(true).ToList();
            foreach (var g in all)
                foreach (var mb in g.ComponentsList.OfType<MonoBehaviour>().ToArray()) { Disable(mb); Coroutines.Stop(mb, c => true); }
            foreach (var g in all)
                foreach (var mb in g.ComponentsList.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
                    HeadlessPlayer.CancelInvoke(mb, null);
                }
            go.transform.Detach();
            foreach (var g in all)
            {
                foreach (var c in g.ComponentsList) c.m_Destroyed = true;
                g.m_Destroyed = true;
            }
        }
    }
}
