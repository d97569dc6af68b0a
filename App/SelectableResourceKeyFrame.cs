/*
 * Immutable selection entry for a resource keyframe, identified by its task assignment, date-time
 * and item type; its name comes from the assignment and its type label is fixed.
 */
using VALVIDEX.Controller;
using System;

public class SelectableResourceKeyFrame : ISelectable
{
    public readonly ResourceTaskAssignment Assignment;

    public readonly DateTime DateTime;

    public readonly ResourceKeyframeItemType ItemType;

    public string SelectableName => Assignment.SelectableName;

    public string SelectableType => "Resource Keyframe";

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectableResourceKeyFrame"/> class.
    /// </summary>
    public SelectableResourceKeyFrame(ResourceTaskAssignment assignment, DateTime dateTime, ResourceKeyframeItemType itemType)
    {
        Assignment = assignment;
        DateTime = dateTime;
        ItemType = itemType;
    }

    public override string ToString()
    {
        // Combines all three fields into one readable line, with the item type first.
        return $"{ItemType} at {DateTime} in {Assignment}";
    }
}
