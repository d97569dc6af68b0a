/*
 * Opens the bug report page after copying the current log file's absolute path to the clipboard.
 * The address comes from the versioning service when it resolves with a non-empty URL, and from
 * the constant otherwise.
 */
using UnityEngine;

public sealed class BugReportButton : ButtonWrapper
{
    public const string BugReportFormURL = 
        "https://support.example/servicedesk/customer/portal/1351";

    [Inject] public readonly IModifierKeys ModifierKeys;

    protected override void OnClick()
    {
        OpenBugReportForm();
    }

    public static void OpenBugReportForm()
    {
        GUIUtility.systemCopyBuffer = FileLogHandler.AbsoluteCurrentLogFile;
        var url =
            Injector.TryResolve<IApplicationVersioning>()?
                .Value?.BugReportURL;
        if (string.IsNullOrEmpty(url))
            url = BugReportFormURL;

        Application.OpenURL(url);
    }
}
