/*
 * Builds the single-selection menu of XR views from the AR view data controller. It adds Draft and
 * Published filters, name and creation-date sorters, and a create action. The constructor
 * subscribes to changes in the view list and in the all-project-objects-loaded flag. Both lead to
 * RefreshItems, which clears the inherited items, re-adds the views that may be shown and pushes
 * them to the model. Dispose removes both subscriptions.
 */
using System;
using UnityEngine;

public class ARMenuController : SelectableMenuController
{
	public readonly IProjectObjectController ProjectObjectController;
	public readonly IProjectArViewDataController DataController;
	public readonly IArViewSelection ArViewSelection;
	public readonly IActiveArView ActiveArView;
	public readonly IAdminMode AdminMode;

	public override bool SupportsMultiSelection => false;

	public ARMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, IProjectObjectController projectObjectController, IProjectArViewDataController dataController, IArViewSelection arViewSelection, IActiveArView activeArView, IAdminMode adminMode) : base(model, selection, selectionTypeController)
	{
		this.ProjectObjectController = projectObjectController;
		DataController = dataController;
		ArViewSelection = arViewSelection;
		AdminMode = adminMode;
		this.ActiveArView = activeArView;

		InitializeActions();
		InitializeToggles();
		InitializeSorters();

		DataController.OnArViewsListModified += RefreshItems;
		ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged += OnAllProjectObjectsLoaded;
		// Called once directly so the loading flag on the model matches the current state right
		// away instead of waiting for the next change.
		OnAllProjectObjectsLoaded();
	}

	public override void Dispose()
	{
		base.Dispose();
		ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= OnAllProjectObjectsLoaded;
		DataController.OnArViewsListModified -= RefreshItems;
	}

	private void OnAllProjectObjectsLoaded()
	{
		if (ProjectObjectController.AllProjectObjectsLoaded.Value)
		{
			Model.IsLoading.SetValue(false);
			RefreshItems();
		}
		else
		{
			Model.IsLoading.SetValue(true);
		}
	}

	private void InitializeActions()
	{
		var createViewAction = new NamedAction("Create New XR View", CreateNewARView);
		FeatureEnforcer.Enforce(Features.ARViews, ref createViewAction);

		Model.Actions.SetContents(createViewAction);
	}

	/// <summary>
	/// Opens the editor tab, starts a new view there and empties the AR view selection so no
	/// earlier view stays selected.
	/// </summary>
	private void CreateNewARView()
	{
		AREditorTab.Open();
		ActiveArView.CreateNewView();

		ArViewSelection.Clear();
	}

	private void InitializeToggles()
	{
		// Returns early when the model already holds toggles, so existing entries are kept rather
		// than replaced.
		if (Model.Toggles.Count > 0)
			return;

		var allFilter = ToggleFilter.CreateAllFilter();
		var draftFilter = ToggleFilter.Create<ArView>("Draft", (item) => item.status == ArViewStatus.Draft);
		// Anything not Draft counts as published, so every other status, PublishSuccess included,
		// lands here.
		var publishedFilter = ToggleFilter.Create<ArView>("Published", (item) => item.status != ArViewStatus.Draft);

		Model.Toggles.SetContents(new[] { allFilter, draftFilter, publishedFilter });
	}

	private void InitializeSorters()
	{
		if (Model.Sorters.Count > 0)
			return;

		var byName = MenuComparer.CreateNameComparer();
		var byDateCreated = MenuComparer.Create<ArView>("Date Created", (a, b) => a.createTimestamp.CompareTo(b.createTimestamp));

		Model.Sorters.SetContents(new[] { byName, byDateCreated });
	}

	private void RefreshItems()
	{
		// View-list changes before loading finishes are ignored; OnAllProjectObjectsLoaded
		// rebuilds once the flag turns true.
		if (!ProjectObjectController.AllProjectObjectsLoaded.Value)
		{
			return;
		}
		
		ClearItems();

		foreach (ArView arView in DataController.ArViews)
		{
			AddItem(arView);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(ArView arView)
	{
		// Removed and deprecated views are never listed. A legacy view is listed only in admin
		// mode and only with status PublishSuccess, so a legacy Draft view stays hidden even for
		// an admin.
		if (arView.removed || arView.deprecated || (arView.isLegacy && (!AdminMode.Value || arView.status != ArViewStatus.PublishSuccess)))
			return;

		// Only Draft views get a subheading; every other status passes null.
		var item = new SelectableMenuItemData(arView.SelectableName, arView.status == ArViewStatus.Draft ? "Draft" : null, selectable: arView, isSelected: IsSelected(arView));
		item.OnClick += OnDataClick;
		item.OnDoubleClick += OnDataDoubleClick;
		// Editing on double-click needs at least Full level for the ARViews feature. This handler
		// runs alongside the normal double-click handler.
		item.OnDoubleClick += selectableItem => {
			if (Features.ARViews.Level < FeatureLevel.Full)
				return;
			
			AREditorTab.Open();
			ActiveArView.EditNewView(arView);
		};
		Items.Add(item);
	}
}
