/*
 * Inspector item that reports a caught exception. The panel is titled with the exception's type
 * name, uses the Exception priority, and shows two action buttons: one opens the log folder and
 * one opens the bug report form.
 */
using System;
using System.Collections.Generic;
using Deets;
using UnityEngine.Events;

public class InspectorExceptionData : IInspectorItemData
{
    public Exception Exception { get; set; }

    public string PanelName => Exception.GetType().Name;
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Exception;

    public IEnumerator<EventfulField> GetFields()
    {
        yield return EventfulField.Create(name: "See Log for details", value: new NamedAction("Open Log Folder",
                                                                                               OpenLogFolderButton.OpenLogFolder));

        yield return EventfulField.Create(name: "Bug Report Form", value: new NamedAction("Open in Browser",
                                                                                           BugReportButton.OpenBugReportForm));

    }
}
