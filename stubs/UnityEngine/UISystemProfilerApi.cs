// Stand-in for the Unity engine: the UI profiler's markers (no profiler runs headless).
namespace UnityEngine
{
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }
}
