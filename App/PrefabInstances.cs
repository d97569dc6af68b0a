/*
 * Holds the observable list of prefab instances and returns a new list of those whose Definition
 * equals the given one.
 */
using System.Collections.Generic;

public class PrefabInstances : IPrefabInstances
{
	public EventfulList<PrefabInstance> Prefabs { get; } = new EventfulList<PrefabInstance>();

	public List<PrefabInstance> GetInstances(PrefabDefinition definition)
	{
		var instances = new List<PrefabInstance>();
		foreach (var prefab in Prefabs)
		{
			if (prefab.Definition == definition)
				instances.Add(prefab);
		}
		return instances;
	}
}
