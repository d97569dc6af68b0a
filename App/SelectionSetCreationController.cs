/*
 * Offers a "Create Selection Set from Sub-Selection" context action while a sub-selection exists,
 * and when run, stores the current sub-selection as a new set. The action is rebuilt and re-gated
 * each time the delayed sub-selection event fires. Creation sends the data through the data
 * controller and then opens the selection sets menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SelectionSetCreationController : ISelectionSetCreationController, IDisposable
{
	public readonly ISubSelection SubSelection;
	public readonly ISelectionContextActions ContextActions;
	public readonly ISelectionSetDataController DataController;
	
	private NamedAction _createSelectionSetAction;
	private int _lastCreationIndex;

	public SelectionSetCreationController(ISubSelection subSelection, ISelectionContextActions contextActions, ISelectionSetDataController dataController)
	{
		SubSelection = subSelection;
		ContextActions = contextActions;
		DataController = dataController;
		SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
	}

	public void Dispose()
	{
		SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
	}
	
	private void OnSubSelectionChanged(ObjectSubSelection subSelection)
	{
		CheckSelectionSetConditions();
	}
	
	private void CheckSelectionSetConditions()
	{
		_createSelectionSetAction = new NamedAction("Create Selection Set from Sub-Selection", CreateSelectionSet);
		FeatureEnforcer.Enforce(Features.SelectionSets, ref _createSelectionSetAction);
		ContextActions.AddOrRemove(SubSelection.HasSubSelection, _createSelectionSetAction);
	}
	
	public void CreateSelectionSet()
	{
		var modelIds = new Dictionary<string, List<int>>();
		int entityCount = 0;

		foreach (var subSelection in SubSelection)
		{
			// Runtime instance ids are converted to save ids keyed by the model GUID;
			// Dictionary.Add throws if two sub-selections share a target GUID.
			var set = subSelection.Target.ModelLinker.GetSaveInstanceIds(subSelection.RecursivelySelectedInstanceIDReadOnlyList);
			modelIds.Add(subSelection.Target.Data.GUID, set);
			// The count comes from mapping the save ids back to runtime ids, so it counts only the
			// entities that resolve at this moment.
			entityCount += subSelection.Target.ModelLinker.GetRuntimeInstanceIds(set).Count;
		}
		var guid = Guid.NewGuid().ToString();
		// _lastCreationIndex persists across calls and feeds MakeUniqueName, which checks against
		// the names of existing sets.
		var label = "Selection Set".MakeUniqueName(DataController.SelectionSets.Select(x => x.Name), ref _lastCreationIndex);
		DataController.Create(guid, modelIds, label, entityCount);
		
		SelectionSetsMenuController.Open();
	}
}
