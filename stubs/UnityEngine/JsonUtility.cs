// Stand-in for the Unity engine: JsonUtility (the fields Unity serializes: public or [SerializeField], of
// primitive, enum (as its number), string, array, List, serializable class and struct types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Unity skips readonly fields, but this list keeps public readonly (init-only) fields, so
        /// they are written to JSON and set again when read.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var list = new List<FieldInfo>();
            for (; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
            return list;
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v, bool pretty, int depth)
        {
            string nl = pretty ? "\n" + new string(' ', (depth + 1) * 4) : "", end = pretty ? "\n" + new string(' ', depth * 4) : "";
            switch (v)
            {
                case null: sb.Append("{}"); return;
                case string s: sb.Append(JsonSerializer.Serialize(s)); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case Enum e: sb.Append(Convert.ToInt64(e, CultureInfo.InvariantCulture)); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case IFormattable n when v.GetType().IsPrimitive: sb.Append(n.ToString(null, CultureInfo.InvariantCulture)); return;
                case Object o: sb.Append("{\"instanceID\":").Append(o.GetInstanceID()).Append('}'); return;
                case IList list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); sb.Append(nl); Write(sb, list[i], pretty, depth + 1); }
                    if (list.Count > 0) sb.Append(end);
                    sb.Append(']');
                    return;
            }
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(v.GetType()))
            {
                if (!first) sb.Append(','); first = false;
                sb.Append(nl).Append(JsonSerializer.Serialize(f.Name)).Append(pretty ? ": " : ":");
                var fv = f.GetValue(v);
                // A null field of a plain serializable class is written as an empty object here,
                // whereas Unity writes a default instance with all of its fields.
                if (fv == null) { if (f.FieldType == typeof(string)) sb.Append("\"\""); else if (typeof(IList).IsAssignableFrom(f.FieldType)) sb.Append("[]"); else Write(sb, null, pretty, depth + 1); }
                else Write(sb, fv, pretty, depth + 1);
            }
            if (!first) sb.Append(end);
            sb.Append('}');
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            // This stub creates any type, including MonoBehaviour and ScriptableObject subclasses.
            // Unity's FromJson throws ArgumentException for types derived from UnityEngine.Object.
            var obj = Activator.CreateInstance(type, true);
            Fill(obj, doc.RootElement);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            using var doc = JsonDocument.Parse(json);
            Fill(objectToOverwrite, doc.RootElement);
        }

        static void Fill(object obj, JsonElement e)
        {
            foreach (var f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType, f.GetValue(obj)));
        }

        static object Read(JsonElement e, Type t, object current)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0);
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(e.ValueKind == JsonValueKind.Number ? e.GetDouble() : 0, t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (t.IsArray)
            {
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, t.GetElementType(), null)).ToList() : new List<object>();
                var a = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                if (e.ValueKind == JsonValueKind.Array) foreach (var x in e.EnumerateArray()) l.Add(Read(x, t.GetGenericArguments()[0], null));
                return l;
            }
            if (e.ValueKind != JsonValueKind.Object) return current;
            var o = current ?? Activator.CreateInstance(t, true);
            Fill(o, e);
            return o;
        }
    }
}
