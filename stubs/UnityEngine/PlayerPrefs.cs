// Stand-in for the Unity engine: PlayerPrefs kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static readonly object s_Lock = new object();
        /// <summary>Stand-in only: the file the preferences are kept in.</summary>
        public static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Unescape(p[0]), v = Unescape(p[2]);
                        s_Values[key] = p[1] switch
                        {
                            "i" => int.Parse(v, CultureInfo.InvariantCulture),
                            "f" => float.Parse(v, CultureInfo.InvariantCulture),
                            _ => (object)v,
                        };
                    }
                return s_Values;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length) { i++; sb.Append(s[i] switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => s[i] }); }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each setter, and likewise DeleteKey and DeleteAll, rewrites the whole file at once.
        /// Unity keeps changes in memory and writes them to disk on Save or when the application
        /// quits.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Save(); } }
        static T Get<T>(string key, T def) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is T t ? t : def; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static int GetInt(string key) => Get(key, 0);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue ?? ""); // the engine never hands back null
        public static string GetString(string key) => Get(key, "");
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { Values.Remove(key); Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }
        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                var sb = new StringBuilder();
                foreach (var kv in s_Values)
                {
                    string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(Escape(kv.Key)).Append('\t').Append(t).Append('\t').Append(Escape(v)).Append('\n');
                }
                File.WriteAllText(FilePath, sb.ToString());
            }
        }
        /// <summary>Stand-in only: forgets the values read, so the file is read again (a new run).</summary>
        public static void Reload() { lock (s_Lock) s_Values = null; }
    }
}
