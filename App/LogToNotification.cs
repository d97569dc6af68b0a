/*
 * While enabled, installs itself as Unity's log handler. Each message is forwarded to the handler
 * it replaced and also added to the front of DevConsoleLog as a root entry, with its remaining
 * lines as children. Disabling puts the earlier handler back.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles re-directing Debug.Log, Debug.LogWarning, and Debug.LogError to <see cref="DevConsoleLog"/>.
/// </summary>
public class LogToNotification : ILogHandler
{
    public readonly DevConsoleLog DevLog;

    private bool _isEnabled;
    private ILogHandler _previousLogHandler;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
            if (value)
            {
                _previousLogHandler = Debug.unityLogger.logHandler;
                Debug.unityLogger.logHandler = this;
                // This message is logged after the swap so that it also reaches the console; the
                // Disabled message below is logged before restoring for the same reason.
                Debug.Log($"{nameof(LogToNotification)} Enabled");
            }
            else
            {
                Debug.Log($"{nameof(LogToNotification)} Disabled");
                Debug.unityLogger.logHandler = _previousLogHandler;
            }
        }

    }

    public LogToNotification(DevConsoleLog devLog)
    {
        DevLog = devLog;
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        _previousLogHandler?.LogFormat(logType, context, format, args);
        string fullLog = string.Format(format, args);
        AppendLog(fullLog, logType);
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        _previousLogHandler?.LogException(exception, context);
        string fullLog = exception.Message + "\n" + exception.StackTrace;
        AppendLog(fullLog, LogType.Exception);
    }

    private void AppendLog(string fullLog, LogType logType)
    {
        // Empty lines are dropped, so "Boom\n\nat A()" gives root "Boom" with one child line.
        string[] lines = fullLog.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length == 0)
        {
            return;
        }

        var rootLogData = new DevConsoleRootData(lines[0], logType);
        for (int i = 1; i < lines.Length; i++)
        {
            rootLogData.Lines.Add(new DevConsoleData(lines[i]));
        }

        // Inserting at index 0 keeps the newest entry first, matching the order in which
        // DevConsoleController loads entries from the file.
        DevLog?.Insert(0, rootLogData);
    }
}
