using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a log message. Root messages may contain children.
/// </summary>
public class DevConsoleRootData : DevConsoleData
{
    public List<DevConsoleData> Lines;
    public LogType LogType;

    /// <summary>
    /// Lines starts empty and is never null; the first line is the message and later lines are its
    /// children.
    /// </summary>
    public DevConsoleRootData(string message, LogType logType) : base(message)
    {
        Message = message;
        LogType = logType;
        Lines = new List<DevConsoleData>();
    }
}

/// <summary>
/// Represents the singular data for a message.
/// </summary>
public class DevConsoleData
{
    public string Message;

    public DevConsoleData(string message)
    {
        Message = message;
    }
}
