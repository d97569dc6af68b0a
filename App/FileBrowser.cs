/*
 * Wraps the UnityFileBrowser open-file, open-folder and save dialogs. Each wrapper replaces a
 * blank title with its default and passes a blank directory on as an empty string. The file
 * dialogs also strip a leading dot from each extension. Any exception is logged and turned into a
 * null result. TryGetFirst then reduces a dialog result to one path, treating an empty array and
 * an empty first entry alike as a cancel.
 */
using TELVOZO.Win32;
using System;
using UnityFileBrowser;

public static class FileBrowser
{
    /// <summary>
    /// Returns false when index 0 can't be read and when the first entry is null or empty. Callers
    /// can test one bool for every cancel shape.
    /// </summary>
    public static bool TryGetFirst(string[] paths, out string path)
    {
        if (paths.TryGet(0, out path) == false)
            return false;

        // File save dialog seems to return an empty array with an empty string if cancelled
        if (string.IsNullOrEmpty(path))
            return false;

        return true;
    }

    public static string[] ShowOpenFileDialog(string title = "Open File", string directory = "", bool multiple = false, params string[] extensions)
    {
        if (string.IsNullOrWhiteSpace(title))
            title = "Open File";

        if (string.IsNullOrWhiteSpace(directory))
            directory = "";

        SanitizeExtensions(extensions);

        try
        {
            return UnityFileBrowser.FileBrowser.OpenFileBrowser(title, directory, extensions, multiple);
        }
        catch (Exception e)
        {
            Log.Exception(e);
            // A null result means the dialog itself failed, which TryGetFirst reports the same way
            // as no selection.
            return null;
        }
    }

    public static string[] ShowOpenFolderDialog(string title = "Open Folder", string directory = "", bool multiple = false)
    {
        if (string.IsNullOrWhiteSpace(title))
            title = "Open Folder";

        if (string.IsNullOrWhiteSpace(directory))
            directory = "";

        try
        {
            return UnityFileBrowser.FileBrowser.OpenFolderBrowser(title, directory, multiple);
        }
        catch (Exception e)
        {
            Log.Exception(e);
            return null;
        }
    }

    public static string ShowSaveDialog(string title = "Save", string directory = "", string defaultName = "", params string[] extensions)
    {
        if (string.IsNullOrWhiteSpace(title))
            title = "Save";

        if (string.IsNullOrWhiteSpace(directory))
            directory = "";

        if (string.IsNullOrWhiteSpace(defaultName))
            defaultName = "";

        SanitizeExtensions(extensions);

        try
        {
            return UnityFileBrowser.FileBrowser.SaveFileBrowser(title, directory, defaultName, extensions);
        }
        catch (Exception e)
        {
            Log.Exception(e);
            return null;
        }
    }

    /// <summary>
    /// Edits the caller's array in place, so ".png" becomes "png" while "png", null and "" are left
    /// unchanged. Only one leading dot is removed, so "..x" becomes ".x".
    /// </summary>
    private static void SanitizeExtensions(string[] extensions)
    {
        for (int i = extensions.Length - 1; i >= 0; i--)
        {
            var extension = extensions[i];

            if (!string.IsNullOrEmpty(extension) && extension[0] == '.')
                extensions[i] = extension.Substring(1);
        }
    }
}
