/*
 * Toggles the dev console view on Ctrl+Shift+backquote. The first time it opens while live
 * redirection is off, it fills the shared DevConsoleLog from the current log file. After loading,
 * it turns on LogToNotification so that later log calls are appended to the same DevConsoleLog as
 * they happen. The controller registers itself for key input when built and must be disposed to
 * unregister.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Handles the enabled/disable functionality of the dev window.
/// </summary>
public class DevConsoleController : IDisposable, IKeyInputHandler
{
    public KeyInputPriority KeyPriority => KeyInputPriority.System;
    public KeyCode[] KeysHandled { get; } =
    {
        KeyCode.BackQuote,
    };

    public readonly IDevConsoleView View;
    public readonly IKeyInputManager KeyInputManager;
    public readonly LogToNotification LogToNotification;
    public readonly DevConsoleLog DevLog;

    public DevConsoleController(IDevConsoleView view, IKeyInputManager keyInputManager, LogToNotification logToNotification, DevConsoleLog devLog)
    {
        View = view;
        KeyInputManager = keyInputManager;
        LogToNotification = logToNotification;
        DevLog = devLog;

        KeyInputManager.AddHandler(this);
        View.SetVisible(false);
    }

    public void Dispose()
    {
        KeyInputManager.RemoveHandler(this);
    }

    public void OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Only the press phase with both Shift and Control held counts; any other key event passes
        // through unconsumed.
        if (keyEvent.Key != KeyCode.BackQuote || keyEvent.Phase != KeyInputPhase.Start || !keyEvent.Shift || !keyEvent.Control)
        {
            return;
        }

        View.SetVisible(!View.IsVisible);
        if (View.IsVisible && !LogToNotification.IsEnabled)
        {
            // Read the log file contents and display it.
            if (!File.Exists(FileLogHandler.CurrentLogFile))
            {
                // With no log file the event is left unused and redirection stays off, so the next
                // open tries the file again.
                return;
            }

            // ReadWrite sharing lets the file be opened even while the logger still holds it open
            // for writing.
            using var fileStream = new FileStream(FileLogHandler.CurrentLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var streamReader = new StreamReader(fileStream);
            ProcessLogContents(streamReader.ReadToEnd());
            LogToNotification.IsEnabled = true;
        }

        keyEvent.Use();
    }

    public void ProcessLogContents(string logContents)
    {
        logContents = logContents.Replace("\r\n", "\n");
        // A blank line separates entries; for example "A\nB\n\nC" gives entry "A" with child line
        // "B", plus entry "C".
        var logEntries = logContents.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);

        // Entries are inserted at the front, so the newest entry ends up first.
        var devData = new List<DevConsoleRootData>();
        foreach (string entry in logEntries)
        {
            string[] lines = entry.Split(new[] { "\n" }, StringSplitOptions.None);
            if (lines.Length == 0)
            {
                continue;
            }

            // The file text carries no log type, so every loaded entry is shown as a plain
            // message.
            var rootLogData = new DevConsoleRootData(lines[0], LogType.Log);
            for (int i = 1; i < lines.Length; i++)
            {
                rootLogData.Lines.Add(new DevConsoleData(lines[i]));
            }

            devData.Insert(0, rootLogData);
        }

        DevLog.SetContents(devData);
    }
}
