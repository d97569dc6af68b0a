/*
 * Lists automation definitions in a single-selection menu, with a name sorter and a create action
 * that calls AddDefinition. Items are rebuilt from AutomationDefinitionsController.Items each time
 * it reports that definitions have finished loading. In the constructor, an empty list triggers a
 * fetch whose completion event fills the menu; otherwise the menu is filled at once.
 */
using Automation;
using UnityEngine;

public class AutomationsMenuController : SelectableMenuController
{
	public readonly IAutomationDefinitionsController AutomationDefinitionsController;
	public readonly IAdminMode AdminMode;
	public readonly IMainToken MainToken;

	public override bool SupportsMultiSelection => false;

	public AutomationsMenuController(IAutomationDefinitionsController automationDefinitionsController, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, IAdminMode adminMode) : base(model, selection, selectionTypeController)
	{
		AutomationDefinitionsController = automationDefinitionsController;
		AdminMode = adminMode;

		InitializeActions();
		InitializeSorters();

		// Subscribed before the fetch below so that its completion reaches RefreshItems.
		AutomationDefinitionsController.OnFinishLoadingDefinitions += RefreshItems;

		//// This doesn't immediately work when used to open the menu first in the session,
		//// so we fetch the definitions on open if they haven't been loaded already
		if (AutomationDefinitionsController.Items.Count == 0)
		{
			AutomationDefinitionsController.RefreshDefinitions(false);
		}
		else 
		{
			RefreshItems();
		}
	}

	public override void Dispose()
	{
		base.Dispose();
		AutomationDefinitionsController.OnFinishLoadingDefinitions -= RefreshItems;
	}

	private void InitializeActions()
	{
		var createAction = new NamedAction("Create Automation Definition", AutomationDefinitionsController.AddDefinition);
		FeatureEnforcer.Enforce(Features.AutomationDefinitions, ref createAction);

		Model.Actions.SetContents(createAction);
	}

	private void InitializeSorters()
	{
		if (Model.Sorters.Count > 0)
			return;

		var byName = MenuComparer.CreateNameComparer();

		Model.Sorters.SetContents(byName);
	}

	private void RefreshItems()
	{
		ClearItems();

		foreach (AutomationDefinition definition in AutomationDefinitionsController.Items)
		{
			AddItem(definition);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(AutomationDefinition selectable)
	{
		// Visible definitions get no subheading. A hidden one shows "Draft: Successful" when
		// Successful is true and "Draft" otherwise.
		string subheading = selectable.Visible ? null : selectable.Successful ? $"Draft: Successful" : "Draft";

		var item = new SelectableMenuItemData(selectable.DisplayName, subheading, selectable: selectable, isSelected: IsSelected(selectable));
		item.OnClick += OnDataClick;
		item.OnDoubleClick += OnDataDoubleClick;
		Items.Add(item);
	}
}
