/*
 * Shows or hides one shared timeline popup for task and resource rows. The constructor subscribes
 * to the two popup events of the row collection, and Dispose removes exactly those subscriptions.
 * A handler called with isOn true fills the popup with a title, a subtitle, date text and a
 * colour, anchored at the given RectTransform. A handler called with isOn false hides the popup.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using UnityEngine;

public class ResourceTimelineItemEventController : IDisposable
{
    #region DisposeConditions

    public readonly IResourceTimelineItems ResourceTimelineItems;

    public readonly ITimelinePopup TimelinePopup;

    #endregion

    public ResourceTimelineItemEventController(
        IResourceTimelineItems resourceTimelineItems,
        ITimelinePopup timelinePopup)
    {
        ResourceTimelineItems = resourceTimelineItems;
        TimelinePopup = timelinePopup;

        ResourceTimelineItems.OnShowTaskPopup += ShowTaskPopup;
        ResourceTimelineItems.OnShowResourcePopup += ShowResourcePopup;
    }

    #region IDisposable

    public void Dispose()
    {
        ResourceTimelineItems.OnShowTaskPopup -= ShowTaskPopup;
        ResourceTimelineItems.OnShowResourcePopup -= ShowResourcePopup;
    }

    #endregion

    private void ShowTaskPopup(ProgrammeTask task, RectTransform rectTransform, bool isOn)
    {
        if (isOn)
        {
            TimelinePopup.Show(task.Name, task.UniqueTaskId, GetDisplayInfo(task), VALVIDEX.Controller.Unity.Colour(task), rectTransform);
        }
        else
        {
            TimelinePopup.Hide();
        }
    }

    private void ShowResourcePopup(ProgrammeResource resource, RectTransform rectTransform, bool isOn)
    {
        if (isOn)
        {
            TimelinePopup.Show(resource.Name, resource.Discipline, GetDisplayInfo(resource), ColourHelper.DarkColour, rectTransform);
        }
        else
        {
            TimelinePopup.Hide();
        }
    }
    
    private static string GetDisplayInfo(ProgrammeTask task)
    {
        // "d" is the short date format. A missing start or finish gives an empty string, so two
        // null dates give " - " followed by a newline and the duration text.
        return $"{task.StartDateTime?.ToString("d")} - {task.FinishDateTime?.ToString("d")}\n{task.DurationText}";
    }

    private static string GetDisplayInfo(ProgrammeResource resource)
    {
        resource.GetDateBounds(out var start, out var finish);

        // "g" adds a short time to the date, which resource popups show and task popups do not.
        return $"{start:g} - {finish:g}";
    }
}
