// Stand-in for the Unity engine: Instantiate, cloning a GameObject hierarchy with its components' field
// values; references into the original hierarchy are pointed at the matching objects of the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            var prev = HeadlessPlayer.CreatingAsset;
            HeadlessPlayer.CreatingAsset = true;   // built outside any scene, so no script runs before its fields are set
            try { root = CloneTree(srcGo, null, map); }
            finally { HeadlessPlayer.CreatingAsset = prev; }
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
            root.name = srcGo.name + "(Clone)";
            root.IsAsset = false;
            bool wasActive = root.activeSelf;
            root.SetActiveQuiet(false);
            root.m_Scene = SceneManagement.SceneManager.GetActiveScene();
            HeadlessPlayer.AddRoot(root);
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            root.SetActive(wasActive);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags;
            if (parent != null) go.IsAsset = false;
            go.SetActiveQuiet(src.activeSelf);
            map[src] = go;
            var t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            if (src.transform is RectTransform sr && t is RectTransform dr)
            { dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta; dr.anchoredPosition = sr.anchoredPosition; }
            map[src.transform] = t;
            if (parent != null) { parent.ChildList.Add(t); t.SetParentQuiet(parent); }
            foreach (var c in src.ComponentsList.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = Component.Create(c.GetType(), go);
                go.ComponentsList.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledQuiet(b.enabled);
                map[c] = nc;
            }
            foreach (var ch in src.transform.ChildList.ToArray()) CloneTree(ch.gameObject, t, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool standIn = SerializedFields.IsStandIn(src.GetType());
            foreach (var f in SerializedFields.Of(src.GetType())) Copy(f, src, dst, map, 0);
            // the stand-in's own components (UI, renderers) keep their state in their own fields: copied whole
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (!SerializedFields.IsStandIn(t)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)) Copy(f, src, dst, map, 0);
            }
        }

        static void Copy(FieldInfo f, object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            // Listeners added at run time are not copied; persistent ones are, pointed into the clone.
            if (SerializedFields.IsUnityEvent(f.FieldType)) { if (f.GetValue(src) is Events.UnityEventBase from && f.GetValue(dst) is Events.UnityEventBase to) to.CopyPersistent(from, o => Value(o, map, 0)); return; }
            f.SetValue(dst, Value(f.GetValue(src), map, depth));
        }

        internal static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 7) return v;
            if (t.IsArray)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(Value(e, map, depth + 1));
                return n;
            }
            // Structs come back as they are, so an Object reference held in a struct field still
            // points at the original, whereas Unity points such references into the clone.
            if (t.IsValueType || SerializedFields.IsUnityEvent(t) || !SerializedFields.Serializable(t)) return v;
            var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            try { copy = Activator.CreateInstance(t, true); } catch { }
            foreach (var f in SerializedFields.Of(t)) Copy(f, v, copy, map, depth + 1);
            return copy;
        }
    }
}
