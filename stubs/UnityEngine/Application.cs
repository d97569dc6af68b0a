// Stand-in for the Unity engine: Application (paths, log and quit events, OpenURL).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        static string s_DataRoot;
        /// <summary>Stand-in only: the folder under which persistentDataPath and the other paths lie (env UNITY_DATA_ROOT).</summary>
        public static string DataRoot
        {
            get => s_DataRoot ??= Environment.GetEnvironmentVariable("UNITY_DATA_ROOT")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d");
            set => s_DataRoot = value;
        }
        static string Dir(string p) { Directory.CreateDirectory(p); return p; }

        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Planning";
        public static string identifier { get; set; } = "com.DefaultCompany.Planning";
        public static string version { get; set; } = "1.0.0";
        /// <summary>
        /// This is fixed text in the stub, not the version of a running engine. isEditor,
        /// isBatchMode and the other fixed flags below likewise ignore the real environment.
        /// </summary>
        public static string unityVersion => "2022.3.0f1";
        public static string buildGUID => "00000000000000000000000000000000";
        public static string persistentDataPath => Dir(Path.Combine(DataRoot, companyName, productName));
        public static string temporaryCachePath => Dir(Path.Combine(Path.GetTempPath(), companyName, productName));
        public static string dataPath => Dir(Path.Combine(DataRoot, "Data"));
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string consoleLogPath => Path.Combine(persistentDataPath, "Player.log");
        public static string absoluteURL => "";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isBatchMode => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isFocused { get; internal set; } = true;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string cloudProjectId => "";
        public static bool IsQuitting { get; private set; }
        /// <summary>Stand-in only: the last URL given to OpenURL.</summary>
        public static string LastOpenedURL { get; private set; }

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action unloading;
        public static event Action<bool> focusChanged;
        public static event LowMemoryCallback lowMemory;
        public static event Action<string> deepLinkActivated;
        public static event Action onBeforeRender;

        internal static void RaiseLog(string message, string stack, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(message, stack, type);
            // As in Unity, only messages logged on the main thread reach logMessageReceived.
            if (HeadlessPlayer.IsMainThread) logMessageReceived?.Invoke(message, stack, type);
        }

        public static void OpenURL(string url) { LastOpenedURL = url; Debug.Log("OpenURL: " + url); StandInHosts.Browse(url); }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            // When no handler refuses, the stub only records IsQuitting and ExitCode and returns.
            // The process is not ended here, unlike Unity, which shuts the player down.
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            IsQuitting = true;
            ExitCode = exitCode;
        }
        /// <summary>Stand-in only: the code given to Quit.</summary>
        public static int ExitCode { get; private set; }
        internal static void RaiseQuitting() { quitting?.Invoke(); unloading?.Invoke(); }
        /// <summary>Stand-in only: tells the scripts that the window got or lost focus.</summary>
        public static void SetFocus(bool focus) { isFocused = focus; focusChanged?.Invoke(focus); HeadlessPlayer.Broadcast("OnApplicationFocus", focus); }
        /// <summary>
        /// These always answer yes in this stub. RequestUserAuthorization completes at once without
        /// asking the user, where Unity may prompt for camera or microphone access.
        /// SetStackTraceLogType is ignored, so GetStackTraceLogType always gives ScriptOnly.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum StackTraceLogType { None, ScriptOnly, Full }
}
