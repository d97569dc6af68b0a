/*
 * Holds a keyframe selection that is limited to one assignment and one item type at a time, and
 * supports single, add, remove and shift-range selection by date. OnSelect drops the other items
 * when a keyframe from another assignment or type is selected, and clears everything for any other
 * kind of selectable. Each call to Set records its date as the anchor for the next shift range.
 * After items are removed, a deferred check resets the assignment, type and anchor once the
 * selection is empty.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

public class ResourceKeyframeSelection : TypedSelection<SelectableResourceKeyFrame>, IResourceKeyframeSelection
{
    public ResourceTaskAssignment Assignment { get; private set; }
    public ResourceKeyframeItemType Type { get; private set; }

    /// <summary>
    /// The anchor date for shift selection; MinValue means no anchor has been set.
    /// </summary>
    private DateTime _previousSelectedDate = DateTime.MinValue;

    public ResourceKeyframeSelection(ISelection selection) : base(selection)
    {
        OnItemRemoved += OnDeselect;
    }
    
    protected override void OnSelect(ISelectable selectable)
    {
        base.OnSelect(selectable);

        if (selectable is SelectableResourceKeyFrame keyframe)
        {
            // Clear selection when assignment/ type changes.
            if (Assignment != keyframe.Assignment || Type != keyframe.ItemType)
            {
                // Keeps only the newly selected item, so the selection never mixes assignments or
                // types.
                RemoveWhere(item => item != selectable);
            }

            Assignment = keyframe.Assignment;
            Type = keyframe.ItemType;
        }
        else
        {
            // Selecting anything that is not a resource keyframe empties this typed selection.
            Clear();
        }
    }

    private void OnDeselect(SelectableResourceKeyFrame keyframe)
    {
        // The reset is deferred, so if new items are selected before it runs, Count is no longer
        // zero and the current assignment and type are kept.
        DelayCall.AddUnique(ClearIfEmpty);
    }

    private void ClearIfEmpty()
    {
        if (Count == 0)
        {
            Assignment = null;
            Type = ResourceKeyframeItemType.None;
            _previousSelectedDate = DateTime.MinValue;
        }
    }

    public void Set(ResourceTaskAssignment assignment, ResourceKeyframeItemType itemType, DateTime date, SelectionType selectionType)
    {
        var previousSelect = _previousSelectedDate;
        // The anchor moves on every call, including Remove and Unshift, so the next shift range
        // starts from this date.
        _previousSelectedDate = date;
        
        if (selectionType == SelectionType.Shift)
        {
            // A shift with no anchor, or on a different assignment or type than the current one,
            // falls back to a single selection.
            if (previousSelect == DateTime.MinValue || assignment != Assignment || itemType != Type)
            {
                selectionType = SelectionType.Single;
            }
        }
        
        switch (selectionType)
        {
            case SelectionType.Add:
                // Adding a date that is already selected does nothing; otherwise the default
                // branch builds the keyframe and passes it to ApplySelection with the Add type
                // still set.
                if (Get(assignment, itemType, date) == null)
                    goto default;
                break;
            
            case SelectionType.Shift:
                SetRange(assignment, itemType, previousSelect, date, true);
                break;
            
            case SelectionType.Unshift:
                SetRange(assignment, itemType, previousSelect, date, false);
                break;
            
            case SelectionType.Remove:
                var item = Get(assignment, itemType, date);
                // An unselected date falls through to the default branch, which builds a keyframe
                // and passes it to ApplySelection with the Remove type.
                if (item == null)
                    goto default;
                
                Remove(item);
                break;
            
            case SelectionType.Single:
            default:
                var keyframe = new SelectableResourceKeyFrame(assignment, date, itemType);
                this.ApplySelection(selectionType, keyframe);
                break;
        }
    }

    private void SetRange(ResourceTaskAssignment assignment, ResourceKeyframeItemType itemType, DateTime fromDate, DateTime toDate, bool select)
    {
        // The dates are ordered so a range works whether the shift went forward or backward in
        // time.
        var firstDate = fromDate < toDate ? fromDate : toDate;
        var lastDate = fromDate < toDate ? toDate : fromDate;
        foreach (var instance in assignment.Instances)
        {
            var keyframes = instance.KeyFrames;
            if (null == keyframes || keyframes.Count <= 0)
                continue;

            // For example, with keyframes on days 1, 3 and 5 and a range of days 2–5, this returns
            // index 0 (day 1); because day 1 is before day 2 the start becomes index 1, and the
            // end index is 2, so days 3 and 5 are changed.
            var firstIndex = keyframes.IndexAtOrBefore(firstDate);
            // A negative result means every keyframe lies after firstDate, so the range starts at
            // the first keyframe.
            if (firstIndex < 0)
                firstIndex = 0;
            
            if (keyframes[firstIndex].DateTime < firstDate)
                firstIndex++;
            
            var lastIndex = keyframes.IndexAtOrBefore(lastDate);
            // If no keyframe falls between firstDate and lastDate, this instance has nothing to
            // change.
            if (lastIndex < firstIndex)
                continue;

            for (var i = firstIndex; i <= lastIndex; i++)
            {
                if (select)
                {
                    var keyframe = new SelectableResourceKeyFrame(assignment, keyframes[i].DateTime, itemType);
                    Add(keyframe);
                }
                else
                {
                    var item = Get(assignment, itemType, keyframes[i].DateTime);
                    if (item != null)
                        Remove(item);
                }
            }
        }
    }

    /// <summary>
    /// Returns null whenever the assignment differs from the current one, because only that
    /// assignment's keyframes can be in the selection.
    /// </summary>
    public SelectableResourceKeyFrame Get(ResourceTaskAssignment assignment, ResourceKeyframeItemType itemType, DateTime date)
    {
        if (Assignment != assignment)
            return null;
        
        foreach (var keyframe in this)
        {
            if (keyframe.ItemType == itemType && keyframe.DateTime == date)
                return keyframe;
        }

        return null;
    }

    public bool Contains(ResourceTaskAssignment assignment, ResourceKeyframeItemType type, DateTime date)
    {
        return null != Get(assignment, type, date);
    }

    /// <summary>
    /// Appends to the caller's list without clearing it first.
    /// </summary>
    public void GatherDates(List<DateTime> dates)
    {
        foreach (var keyframe in this)
        {
            dates.Add(keyframe.DateTime);
        }
    }
}
