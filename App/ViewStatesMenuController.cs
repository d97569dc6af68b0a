/*
 * Fills a selectable menu with one item per stored view state, marks the default state, shows each
 * state's screenshot as its thumbnail, and applies a state on double click. The whole list is
 * rebuilt whenever the screenshots, the view-state collection or the default view state change.
 * Dispose removes exactly those three subscriptions.
 */
using UnityEngine;

public class ViewStatesMenuController : SelectableMenuController
{
	public readonly IViewStateDataController DataController;
	public readonly IViewStateController Controller;
	public readonly IViewStateSettings Settings;


	public override bool SupportsMultiSelection => false;

	public ViewStatesMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController,
	IViewStateDataController dataController, IViewStateController controller, IViewStateSettings settings) : base(model, selection, selectionTypeController)
	{
		Controller = controller;
		DataController = dataController;
		Settings = settings;

		InitializeActions();
		InitializeSorters();

		Controller.Screenshots.OnCollectionModified += RefreshItems;
		DataController.ViewStates.OnCollectionModified += RefreshItems;
		Settings.DefaultViewState.OnValueChanged += RefreshItems;

		RefreshItems();
	}

	public override void Dispose()
	{
		Controller.Screenshots.OnCollectionModified -= RefreshItems;
		DataController.ViewStates.OnCollectionModified -= RefreshItems;
		Settings.DefaultViewState.OnValueChanged -= RefreshItems;
		base.Dispose();
	}

	private void InitializeActions()
	{
		NamedAction test = new ("Create New View State", CreateNewViewState);
		// The action is passed by ref, so FeatureEnforcer can change it according to the Views
		// feature before it is added.
		FeatureEnforcer.Enforce(Features.Views, ref test);

		Model.Actions.SetContents(test);
	}

	private void InitializeSorters()
	{
		// Already initialized
		if (Model.Sorters.Count > 0)
			return;

		// "Date Created" compares CreationDate values, so an ascending sort puts the earliest
		// state first.
		var dateCreatedComparer = MenuComparer.Create<ViewState>("Date Created", (a,b) => a.CreationDate.CompareTo(b.CreationDate));
		var nameComparer = MenuComparer.CreateNameComparer();
		Model.Sorters.SetContents(dateCreatedComparer, nameComparer);
	}

	private void RefreshItems()
	{
		// Full rebuild: existing items are cleared, then re-added in ViewStates enumeration order
		// and pushed to the model.
		ClearItems();

		foreach (var viewState in DataController.ViewStates.Values)
		{
			AddItem(viewState);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(ViewState viewState)
	{
		// A state counts as default when its Guid matches the default's Guid; a null default marks
		// no state.
		var isDefault = Settings.DefaultViewState.Value != null && viewState.Guid == Settings.DefaultViewState.Value.Guid;
		// When no screenshot exists, thumbnail keeps its default value and is still wrapped in a
		// SyncThumbnail.
		Controller.Screenshots.TryGetValue(viewState.Guid, out var thumbnail);
		var item = new SelectableMenuItemData(new SyncThumbnail(thumbnail), viewState.Name, isDefault ? "Default" : null, viewState, IsSelected(viewState));

		item.OnClick += OnDataClick;
		item.OnDoubleClick += (item) =>
		{
			OnDataDoubleClick(item);
			Controller.SetViewState(viewState);
		};

		Items.Add(item);
	}

	private void CreateNewViewState()
	{
		// The name comes from the current count; for example, 3 stored states give "View State 4".
		Controller.CreateNewViewState($"View State {DataController.ViewStates.Count + 1}", null);
	}
}
