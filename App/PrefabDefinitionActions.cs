/*
 * Keeps a Delete Prefab context action registered only while TryGetDefinition finds a prefab
 * definition in the selection, and routes that action to the delete controller. The constructor
 * syncs once, then again on every selection change until Dispose unsubscribes.
 */
using System;
using UnityEngine.Events;

public class PrefabDefinitionActions : IDisposable
{
	public readonly IResourcePrefabDeleteController DeleteController;
	public readonly ISelectionContextActions ContextActions;
	public readonly IResourceDataSelection Selection;

	private NamedAction _deletePrefabAction;

	public PrefabDefinitionActions(IResourcePrefabDeleteController deleteController, ISelectionContextActions contextActions, IResourceDataSelection selection)
	{
		DeleteController = deleteController;
		ContextActions = contextActions;
		Selection = selection;
		
		Selection.OnCollectionModified += OnSelectionChanged;
		OnSelectionChanged();
	}

	public void Dispose()
	{
		Selection.OnCollectionModified -= OnSelectionChanged;
	}

	private void OnSelectionChanged()
	{
		_deletePrefabAction = new NamedAction("Delete Prefab", new UnityAction(DeletePrefab));
		// The action is passed by reference, so the feature check may change which action ends up
		// registered.
		FeatureEnforcer.Enforce(Features.ProjectResources, ref _deletePrefabAction);

		ContextActions.AddOrRemove(TryGetDefinition(out _), _deletePrefabAction);
	}
	private void DeletePrefab()
	{
		if (TryGetDefinition(out var definition))
			DeleteController.RequestDelete(definition);
	}

	private bool TryGetDefinition(out PrefabDefinition prefabDefinition)
	{
		// Fails unless ContainsEntireSelection holds and TryGetOnlyOne yields an item that is a
		// PrefabDefinition.
		if (Selection.ContainsEntireSelection && Selection.TryGetOnlyOne(out var data) && data is PrefabDefinition definition)
		{
			prefabDefinition = definition;
			return true;
		}

		prefabDefinition = null;
		return false;
	}
}
