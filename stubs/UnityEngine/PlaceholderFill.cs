// Stand-in for the Unity engine: a switch for the blank placeholders given to unset object fields at wake.
namespace UnityEngine
{
    public static class PlaceholderFill
    {
        /// <summary>Stand-in only: while false, unset object fields stay null at wake, as in a scene or prefab that leaves
        /// them unset (for callers that build their whole scene in code and rely on optional fields being null).</summary>
        public static bool Enabled { get; set; } = true;

        static readonly System.Collections.Generic.HashSet<(System.Type, string)> s_Unset = new System.Collections.Generic.HashSet<(System.Type, string)>();

        /// <summary>Stand-in only: this field of this script type (and its subclasses) stays null at wake, as the
        /// scenes and prefabs leave it (e.g. a field template's label, which is made when the field is added).</summary>
        public static void LeaveUnset(System.Type type, string field) { lock (s_Unset) s_Unset.Add((type, field)); }

        internal static bool IsLeftUnset(System.Reflection.FieldInfo f, string name) { lock (s_Unset) return s_Unset.Contains((f.DeclaringType, name)); }
    }
}
