/*
 * Fills a prefab definition store from event sourcing: on construction it registers handlers for
 * prefab create and delete events, then replays the current events for the "prefab-def" object
 * type so existing prefabs arrive through the same handlers. Dispose unregisters both handlers.
 * Creation wraps the event data in a new definition and adds it to the list; deletion finds it by
 * the event's object ID.
 */
using System;

public class PrefabDefinitionsController : IDisposable
{
    public readonly IPrefabDefinitions PrefabDefinitions;
    public readonly IEventSourcingApi EventSourcingApi;

    public PrefabDefinitionsController(IPrefabDefinitions prefabDefinitions, IEventSourcingApi eventSourcingApi)
    {
        PrefabDefinitions = prefabDefinitions;
        EventSourcingApi = eventSourcingApi;

        EventSourcingApi.Callbacks.Add<PrefabDefinitionCreateData>(OnPrefabDefinitionCreated);
        EventSourcingApi.Callbacks.Add<PrefabDefinitionDeleteData>(OnPrefabDefinitionDeleted);

        // Replay runs after registration, so replayed events reach both handlers.
        EventSourcingApi.PlayCurrentForObjectType("prefab-def");
    }

    public void Dispose()
    {
        EventSourcingApi.Callbacks.Remove<PrefabDefinitionCreateData>();
        EventSourcingApi.Callbacks.Remove<PrefabDefinitionDeleteData>();
    }

    void OnPrefabDefinitionCreated(IEvent<PrefabDefinitionCreateData> iEvent)
    {
        var data = iEvent.Data;
        PrefabDefinitions.Prefabs.Add(new PrefabDefinition(data));
    }

    void OnPrefabDefinitionDeleted(IEvent<PrefabDefinitionDeleteData> iEvent)
    {
        // A delete event whose Deleted flag is false changes nothing.
        if (iEvent.Data.Deleted == false)
            return;

        var removeGuid = iEvent.ObjectId;

        for (int i = PrefabDefinitions.Prefabs.Count - 1; i >= 0; i--)
        {
            var prefab = PrefabDefinitions.Prefabs[i];
            if (prefab.Guid == removeGuid)
            {
                // Remove is called before RemoveAt, so OnRemoved subscribers still see the prefab
                // in the list; the loop stops after the first match.
                prefab.Remove();
                PrefabDefinitions.Prefabs.RemoveAt(i);
                break;
            }
        }
    }
}
