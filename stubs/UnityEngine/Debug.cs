// Stand-in for the Unity engine: Debug (log to the console and to Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum LogOption { None, NoStacktrace }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }
    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType t) => logEnabled && (t == LogType.Exception || t <= filterLogType);
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", message); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", message); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag + ": " + message);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + message);
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + message);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) => LogException(exception, null);
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            Debug.Write(logType, msg, logType == LogType.Log ? "" : new StackTrace(3, false).ToString());
        }
        public void LogException(Exception exception, Object context)
        {
            // A reflected call's exception is shown as what its call threw.
            while (exception is System.Reflection.TargetInvocationException { InnerException: { } inner }) exception = inner;
            Debug.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }

    public static class Debug
    {
        static readonly ConsoleLogHandler s_Console = new ConsoleLogHandler();
        public static ILogger unityLogger { get; } = new Logger(s_Console);
        public static ILogger logger => unityLogger;
        /// <summary>
        /// Fixed at true in this stub; in Unity it is false in a non-development player build.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }
        /// <summary>Stand-in only: lowest level written to the console (the log events get everything).</summary>
        public static LogType ConsoleLevel { get; set; } = LogType.Log;

        internal static void Write(LogType type, string message, string stack)
        {
            if (type == LogType.Exception || type <= ConsoleLevel)
            {
                var w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");
            }
            Application.RaiseLog(message, stack, type);
        }

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        /// <summary>
        /// The context object is dropped here and in the other context overloads below,
        /// LogException's included; Unity hands it to the log handler with the message.
        /// </summary>
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message);
        /// <summary>
        /// The Format methods go straight to the console handler, so unityLogger.logEnabled and
        /// filterLogType do not mute them here, as they do in Unity.
        /// </summary>
        public static void LogFormat(string format, params object[] args) => s_Console.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => s_Console.LogFormat(LogType.Log, context, format, args);
        /// <summary>
        /// logOptions is ignored here; in Unity LogOption.NoStacktrace leaves the stack trace off
        /// the message.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => s_Console.LogFormat(logType, context, format, args);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => s_Console.LogFormat(LogType.Warning, null, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => s_Console.LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => s_Console.LogFormat(LogType.Error, null, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Console.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => unityLogger.LogException(exception);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception);
        public static void LogAssertion(object message) => unityLogger.Log(LogType.Assert, message);
        public static void LogAssertionFormat(string format, params object[] args) => s_Console.LogFormat(LogType.Assert, null, format, args);
        public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) unityLogger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) s_Console.LogFormat(LogType.Assert, null, format, args); }
        /// <summary>
        /// The Draw methods draw nothing in this stub; Unity draws these lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        /// <summary>
        /// Break does nothing here; in the Unity editor it pauses play mode.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}
