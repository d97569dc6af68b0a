// Stand-in for the Unity engine: SystemInfo (this machine's processor count, memory and system; no graphics device).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int processorCount => System.Environment.ProcessorCount;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceModel => "Headless";
        public static string deviceName => System.Environment.MachineName;
        /// <summary>
        /// This is the machine name, so machines that share a name share it; Unity's identifier
        /// comes from the hardware.
        /// </summary>
        public static string deviceUniqueIdentifier => System.Environment.MachineName;
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static bool supportsComputeShaders => false;
    }
}
