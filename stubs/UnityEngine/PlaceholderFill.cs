// Stand-in for the Unity engine: a switch for the blank placeholders given to unset object fields at wake.
namespace UnityEngine
{
    public static class PlaceholderFill
    {
        /// <summary>Stand-in only: while false, unset object fields stay null at wake, as in a scene or prefab that leaves
        /// them unset (for callers that build their whole scene in code and rely on optional fields being null).</summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>Stand-in only: fills now the unset object fields of the scripts under ROOT, as a scene file holds its
        /// references before any script of the scene wakes.</summary>
        public static void Fill(GameObject root)
        {
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true)) Placeholders.Fill(mb);
        }
    }
}
