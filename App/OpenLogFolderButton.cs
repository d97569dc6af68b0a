/*
 * Opens Windows Explorer with the current log file selected. If the log file is missing, it logs
 * an error and opens nothing.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;

public sealed class OpenLogFolderButton : ButtonWrapper
{
    protected override void OnClick()
    {
        OpenLogFolder();
    }

    public static void OpenLogFolder()
    {
        var file = FileLogHandler.CurrentLogFile;
        if (!File.Exists(file))
        {
            UnityEngine.Debug.LogError($"Log file doesn't exist: {file}");
            return;
        }

        // The /select switch makes Explorer open the containing folder with the file highlighted.
        var args = $"/select, \"{FileLogHandler.AbsoluteCurrentLogFile}\"";
        Process.Start(@"explorer.exe", args);
    }
}
