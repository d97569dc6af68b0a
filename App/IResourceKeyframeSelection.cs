/*
 * A typed keyframe selection tied to one task assignment and item type. It is set by assignment,
 * type, date and selection mode, and supports lookup and date gathering.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

public interface IResourceKeyframeSelection : ITypedSelection<SelectableResourceKeyFrame>
{
    ResourceTaskAssignment Assignment { get; }
    ResourceKeyframeItemType Type { get; }

    void Set(
        ResourceTaskAssignment assignment,
        ResourceKeyframeItemType itemType,
        DateTime date,
        SelectionType selectionType);

    /// <summary>
    /// A match needs the assignment, the item type and the date together.
    /// </summary>
    bool Contains(
        ResourceTaskAssignment assignment,
        ResourceKeyframeItemType type,
        DateTime date);
    /// <summary>
    /// Fills the caller's list instead of returning a new one.
    /// </summary>
    void GatherDates(List<DateTime> dates);
}
