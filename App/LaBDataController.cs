/*
 * Keeps the latest project and instrument activation records, keyed by object id, and fills these
 * maps only from event-sourcing callbacks. The constructor registers both handlers before
 * replaying the current events of the LaB type, so existing records can reach the handlers. The
 * setters do not write the maps; they only send events. Dispose removes both callbacks.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Handles event sourcing and current record maintenance of static LaB data.
/// </summary>
public class LaBDataController : ILaBDataController, IDisposable {
    IReadOnlyDictionary<string, LaBProjectData> ILaBDataController.IdToProjectData => IdToProjectData;
    IReadOnlyDictionary<string, LaBInstrumentData> ILaBDataController.IdToInstrumentData => IdToInstrumentData;

    public IEventSourcingApi EventSourcing { get; }

    /// <summary>
    /// Starting with an empty handler means Invoke never meets a null delegate, even when nothing
    /// has subscribed.
    /// </summary>
    public event Action<LaBProjectData> OnProjectActive = _ => { };
    public event Action<LaBInstrumentData> OnInstrumentActive = _ => { };

    private readonly Dictionary<string, LaBProjectData> IdToProjectData = new();
    private readonly Dictionary<string, LaBInstrumentData> IdToInstrumentData = new();

    public LaBDataController(IEventSourcingApi eventSourcing) {
        EventSourcing = eventSourcing;

        // Setup callbacks
        EventSourcing.Callbacks.Add<LaBProjectData>(HandleLaBProject);
        EventSourcing.Callbacks.Add<LaBInstrumentData>(HandleLaBInstrument);

        // Prime event sourcing
        EventSourcing.PlayCurrentForObjectType(LaBEventData.Type);
    }

    public void Dispose() {
        EventSourcing.Callbacks.Remove<LaBProjectData>();
        EventSourcing.Callbacks.Remove<LaBInstrumentData>();
    }

    /// <summary>
    /// Sets the given project as active or inactive.
    /// </summary>
    public void SetProjectActive(long tenantId, long projectId, bool isActive) {
        LaBProjectData eventData = new() {
            TenantId = tenantId,
            ProjectId = projectId,
            IsActive = isActive
        };
        // The local map is not changed here; it changes only when HandleLaBProject receives an
        // event.
        EventSourcing.SendEvent(eventData.ObjectId, eventData);
    }

    /// <summary>
    /// Sets the given instrument as active or inactive.
    /// </summary>
    public void SetInstrumentActive(long tenantId, long projectId, long instrumentId, bool isActive) {
        LaBInstrumentData eventData = new() {
            TenantId = tenantId,
            ProjectId = projectId,
            InstrumentId = instrumentId,
            IsActive = isActive
        };
        EventSourcing.SendEvent(eventData.ObjectId, eventData);
    }

    private void HandleLaBProject(IEvent<LaBProjectData> iEvent) {
        LaBProjectData projectData = iEvent.Data;
        // Subscribers run before the map is updated, so during the event the dictionary still
        // holds the previous record for this id, or none.
        OnProjectActive.Invoke(projectData);
        IdToProjectData[projectData.ObjectId] = projectData;
    }

    private void HandleLaBInstrument(IEvent<LaBInstrumentData> iEvent) {
        LaBInstrumentData instrumentData = iEvent.Data;
        OnInstrumentActive.Invoke(instrumentData);
        IdToInstrumentData[instrumentData.ObjectId] = instrumentData;
    }
}
