// Stand-in for the Unity engine: what Unity's serializer does to scripts' fields (no null lists/strings,
// blank placeholders for the null object fields that scenes and prefabs would have set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

[assembly: UnityEngine.StandInAssembly]

namespace UnityEngine
{
    /// <summary>Stand-in only: a component made as a placeholder makes the parts a prefab would give it (a label, a fill...).</summary>
    public interface IPlaceholderParts { void MakePlaceholderParts(); }

    /// <summary>Marks an assembly of the engine stand-in: its types' fields are engine state, not script fields.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class StandInAssemblyAttribute : Attribute { }

    static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_AllFields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsStandIn(Type t) => t.Assembly.IsDefined(typeof(StandInAssemblyAttribute));

        static bool Stop(Type t) => t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);

        /// <summary>The fields Unity would serialize, script types only.</summary>
        internal static FieldInfo[] Of(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var r)) return r;
                var list = new List<FieldInfo>();
                for (var t = type; !Stop(t); t = t.BaseType)
                {
                    if (IsStandIn(t)) continue;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))) && Serializable(f.FieldType))
                            list.Add(f);
                }
                return s_Fields[type] = list.ToArray();
            }
        }

        /// <summary>Every instance field (for the stand-in's own components, whose state is copied whole).</summary>
        internal static FieldInfo[] All(Type type)
        {
            lock (s_AllFields)
            {
                if (s_AllFields.TryGetValue(type, out var r)) return r;
                var list = new List<FieldInfo>();
                for (var t = type; !Stop(t) && t != typeof(Transform); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                return s_AllFields[type] = list.ToArray();
            }
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t.IsAbstract) return false;
            if (t.IsGenericType && !IsUnityEvent(t)) return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t) && t.Namespace != "System";
        }

        internal static bool IsUnityEvent(Type t) { for (; t != null; t = t.BaseType) if (t.FullName == "UnityEngine.Events.UnityEventBase") return true; return false; }

        /// <summary>Sets what Unity's serializer never leaves null: strings, arrays, lists, serializable classes.</summary>
        internal static void Normalize(object o, int depth = 0)
        {
            if (o == null || depth > 6) return;
            foreach (var f in Of(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    v = Activator.CreateInstance(t, true);
                    Normalize(v, depth + 1);
                }
                if (v != null) f.SetValue(o, v);
            }
        }
    }

    /// <summary>Stand-in only: the blank objects given to null object fields when a script wakes.</summary>
    public static class Placeholders
    {
        [ThreadStatic] static int s_Depth;
        /// <summary>Stand-in only: placeholders are made this many levels deep at most.</summary>
        internal const int MaxDepth = 3;

        // "<MainInput>k__BackingField" (a [field: SerializeField] property) is named MainInput
        static string FieldName(string n) => n.StartsWith("<") && n.IndexOf('>') > 0 ? n.Substring(1, n.IndexOf('>') - 1) : n;

        static bool PrefabLike(string fieldName)
        {
            var n = fieldName.ToLowerInvariant();
            return n.Contains("prefab") || n.Contains("template");
        }

        /// <summary>Stand-in only: fills the unset fields of every script in the hierarchy now, as a scene file holds them
        /// before any of its scripts wakes (so a script that wakes first, e.g. the scene context, finds the others set).</summary>
        public static void FillHierarchy(GameObject root)
        {
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true)) Fill(mb);
        }

        internal static void Fill(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (SerializedFields.IsStandIn(type)) return;
            SerializedFields.Normalize(mb);
            if (s_Depth >= MaxDepth || !PlaceholderFill.Enabled) return;
            s_Depth++;
            try
            {
                foreach (var f in SerializedFields.Of(type))
                {
                    // A plain serialized object the script holds (e.g. an error message's text and box) gets its parts too.
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType.IsClass && f.FieldType != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(f.FieldType) && f.GetValue(mb) is { } held)
                        foreach (var g in SerializedFields.Of(held.GetType()))
                            if (typeof(Object).IsAssignableFrom(g.FieldType) && !(g.GetValue(held) is Object o && o != null) && Make(g.FieldType, FieldName(f.Name) + FieldName(g.Name), mb) is { } part) g.SetValue(held, part);
                    if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    if (f.GetValue(mb) is Object cur && cur != null || PlaceholderFill.IsLeftUnset(f, FieldName(f.Name))) continue;
                    var v = Make(f.FieldType, FieldName(f.Name), mb);
                    if (v != null) f.SetValue(mb, v);
                }
            }
            finally { s_Depth--; }
        }

        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();
        /// <summary>Stand-in only: the type made for a field of an abstract type (e.g. Graphic gets an Image).</summary>
        public static void MapAbstract(Type declared, Type made) => s_Concrete[declared] = made;

        /// <summary>Stand-in only: a child of <paramref name="parent"/> with a RectTransform and, when given, a component.</summary>
        public static T Part<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        internal static Object Make(Type t, string fieldName, MonoBehaviour owner)
        {
            if (t.IsAbstract && !s_Concrete.ContainsKey(t)) System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(t.Module.ModuleHandle);
            if (t.IsAbstract && !s_Concrete.TryGetValue(t, out t)) return null;
            if (t == typeof(Object)) return null;
            bool prefab = PrefabLike(fieldName);
            bool ui = owner.transform is RectTransform;
            if (typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t))
            {
                GameObject go;
                var prev = HeadlessPlayer.CreatingAsset;
                HeadlessPlayer.CreatingAsset = prefab;
                try { go = ui ? new GameObject(fieldName, typeof(RectTransform)) : new GameObject(fieldName); }
                finally { HeadlessPlayer.CreatingAsset = prev; }
                if (!prefab) go.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(t)) return t == typeof(RectTransform) ? go.AddComponent<RectTransform>() : go.transform;
                var c = go.AddComponent(t);
                // The components it requires (e.g. a list's scroll rect) get their parts too.
                foreach (var parts in go.GetComponents<Component>().OfType<IPlaceholderParts>()) parts.MakePlaceholderParts();
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t)) { var so = ScriptableObject.CreateInstance(t); so.name = fieldName; return so; }
            // A sprite always has a texture: the blank one is a white 4 x 4.
            if (t == typeof(Sprite)) { var sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), Vector2.zero); sprite.name = fieldName; return sprite; }
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = fieldName;
            return o;
        }
    }
}
