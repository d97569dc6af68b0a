/*
 * Copies every Unity log message into a timestamped text file. InitializeCallbacks creates the
 * single instance at startup, wires it to Application.logMessageReceived and disposes it on quit.
 * Files go under a Logs folder in the working directory, or into a per-version Logs folder in the
 * cache folder if that fails.
 */
using System;
using System.IO;
using UnityEngine;

public class FileLogHandler : IDisposable
{
    public const string LogFolder = "Logs";
    public const string LogPrefix = "log";
    /// <summary>
    /// Hyphens replace colons in the time part so the stamp can be used in a file name.
    /// </summary>
    public const string TimeFormat = "yyyy'-'MM'-'dd'T'HH'-'mm'-'ss";

    private readonly string LogDirectory;
    private readonly StreamWriter StreamWriter;

    public static string CurrentLogFile { get; private set; }
    public static string AbsoluteCurrentLogFile => CurrentLogFile.Replace('/', '\\');

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void InitializeCallbacks()
    {
        var handler = new FileLogHandler();
        Application.logMessageReceived += handler.LogCallback;
        Application.quitting += handler.Dispose;
    }

    public FileLogHandler()
    {
        try
        {
            LogDirectory = Path.Combine(Environment.CurrentDirectory, LogFolder);
            StreamWriter = InitializeStream();
        }
        catch (Exception)
        {
            // Reached when the first folder or file can't be created, such as with a read-only
            // working directory. An exception here propagates to the caller.
            LogDirectory = Path.Combine(LorsaniaFolders.LorsaniaCacheFolder, LogFolder, Application.version);
            StreamWriter = InitializeStream();
        }
    }

    private StreamWriter InitializeStream()
    {
        Directory.CreateDirectory(LogDirectory);
        string time = DateTime.Now.ToString(TimeFormat);
        CurrentLogFile = Path.Combine(LogDirectory, $"{LogPrefix}-{time}.txt");
        // FileShare.ReadWrite lets other processes open the log while it is still being written.
        return new StreamWriter(new FileStream(CurrentLogFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite));
    }

    public void LogCallback(string condition, string stackTrace, LogType logType)
    {
        string time = DateTime.Now.ToString(TimeFormat);
        StreamWriter.WriteLine($"{time} : {logType} : {condition}");
        StreamWriter.WriteLine(stackTrace ?? "");
        // Flushing after each entry keeps the file complete up to the last message even if the
        // process dies.
        StreamWriter.Flush();
    }

    public void Dispose()
    {
        Application.logMessageReceived -= LogCallback;
        StreamWriter.Dispose();
    }
}
