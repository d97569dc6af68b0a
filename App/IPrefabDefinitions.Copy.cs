/*
 * Declares a source of prefab definitions: an observable list plus a lookup by guid that reports
 * success as a bool.
 */
using UnityEngine;

public interface IPrefabDefinitions
{
    EventfulList<PrefabDefinition> Prefabs { get; }

    bool TryGetDefinition(string guid, out PrefabDefinition definition);
}
