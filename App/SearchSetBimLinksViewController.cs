/*
 * Drives editing of a task's search-set BIM links: the view's add button opens a search-set editor
 * tab on the sub-selected or linked model, matching instances are added to the sub-selection, and
 * apply or delete records an undo/redo step that assigns new or previous links to the task through
 * the data controller. Selection, sub-selection and editor-change events close the editor, or ask
 * first when there are unsaved changes; _viewActive and _warningActive gate these reactions, and
 * only one confirmation popup is open at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;

public class SearchSetBimLinksViewController : BimLinksViewController
{
	private ProgrammeTask _task;
	private IProjectObject _projectObject;
	private TaskIfcBehaviourType _behaviourType;
	/// <summary>
	/// _behaviourType follows the editor's choice, while this holds the value editing began with,
	/// so comparing them tells whether the behaviour changed.
	/// </summary>
	private TaskIfcBehaviourType _currentBehaviourType;

	/// <summary>
	/// True from CreateSearchSet or EditSearchSet until Cancel; while false, sub-selection loss and
	/// editor changes do nothing.
	/// </summary>
	private bool _viewActive;
	/// <summary>
	/// Set while a confirmation popup is open; it blocks further popups and sub-selection reactions
	/// until an accept or cancel path clears it.
	/// </summary>
	private bool _warningActive;

	public readonly IProgrammeLinksEditReadyController EditReadyController;
	public readonly ISelection Selection;
	public readonly ISubSelection SubSelection;
	public readonly IProgrammeDataController DataController;
	public readonly IProjectObjectManager ProjectObjectManager;
	public readonly IUndoRedo UndoRedo;

	public PropertySearchSet CurrentPropertySearchSet { get; private set; }

	/// <summary>
	/// Instance IDs matched by the current search set; UpdateSearchSet refills it and Cancel clears
	/// it.
	/// </summary>
	public HashSet<int> CurrentInstanceIds { get; } = new();
	/// <summary>
	/// Links being edited, or null when creating a new set; passed as the previous links to the
	/// undo step.
	/// </summary>
	private TaskSearchSetBimLinks _currentTaskSearchSetBimLinks;

	private ISearchSetEditor _searchSetEditor;

	public ISearchSetEditorController EditorController => _searchSetEditor?.Controller;

	/// <summary>
	/// With no open editor this is false, which TryCloseView relies on after the view is cleared;
	/// otherwise it compares the editor's built set against the set editing began with using != and
	/// also checks for a behaviour change.
	/// </summary>
	private bool Modified => EditorController != null &&
	                         (CurrentPropertySearchSet != EditorController.BuiltSearchSet
	                          || _behaviourType != _currentBehaviourType);

	/// <summary>
	/// Saving also needs at least one matched instance, so a set that matches nothing can't be
	/// saved.
	/// </summary>
	private bool CanSave => Modified && CurrentInstanceIds.Count > 0;

	public SearchSetBimLinksViewController(IActiveTask activeTask,
		IBimLinksView view, IProgrammeLinksEditReadyController editReadyController, ISelection selection,
		ISubSelection subSelection,
		IProgrammeDataController dataController, IProjectObjectManager projectObjectManager, IUndoRedo undoRedo)
		: base(activeTask, view)
	{
		EditReadyController = editReadyController;
		Selection = selection;
		SubSelection = subSelection;
		DataController = dataController;
		ProjectObjectManager = projectObjectManager;
		UndoRedo = undoRedo;
		Selection.OnCollectionModified += CheckCanAdd;
		SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
		View.SearchSetLinksEditor.OnAdd += Edit;
		View.SearchSetLinksEditor.OnSelect += Select;
		// Initial sync of CanAdd; with no view active yet, the sub-selection call has no other
		// effect.
		CheckCanAdd();
		OnSubSelectionChanged(null);

		if (ActiveTask.Value != null)
		{
			OnCurrentTaskChanged(activeTask.Value);
		}
	}

	public override void Dispose()
	{
		base.Dispose();
		Selection.OnCollectionModified -= CheckCanAdd;
		SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
		View.SearchSetLinksEditor.OnAdd -= Edit;
		View.SearchSetLinksEditor.OnSelect -= Select;
	}

	private ISearchSetEditorController ShowEditor()
	{
		// The tab is opened and subscribed to once; Cancel, run on the editor's OnDisposed, nulls
		// the field so the next call opens and subscribes to a fresh tab.
		if (_searchSetEditor == null)
		{
			_searchSetEditor = SearchSetsTab.Open();
			_searchSetEditor.Controller.OnUpdate += UpdateSearchSet;
			_searchSetEditor.Controller.OnReset += OnResetSearchSet;
			_searchSetEditor.Controller.OnRemove += DeleteSearchSet;
			_searchSetEditor.Controller.OnApply += ApplySearchSet;
			_searchSetEditor.Controller.OnCancel += OnCancelSearchView;
			_searchSetEditor.Controller.OnBehaviourType += OnBehaviourType;
			_searchSetEditor.Controller.OnDisposed += Cancel;
			_searchSetEditor.TabContent.SetCloseCondition(TryCloseView);
		}

		return _searchSetEditor.Controller;
	}

	/// <summary>
	/// Unmodified: the view is cleared, EditorController becomes null, Modified turns false and
	/// closing is allowed. Modified: a revert prompt opens, Modified stays true and closing is
	/// refused.
	/// </summary>
	private bool TryCloseView()
	{
		OnCancelSearchView();
		return !Modified;
	}

	protected override void OnCurrentTaskChanged(ProgrammeTask task)
	{
		// A different task discards any open edit; the same task keeps the editor as it is.
		if (_task != task)
		{
			_task = task;
			DestroyAndClearView();
		}

		CheckCanAdd();

		if (_task == null)
		{
			return;
		}

		// Only a TaskSearchSetBimLinks adds the model name and behaviour rows; anything else
		// leaves Select disabled.
		if (_task.SearchSetBimLinks is TaskSearchSetBimLinks searchSetBimLinks)
		{
			View.SearchSetLinksEditor.CanSelect =
				!searchSetBimLinks.LinkedInstances.IsNullOrEmptyR();
			View.AddSearchSetItem("Model Name", searchSetBimLinks.ModelName);
			View.AddSearchSetItem("Behaviour Type", searchSetBimLinks.BehaviourType.ToString());
		}
		else
		{
			View.SearchSetLinksEditor.CanSelect = false;
		}
	}

	private void OnSubSelectionChanged(ObjectSubSelection _)
	{
		// Ignored while a prompt is open or while the single sub-selected target is still the
		// edited model; a null target differs from a set model, so clearing the sub-selection
		// closes the editor or prompts.
		if (!_warningActive && SubSelection.OneTarget != _projectObject)
		{
			CheckCanAdd();
			SubSelectionDisabled();
		}
	}

	private void CheckCanAdd()
	{
		// Counts only a single sub-selected target whose BIM properties are valid; no target gives
		// false.
		var currentlyVisualisedProject = SubSelection.OneTarget?.BimPropertiesHandler.HasValidBimProperties() ?? false;
		// Adding needs the full BIM feature level, that target, and either existing links on the
		// task or a non-empty selection.
		View.SearchSetLinksEditor.CanAdd =
			Features.BIM.Level == FeatureLevel.Full &&
			currentlyVisualisedProject &&
			(_task?.SearchSetBimLinks != null || (Selection?.Count > 0));
		// Deselecting the edited model is handled like losing the sub-selection: the editor closes
		// or prompts.
		if (!Selection.Contains(_projectObject))
		{
			SubSelectionDisabled();
		}
	}

	/// <summary>
	/// Resets edit state and calls UnHide on the edited model's linker; it runs from
	/// DestroyAndClearView and also when the editor tab is disposed.
	/// </summary>
	private void Cancel()
	{
		_searchSetEditor = null;
		_viewActive = false;
		CurrentInstanceIds.Clear();
		CurrentPropertySearchSet = default;
		_projectObject?.ModelLinker.UnHide();
	}

	private void DestroyAndClearView()
	{
		// Accept handlers that end here (Revert, Delete, Apply) rely on this to clear the prompt
		// flag.
		_warningActive = false;
		_searchSetEditor?.Hide();
		Cancel();
	}

	private void Edit()
	{
		if (_task == null)
		{
			return;
		}

		// Nothing opens unless the links edit controller reports it is ready.
		if (!EditReadyController.IsEditReady())
		{
			return;
		}

		IProjectObject buildingModelController = null;
		// link is true only when the task has links and their model is found;
		// buildingModelController stays null when the task has no links.
		var link = _task.HasSearchSetBimLinks &&
		           ProjectObjectManager.TryFindProjectObject(_task.SearchSetBimLinks.ManagedModelName,
			           out buildingModelController);
		_projectObject = null;
		// A single sub-selected model comes first: if it is the linked model its existing set is
		// edited, otherwise a new set is started on it.
		if (SubSelection.OneTarget != null)
		{
			_projectObject = SubSelection.OneTarget;
			if (buildingModelController == _projectObject)
			{
				EditSearchSet(_task.SearchSetBimLinks);
			}
			else
			{
				// create search set
				CreateSearchSet();
			}

			return;
		}

		// With no sub-selection, the linked model is selected, and editing starts only if a
		// sub-selection for it exists right afterwards.
		if (link)
		{
			_projectObject = buildingModelController;
			Selection.SetContents(_projectObject);
			if (SubSelection.TryGet(_projectObject, out _))
			{
				EditSearchSet(_task.SearchSetBimLinks);
			}
		}
	}

	private void Select()
	{
		if (_task == null)
		{
			return;
		}

		_projectObject = null;
		if (_task.HasSearchSetBimLinks &&
		    ProjectObjectManager.TryFindProjectObject(_task.SearchSetBimLinks.ManagedModelName,
			    out var buildingModelController))
		{
			_projectObject = buildingModelController;
		}

		if (_projectObject == null)
		{
			return;
		}

		// Selects the linked model and adds the task's stored instances to its existing
		// sub-selection; without one, nothing is added.
		Selection.SetContents(_projectObject);
		if (SubSelection.TryGet(_projectObject, out var subSelection))
		{
			var ids = _task.SearchSetBimLinks.GetLinkedInstances(_projectObject);
			subSelection.SelectedIds.ApplySelection(SelectionType.Add, ids);
		}
	}

	private void CreateSearchSet()
	{
		_currentTaskSearchSetBimLinks = null;
		// A new set starts empty with Include behaviour; since _currentTaskSearchSetBimLinks is
		// null, undoing its apply assigns null links.
		_currentBehaviourType = TaskIfcBehaviourType.Include;
		_behaviourType = TaskIfcBehaviourType.Include;
		CurrentPropertySearchSet = default;
		_viewActive = true;
		ShowEditor().Filter(_projectObject.BimPropertiesHandler, IValueTest.Options, _behaviourType,
			CurrentPropertySearchSet);
	}

	protected override void OnEditorChanged(object editor)
	{
		// Switching to this view's own editor keeps the edit; any other editor closes it without a
		// prompt.
		if (editor == View.SearchSetLinksEditor)
		{
			return;
		}

		if (_viewActive)
		{
			DestroyAndClearView();
		}
	}

	private void EditSearchSet(TaskSearchSetBimLinks searchSetBimLinks)
	{
		_currentTaskSearchSetBimLinks = searchSetBimLinks;
		_currentBehaviourType = searchSetBimLinks.BehaviourType;
		_behaviourType = searchSetBimLinks.BehaviourType;
		// Editing starts from the Clone result, which Modified then compares with the editor's
		// built set.
		CurrentPropertySearchSet = (PropertySearchSet)searchSetBimLinks.PropertySearchSet.Clone();
		_viewActive = true;
		ShowEditor().Filter(_projectObject.BimPropertiesHandler, IValueTest.Options, _behaviourType,
			CurrentPropertySearchSet);
		// Matching runs at once, so the stored set's instances are added to the sub-selection and
		// the save and refresh buttons are set.
		UpdateSearchSet(CurrentPropertySearchSet);
		View.SearchSetLinksEditor.CanSelect = searchSetBimLinks != null &&
		                                      !searchSetBimLinks.LinkedInstances.IsNullOrEmptyR();
	}

	/// <summary>
	/// A behaviour change alone can make the view Modified, so both buttons are refreshed here too.
	/// </summary>
	private void OnBehaviourType(TaskIfcBehaviourType behaviourType)
	{
		_behaviourType = behaviourType;
		EditorController?.SetSaveButtonInteractable(CanSave);
		EditorController?.SetRefreshButtonInteractable(Modified);
	}

	private void SubSelectionDisabled()
	{
		if (!_viewActive)
		{
			return;
		}

		// With unsaved changes the user picks Revert, which clears the view, or Cancel, which
		// reselects the model and re-adds the matched instances to restore the lost sub-selection.
		if (Modified)
		{
			WarnUserOnModifiedView(
				"Unsaved changes have been made. Closing this window will revert your changes.",
				"Revert", "Cancel", DestroyAndClearView,
				() =>
				{
					if (_projectObject != null)
					{
						Selection.SetContents(_projectObject);

						if (!CurrentInstanceIds.IsNullOrEmpty())
						{
							SubSelection.GetOrCreate(_projectObject).SelectedIds
								.ApplySelection(SelectionType.Add, CurrentInstanceIds);
						}
					}

					_warningActive = false;
				});
		}
		else if (!_warningActive)
		{
			DestroyAndClearView();
		}
	}

	private void OnCancelSearchView()
	{
		// Prompts only for an active, modified view; otherwise it closes the view unless a prompt
		// is already open.
		if (Modified && _viewActive)
		{
			WarnUserOnModifiedView(
				"Unsaved changes have been made. Closing this window will revert your changes.",
				"Revert", "Cancel", DestroyAndClearView,
				() => { _warningActive = false; });
		}
		else if (!_warningActive)
		{
			DestroyAndClearView();
		}
	}

	private void DeleteSearchSet()
	{
		// Confirming records a step whose new links are null, so null links are assigned to the
		// task.
		WarnUserOnModifiedView("Are you sure you want to delete search set?", "Delete", "Cancel",
			() =>
			{
				AddUndoRedo(_task.UniqueId, _currentTaskSearchSetBimLinks,
					null);
				_warningActive = false;
			},
			() => { _warningActive = false; });
	}

	private void AddUndoRedo(int taskId, TaskSearchSetBimLinks previousLinks, TaskSearchSetBimLinks newLinks)
	{
		// Clearing the view first also resets _warningActive, which the Delete and Apply accept
		// handlers depend on.
		DestroyAndClearView();
		// The first delegate assigns previousLinks and the second newLinks, each returning true;
		// taskId is captured, so the step keeps targeting that task after the active task changes.
		UndoRedo.Add(new UndoRedoDelegates(() =>
			{
				DataController.TaskAssignSearchSetBimLinks(taskId, previousLinks);
				return true;
			},
			() =>
			{
				DataController.TaskAssignSearchSetBimLinks(taskId, newLinks);
				return true;
			}).Do());
	}

	private void OnResetSearchSet()
	{
		WarnUserOnModifiedView("Are you sure you want to reset search set?", "Reset", "Cancel",
			() =>
			{
				// Reset re-runs matching against CurrentPropertySearchSet, the set editing began
				// with.
				EditorController?.ResetView();
				UpdateSearchSet(CurrentPropertySearchSet);
				_warningActive = false;
			},
			() => { _warningActive = false; });
	}

	private void ApplySearchSet(PropertySearchSet propertySearchSet)
	{
		WarnUserOnModifiedView("Are you sure you want to apply search set?", "Apply", "Cancel",
			() =>
			{
				// The saved IDs come from CurrentInstanceIds as they stand before UpdateSearchSet
				// refills them.
				var instanceIds = _projectObject.ModelLinker.GetSaveInstanceIds(CurrentInstanceIds);
				UpdateSearchSet(propertySearchSet);
				var newSearchSetBimLinks =
					new TaskSearchSetBimLinks((string)_projectObject.Data.ModelFileName, _behaviourType,
						instanceIds, propertySearchSet);
				AddUndoRedo(_task.UniqueId, _currentTaskSearchSetBimLinks,
					newSearchSetBimLinks);
			},
			() => { _warningActive = false; });
	}

	private void UpdateSearchSet(PropertySearchSet propertySearchSet)
	{
		var handler = _projectObject.BimPropertiesHandler;
		// Entity IDs matched in the model's BIM properties are converted into instance IDs; the
		// set is cleared first so only the latest matches remain.
		var ids = propertySearchSet.GetMatchingEntityIds(handler);
		CurrentInstanceIds.Clear();
		_projectObject.ModelLinker.EntityIdsToInstanceIds(ids, CurrentInstanceIds);

		// Matches are added to the model's sub-selection, which is created if absent.
		SubSelection.GetOrCreate(_projectObject).SelectedIds
			.ApplySelection(SelectionType.Add, CurrentInstanceIds);

		EditorController?.SetSaveButtonInteractable(CanSave);
		EditorController?.SetRefreshButtonInteractable(Modified);
	}

	public void WarnUserOnModifiedView(string message, string acceptLabel, string cancelLabel, Action onAccept,
		Action onCancel)
	{
		// One prompt at a time: a request made while one is open is dropped along with its
		// callbacks, so every accept and cancel path must clear _warningActive, either directly or
		// through DestroyAndClearView.
		if (_warningActive)
		{
			return;
		}

		_warningActive = true;
		var ui = IPopupFactory<IUserInputView>.Create();
		ui.Title = message;
		ui.AddButton(acceptLabel, onAccept, false, false, true);
		ui.AddCancelButton(cancelLabel, onCancel);
	}
}
