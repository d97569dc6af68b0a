/*
 * Connects the event-sourcing API to the in-memory visualisation store. Set and Delete do not
 * touch the store; they only send events, and the store changes when the registered callbacks
 * receive Set or Delete events. The constructor subscribes to programme removal and both event
 * callbacks, then replays current visualisation events so the store is filled on creation. Dispose
 * undoes the subscriptions, and removing a programme clears the store.
 */
using System;
using VALVIDEX.Controller;

public class BimLinkVisualisationController : IDisposable, IBimLinkVisualisationController
{
    public readonly IBimLinkVisualisations BimLinkVisualisations;
    public readonly IProgrammeDataEventController ProgrammeEvents;
    public readonly IEventSourcingApi EventSourcingApi;

    public BimLinkVisualisationController(IBimLinkVisualisations bimLinkVisualisations, IProgrammeDataEventController programmeEvents, IEventSourcingApi eventSourcingApi)
    {
        BimLinkVisualisations = bimLinkVisualisations;
        ProgrammeEvents = programmeEvents;
        EventSourcingApi = eventSourcingApi;
        
        ProgrammeEvents.OnProgrammeRemoved += OnProgrammeRemoved;

        EventSourcingApi.Callbacks.Add<BimLinkVisualisationSetData>(OnSetEvent);
        EventSourcingApi.Callbacks.Add<BimLinkVisualisationDeleteData>(OnDeleteEvent);
        // Runs after both callbacks are registered, so the replayed Set and Delete events reach
        // OnSetEvent and OnDeleteEvent.
        EventSourcingApi.PlayCurrentForObjectType(BimLinkVisualisationEventData.Type);
    }

    public void Dispose()
    {
        ProgrammeEvents.OnProgrammeRemoved -= OnProgrammeRemoved;
        EventSourcingApi.Callbacks.Remove<BimLinkVisualisationSetData>();
        EventSourcingApi.Callbacks.Remove<BimLinkVisualisationDeleteData>();
    }

    private void OnProgrammeRemoved(Programme programme, bool isProgrammeRefresh)
    {
        BimLinkVisualisations.Clear();
    }
    
    private void OnSetEvent(IEvent<BimLinkVisualisationSetData> iEvent)
    {
        BimLinkVisualisations.Set(iEvent.Data);
    }
    
    public void Set(BimLinkVisualisationSetData data)
    {
        // The store is not updated here; it changes only when OnSetEvent receives the event.
        EventSourcingApi.SendEvent($"thisGetsIgnored", data, null, null);
    }

    private void OnDeleteEvent(IEvent<BimLinkVisualisationDeleteData> iEvent)
    { 
        BimLinkVisualisations.Delete(iEvent.Data.TaskId);
    }
    
    public void Delete(BimLinkVisualisationDeleteData data)
    {
        EventSourcingApi.SendEvent($"thisGetsIgnored", data, null, null);
    }
}
