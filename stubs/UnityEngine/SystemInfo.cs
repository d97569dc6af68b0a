// Stand-in for the Unity engine: SystemInfo (this machine's processor count).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int processorCount => System.Environment.ProcessorCount;
    }
}
