/*
 * Before the camera focuses, moves the project timeline into the last selected resource task's
 * dates so that its objects are present when the selection bounds are read. The constructor
 * registers this step with the focus camera, and Dispose removes it again.
 */
using System;
using System.Collections;

public class FocusResourceTask : IDisposable
{
    public readonly IFocusCamera FocusCamera;
    public readonly ILastSelectedResourceTaskAssignment Selection;
    public readonly IProjectTimeline ProjectTimeline;

    public FocusResourceTask(IFocusCamera focusCamera, ILastSelectedResourceTaskAssignment selection, IProjectTimeline projectTimeline)
    {
        FocusCamera = focusCamera;
        ProjectTimeline = projectTimeline;
        Selection = selection;

        // Removal in Dispose works because two delegates built from the same method on the same
        // instance compare equal.
        FocusCamera.AddBeforeFocus(FocusSelectedResourceTask);
    }

    public void Dispose()
    {
        FocusCamera.RemoveBeforeFocus(FocusSelectedResourceTask);
    }

    /// <summary>
    /// Moves the timeline into the selected task's dates before focusing, so that its objects are shown.
    /// </summary>
    private IEnumerator FocusSelectedResourceTask()
    {
        if (Selection.Value == null || !Selection.IsSourceSelected)
        {
            yield break;
        }

        var assignment = Selection.Value;

        if (assignment.DoDatesContain((DateTime)ProjectTimeline.CurrentDateTime, false))
        {
            yield break;
        }

        if (ProjectTimeline.ClampCurrentDateTime(assignment, 0))
        {
            yield return null;
        }
    }
}
