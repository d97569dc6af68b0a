/*
 * Holds plain per-bar state that rows and views read: row placement, selection flags, normalized
 * and task ranges, colours, and callbacks for clicks, popups, moves and sub-task creation.
 */
using System;
using TMPro;
using UnityEngine;

public class TaskTimelineBar
{

    public int RowIndex;
    public bool IsWBS;
    public bool IsSelectable;
    public bool IsCurrent;
    public bool IsSelected;
    public bool IsEditable;
    public bool IsParent;
    public Range<double> NormalizedTrimmingBounds;
    public Range<double> NormalizedBounds;
    public Range<double> TaskRange;
    public Action OnClicked;
    public Action OnDoubleClicked;
    public Action<RectTransform, bool> OnShowPopup;
    public Action<DateTime, DateTime, bool> OnTaskMoved;
    public Action<DateTime, DateTime> OnSubTaskCreated;
    public Color CurrentColor;
    public Color NonCurrentColor;
    /// <summary>
    /// NonCurrentColor is used only for a selectable bar that is not current; a non-selectable bar
    /// always shows CurrentColor.
    /// </summary>
    public Color Color => !IsCurrent && IsSelectable ? NonCurrentColor : CurrentColor;
}
