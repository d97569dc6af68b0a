/*
 * Plain data for resource timeline rows and items. A row keeps each bar both in the inherited bar
 * list and keyed by its assignment, and labels and bars carry click callbacks and display flags.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;

public class ResourceTimelineItem : TimelineItem<ResourceTimelineLabel, ResourceTimelineBar>
{
    public Dictionary<ResourceTaskAssignment, ResourceTimelineBar> AssignmentToBar = new Dictionary<ResourceTaskAssignment, ResourceTimelineBar>();

    public ResourceTimelineItem(ResourceTimelineLabel label, ResourceTimelineBar mobBar) : base(label, mobBar)
    {

    }
}

public class ResourceTimelineRows : TimelineRows<ResourceTimelineRow, ResourceTimelineBar>, IResourceTimelineRows
{

}


public class ResourceTimelineRow : TimelineRow<ResourceTimelineLabel, ResourceTimelineBar, ResourceTimelineRow>
{
    public Dictionary<ResourceTaskAssignment, ResourceTimelineBar> AssignmentToBar = new Dictionary<ResourceTaskAssignment, ResourceTimelineBar>();
    /// <summary>
    /// Dictionary.Add throws when the assignment is already present.
    /// </summary>
    public void Add(ResourceTaskAssignment assignment, ResourceTimelineBar bar)
    {
        Bars.Add(bar);
        AssignmentToBar.Add(assignment, bar);
    }
}

public class ResourceTimelineLabel
{
    public Action OnClicked;
    public Action OnDoubleClicked;
    public bool IsBlank;
    public bool IsSelected;
    public string LabelName;
}

public class ResourceTimelineBar
{
    public Action OnClicked;
    public Action OnDoubleClicked;
    public Action<RectTransform, bool> OnShowPopup;
    public bool IsWBS;
    public bool IsCurrent;
    public bool IsSelected;
    public bool IsMob;
    public bool IsParent;
    public Range<double> Area;

    public Color CurrentColor;
    public Color NonCurrentColor;
    /// <summary>
    /// Returns CurrentColor while IsCurrent is true, and NonCurrentColor otherwise.
    /// </summary>
    public Color Color => IsCurrent ? CurrentColor : NonCurrentColor;
}
