/*
 * A list of task links that the inspector shows as the "Tasks" panel, one field per link in list
 * order.
 */
using Deets;
using System.Collections.Generic;

public class TaskLinkList : List<TaskLinkData>, IInspectorItemData
{
    public string PanelName => "Tasks";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Tasks;

    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var taskLinkData in this)
        {
            yield return taskLinkData.GetField();
        }
    }
}
