/*
 * Holds all prefab instances in an EventfulList and finds the instances of one definition.
 */
using System.Collections.Generic;

public interface IPrefabInstances
{
    public EventfulList<PrefabInstance> Prefabs { get; }

    public List<PrefabInstance> GetInstances(PrefabDefinition definition);
}
