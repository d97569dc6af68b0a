/*
 * Routes files dropped onto the window to handlers registered by extension. RegisterHandler
 * installs the drag-and-drop hook when the first handler arrives, and RemoveHandler or Dispose
 * uninstall it when none remain, so the two dictionaries have to stay in step. On a drop,
 * TryGetHandler picks the single handler matching the files, or shows an error popup for mixed or
 * unsupported types. OnFilesDropped then shows a confirmation popup listing the matched files,
 * with a button that passes them to that handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELVOZO.Win32;
using UnityEngine;
using Object = UnityEngine.Object;

public class FileDragAndDrop : IDisposable, IFileDragAndDrop
{
    /// <summary>
    /// Keys are normalised extensions (trimmed, lower case, no leading dot). Each key maps to one
    /// handler, the first one registered for it.
    /// </summary>
    private readonly Dictionary<string, IFileDragAndDropHandler> ExtensionToHandler = new Dictionary<string, IFileDragAndDropHandler>();
    /// <summary>
    /// Holds the caller's own extension array per handler, with entries already claimed by another
    /// handler overwritten with null. Its Count decides whether the hook is installed.
    /// </summary>
    private readonly Dictionary<IFileDragAndDropHandler, string[]> HandlerToExtensions = new Dictionary<IFileDragAndDropHandler, string[]>();

    public void Dispose()
    {
        // The hook exists only while at least one handler is registered, so it is removed only in
        // that case.
        if (HandlerToExtensions.Count > 0)
        {
            UnityDragAndDropHook.OnDroppedFiles -= OnFilesDropped;
            UnityDragAndDropHook.UninstallHook();
        }

        ExtensionToHandler.Clear();
        HandlerToExtensions.Clear();
    }

    public void RegisterHandler(IFileDragAndDropHandler handler, params string[] extensions)
    {
        if (extensions.IsNullOrEmpty())
        {
            Debug.LogError($"At least one file extension must be provided for {handler} to handle");
            return;
        }

        // Checked before the loop, so a handler whose extensions are all taken still counts as
        // registered and keeps the hook alive.
        if (HandlerToExtensions.Count == 0)
        {
            UnityDragAndDropHook.InstallHook();
            UnityDragAndDropHook.OnDroppedFiles += OnFilesDropped;
        }

        for (int i = 0; i < extensions.Length; i++)
        {
            var extension = extensions[i];

            if (extension is null)
                continue;

            // For example " .PNG" becomes "png", and a blank entry becomes "" and is registered
            // under that key.
            extension = SanitiseExtension(extension);

            if (ExtensionToHandler.TryGetValue(extension, out var existingHandler))
            {
                Debug.LogError($"File extension {extension} is already handled by {existingHandler}" + 
                    $" so {handler} will be ignored");
                // Nulling the taken entry in the caller's array stops RemoveHandler from later
                // removing the other handler's mapping.
                extensions[i] = null;
                continue;
            }

            ExtensionToHandler.Add(extension, handler);
        }

        // Registering the same handler again replaces its stored array rather than adding to it.
        HandlerToExtensions[handler] = extensions;
    }

    private static string SanitiseExtension(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
            return "";

        extension = extension.Trim();
        extension = extension.ToLowerInvariant();
        if (extension.StartsWith('.'))
            extension = extension.Substring(1);

        return extension;
    }

    public void RemoveHandler(IFileDragAndDropHandler handler)
    {
        if (!HandlerToExtensions.Remove(handler, out var extensions))
            return;

        foreach (var extension in extensions)
        {
            if (extension is null)
                continue;

            // Stored entries are raw, so they are normalised again to find the keys added at
            // registration.
            ExtensionToHandler.Remove(SanitiseExtension(extension));
        }

        if (HandlerToExtensions.Count == 0)
        {
            UnityDragAndDropHook.OnDroppedFiles -= OnFilesDropped;
            UnityDragAndDropHook.UninstallHook();
        }
    }

    private void OnFilesDropped(List<string> filePaths, POINT screenPosition)
    {
        if (TryGetHandler(filePaths, out var handler, out var handlingFilePaths) == false)
            return;

        var popup = IPopupFactory<IUserInputView>.Create();
        popup.Title = handler.DisplayName;
        var question = handler.Question;

        if (string.IsNullOrEmpty(question) == false)
            popup.AddMultiLineTextField(question);

        // Only files whose extension matched the chosen handler are listed and passed on. Other
        // dropped files are left out without notice.
        popup.AddMultiLineTextField(ListFilePaths( handlingFilePaths));
        popup.AddButton(handler.Action, () => handler.HandleDroppedFiles(handlingFilePaths));
        popup.AddCancelButton();
        WindowFocusUtility.BringToFront();
    }

    /// <summary>
    /// Files with no registered extension are skipped. The first match fixes the handler, and a
    /// later file belonging to a different handler aborts the whole drop with a "Mixed File Types"
    /// popup. For example, dropping a.png, b.txt and c.PNG with only png registered yields that
    /// handler and [a.png, c.PNG].
    /// </summary>
    private bool TryGetHandler(List<string> filePaths, out IFileDragAndDropHandler handler, out List<string> handlingFilePaths)
    {
        handler = null;
        handlingFilePaths = null;

        foreach (var filePath in filePaths)
        {
            // Path.GetExtension returns ".ext", or "" for a file without one, so the result goes
            // through the same normalisation as registered extensions.
            var extension = Path.GetExtension(filePath);
            extension = SanitiseExtension(extension);

            if (ExtensionToHandler.TryGetValue(extension, out var tempHandler))
            {
                if (handler == null)
                {
                    handler = tempHandler;
                }
                else if (handler != tempHandler)
                {
                    var popup = IPopupFactory<IUserInputView>.Create();
                    popup.Title = "Mixed File Types";

                    popup.AddMultiLineTextField("Dropping files to be handled by different systems at the same time is not supported. " +
                        $"These files would have been handled by {handler.DisplayName} and {tempHandler.DisplayName}.");
                    popup.AddCancelButton();
                    WindowFocusUtility.BringToFront();
                    return false;
                }

                handlingFilePaths ??= new List<string>();
                handlingFilePaths.Add(filePath);
            }
        }

        if (handler == null)
        {
            var popup = IPopupFactory<IUserInputView>.Create();
            popup.Title = "Unsupported File Types";
            popup.AddMultiLineTextField("The dropped files are unsupported:\n" + ListFilePaths(filePaths));
            popup.AddCancelButton();
            WindowFocusUtility.BringToFront();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds one "- path" line per non-empty path, with backslashes turned into forward slashes.
    /// Lines are separated by line breaks with no trailing one, and the pooled builder goes back to
    /// the pool as it is converted.
    /// </summary>
    private static string ListFilePaths(List<string> filePaths)
    {
        var sb = ObjectPool.AcquireStringBuilder();
        foreach (var filePath in filePaths)
        {
            if (string.IsNullOrEmpty(filePath))
                continue;

            if (sb.Length > 0)
                sb.AppendLine();

            sb.Append("- ").Append(filePath.Replace('\\', '/'));
        }

        return ObjectPool.ReleaseToString(sb);
    }
}
