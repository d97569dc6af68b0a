/*
 * One inspector row linking a task to the objects that refer to it, ordered by task name.
 */
using Deets;
using VALVIDEX.Controller;
using System;
using UnityEngine.Events;

public readonly struct TaskLinkData : IItemData, IComparable<TaskLinkData>
{
    public readonly ProgrammeTask Task;
    public readonly string Text;
    public readonly UnityAction SelectTask;
    public readonly UnityAction SelectLinkedObjects;

    public TaskLinkData(ProgrammeTask task, string linkCount, UnityAction selectTask, UnityAction selectLinkedObjects)
    {
        this.Task = task;
        Text = linkCount;
        SelectTask = selectTask;
        SelectLinkedObjects = selectLinkedObjects;
    }

    public EventfulField GetField()
    {
        // A null task is shown as "No Task"; the row label activates the task and the value button
        // runs SelectLinkedObjects.
        string name = Task != null ? Task.Name : "No Task";
        var value = new NamedAction(Text, SelectLinkedObjects);
        return EventfulField.Create(name, value, false, SelectTask, typeof(LabelledFieldView));
    }

    public int CompareTo(TaskLinkData other)
    {
        // Links without a task sort before all others, and two task-less links compare equal.
        if (Task == null)
        {
            if (other.Task != null)
            {
                return -1;
            }
            return 0;
        }
        else if (other.Task == null)
        {
            return 1;
        }
        return Task.Name.CompareTo(other.Task.Name);
    }
}
