/*
 * Turns event-sourcing events for the current project into history records, keeps every record in
 * arrival order and announces each one through OnHistoryCreate. Events received earlier are
 * replayed from the constructor after the live subscription is made. These replayed records reach
 * the list before any outside handler can subscribe to the instance.
 */
using System;
using System.Collections.Generic;
using Lorsania;

public class HistoryDataController : IHistoryDataController, IDisposable
{
    public event Action<HistoryData> OnHistoryCreate = _ => { };
    public List<HistoryData> HistoryDataList { get; } = new();

    public readonly IProjectController ProjectController;
    public readonly IEventSourcingApi EventSourcingApi;

    public HistoryDataController(IProjectController projectController,IEventSourcingApi eventSourcingApi)
    {
        ProjectController = projectController;
        EventSourcingApi = eventSourcingApi;

        EventSourcingApi.OnEventReceived += OnEventReceived;

        var eventList = EventSourcingApi.GetReceivedEventsForProjectObjectType(ProjectController.ProjectDataGuid,"object");

        for (int i = 0; i < eventList.Count; i++)
        {
            OnEventReceived(eventList[i]);
        }
    }

    public void Dispose()
    {
        EventSourcingApi.OnEventReceived -= OnEventReceived;
    }

    void OnEventReceived(IEvent eventReceived)
    {
        if (eventReceived.ProjectId != ProjectController.ProjectDataGuid)
            return;

        // Only events whose project matches the current project and whose object type is "object"
        // become records.
        if (eventReceived.ObjectType != "object")
            return;

        // The event's object id fills both GUID and ObjectId, its key becomes EventPath and its
        // timestamp becomes DateAndTime.
        HistoryCreate(new HistoryData(eventReceived.ObjectId, eventReceived.ProjectId, eventReceived.ObjectType, eventReceived.ObjectId, eventReceived.Key, eventReceived.User, eventReceived.Timestamp));
    }

    void HistoryCreate(HistoryData historyData)
    {
        HistoryDataList.Add(historyData);
        OnHistoryCreate(historyData);
    }
}
