/*
 * Mirrors prefab project objects into the shared PrefabInstances list. Initialize subscribes to
 * the creation and removal events. It then adds every object already present that is not marked
 * removed, through the same creation handler.
 */
using System;
using Zenject;

public class PrefabInstancesController : IInitializable, Zenject.IInitializable, IDisposable
{
	public readonly IPrefabInstances PrefabInstances;
	public readonly IPrefabDefinitions PrefabDefinitions;
	public readonly IProjectObjectDataController ProjectObjectDataController;

	public PrefabInstancesController(PrefabInstances prefabInstances, IPrefabDefinitions prefabDefinitions, IProjectObjectDataController projectObjectDataController)
	{
		PrefabInstances = prefabInstances;
		PrefabDefinitions = prefabDefinitions;
		ProjectObjectDataController = projectObjectDataController;
	}

	public void Initialize()
	{
		ProjectObjectDataController.OnProjectObjectCreated += OnProjectObjectCreated;
		ProjectObjectDataController.OnProjectObjectRemoved += OnProjectObjectRemoved;
		LoadProjectObjects();
	}
	/// <summary>
	/// Dispose only unsubscribes; the instances already in the list stay there.
	/// </summary>
	public void Dispose()
	{
		ProjectObjectDataController.OnProjectObjectCreated -= OnProjectObjectCreated;
		ProjectObjectDataController.OnProjectObjectRemoved -= OnProjectObjectRemoved;
	}
	public void LoadProjectObjects()
	{
		foreach (var projectObjectData in ProjectObjectDataController.ProjectObjects.Values)
		{
			// Objects flagged as Removed are skipped so they never become instances.
			if (projectObjectData.Removed)
				continue;
			OnProjectObjectCreated(projectObjectData);
		}
	}

	private void OnProjectObjectCreated(ProjectObjectData projectObjectData)
	{
		if (projectObjectData is ProjectObjectDataPrefab data)
		{
			// A missing definition is not treated as an error here; the instance is added with a
			// null Definition.
			PrefabDefinitions.TryGetDefinition(data.DefinitionGUID, out var definition);
			PrefabInstances.Prefabs.Add(new PrefabInstance(data, definition));
		}
	}
	private void OnProjectObjectRemoved(ProjectObjectData projectObjectData)
	{
		if (projectObjectData is ProjectObjectDataPrefab data)
		{
			var collection = PrefabInstances.Prefabs;

			for (int i = 0; i < collection.Count; i++)
			{
				// Entries are matched by reference to the data object, and only the first match is
				// removed.
				if (collection[i].Data == data)
				{
					collection.RemoveAt(i);
					return;
				}
			}
		}
	}
}
