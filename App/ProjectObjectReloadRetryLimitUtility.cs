/*
 * Splits project objects into ones that may still be reloaded and ones whose RetryLimitExceeded
 * flag is set, then builds one popup listing each group by file name. The reloadable group gets a
 * Reload button that passes exactly that list to the caller's callback, and the blocked group gets
 * a button that opens an external documentation page. Nothing is reloaded here; the caller acts
 * only when the Reload button fires.
 */
using System.Collections.Generic;
using UnityEngine;
using Popups = IPopupFactory<IUserInputView>;

/// <summary>
/// Shared helper for showing retry-limit dialogs with Reload and Documentation buttons.
/// </summary>
public static class ProjectObjectReloadRetryLimitUtility
{
    private static readonly string DocumentationUrl = "https://docs.example/articles/working-with-complex-bim-files";

    /// <summary>
    /// Null entries are skipped, and each non-null entry lands in exactly one of the two output
    /// collections, which are appended to rather than cleared.
    /// </summary>
    private static void SeparateReloadableAndBlocked(IEnumerable<ProjectObjectData> projectObjectDatas, ICollection<ProjectObjectData> reloadableProjectObjects, ICollection<ProjectObjectData> blockedProjectObjects)
    {
        foreach (var projectObjectData in projectObjectDatas)
        {
            if (projectObjectData == null)
                continue;
            if (projectObjectData.RetryLimitExceeded)
            {
                blockedProjectObjects.Add(projectObjectData);
                continue;
            }
            reloadableProjectObjects.Add(projectObjectData);
        }
    }

    /// <summary>
    /// Shows a single unified dialog with sections: reloadable BIMs (with Reload button), blocked BIMs (with Documentation button).
    /// Reload requires user confirmation; only reloadable BIMs are retried. Blocked BIMs get a link to troubleshooting docs.
    /// </summary>
    public static void ShowUnifiedReloadDialog(IEnumerable<ProjectObjectData> projectObjectDatas, System.Action<IEnumerable<ProjectObjectData>> onReloadConfirmed)
    {
        var reloadable = new List<ProjectObjectData>();
        var blocked = new List<ProjectObjectData>();
        SeparateReloadableAndBlocked(projectObjectDatas, reloadable, blocked);

        var dialog = Popups.Create();
        dialog.Title = "Reload BIM Selection";

        if (reloadable.Count > 0)
        {
            // Each builder comes from the pool and is handed back by ReleaseToString, so it must
            // not be touched after that call.
            var sb = ObjectPool.AcquireStringBuilder();
            foreach (var projectObjectData in reloadable)
            {
                sb.AppendLine("- " + projectObjectData.ModelFileName.ExtensionlessVersionless);
            }
            dialog.AddMultiLineTextField("These BIMs will be reloaded").Set(ObjectPool.ReleaseToString(sb));
            // The lambda captures the reloadable list, so the callback receives only entries whose
            // retry limit was not exceeded; a null callback makes the button do nothing.
            dialog.AddButton("Reload", () => onReloadConfirmed?.Invoke(reloadable), false, false, true);
        }

        if (blocked.Count > 0)
        {
            var sb = ObjectPool.AcquireStringBuilder();
            foreach (var projectObjectData in blocked)
            {
                sb.AppendLine("- " + projectObjectData.ModelFileName.ExtensionlessVersionless);
            }
            dialog.AddMultiLineTextField("These BIMs failed to convert after multiple retry attempts and cannot be reloaded").Set(ObjectPool.ReleaseToString(sb));
            dialog.AddButton("Open Documentation", () => Application.OpenURL(DocumentationUrl), false, true, true);
        }

        // Cancel is added unconditionally, so an empty or all-null input still yields a popup with
        // only a title and Cancel.
        dialog.AddCancelButton("Cancel", null);
    }
}
