/*
 * Per-task label state for a timeline row: name, task id, selection, expansion, child count,
 * colours and callbacks for click, rename, delete and expand. Cake rows without a current task use
 * IsBlank labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;

public class TaskTimelineLabel
{
    public Action OnClicked;
    public Action OnDoubleClicked;
    public Action OnDeleted;
    public Action<bool> OnExpanded;
    public Action<string> OnRenamed;
    public bool IsBlank;
    public bool IsRoot;
    public bool IsExpanded;
    public bool IsVBCreated;
    public bool IsSelected;
    public int ChildCount;
    public string LabelName;
    public string TaskId;
    public int ParentColourIndentLevel;
    public Color Color;
    public List<Color> ParentColours = new List<Color>();
}
