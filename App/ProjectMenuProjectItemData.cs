/*
 * Plain state and callbacks for one project row, read by ProjectMenuProjectItem.Set and its toggle
 * handlers.
 */
using System;

public class ProjectMenuProjectItemData
{
    public bool isDeleted;
    public bool isSelected;
    public bool isArchiveSelected;
    public bool isNewerVersion;
    public string projectName;
    public DateTime lastAccessDate;
    public Action<bool> onArchiveSelected;
    public Action onSelected;
}
