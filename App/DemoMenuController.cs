/*
 * Drives a demo menu from serialized sample data. Items come from DemoMenuData.Selectables, and
 * their icons cycle through DemoMenuData.Icons. The model gets All and Available toggles, Group
 * and SubGroup dropdowns and a name sorter. The Create Resource action appends to that same list,
 * adds one item and republishes the items. No events are subscribed, so the list changes only
 * through that action.
 */
using Deets;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DemoMenuController : SelectableMenuController
{
	public DemoMenuData Data { get; }

	public Texture2D[] Icons => Data.Icons;
	public List<DemoSelectable> Selectables => Data.Selectables;

	public DemoMenuController(DemoMenuData data, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController) : base(model, selection, selectionTypeController)
	{
		Data = data;
		InitializeActions();
		InitializeToggles();
		InitializeDropdowns();
		InitializeSorters();

		RefreshItems();
	}

	private void InitializeActions()
	{
		var demoAction = new NamedAction("Create Resource", () =>
		{
			// Values use the count before adding: with 4 selectables the new one is "Test 4", in
			// Newpy1 and SubNewpy1, and is available because 4 is even.
			var newSelectable = new DemoSelectable()
			{
				SelectableName = $"Test {Selectables.Count}",
				GroupName = $"Newpy{Selectables.Count % 3}",
				SubGroupName = $"SubNewpy{Selectables.Count % 3}",
				IsAvailable = Selectables.Count % 2 == 0,
			};
			Selectables.Add(newSelectable);

			// Called after Add, so the index is the new count, e.g. 5, which sets both the
			// subheading and the icon slot.
			AddItem(Selectables.Count, newSelectable);
			Model.Items.SetContents(Items);
		});

		Model.Actions.SetContents(demoAction);
	}

	private void InitializeToggles()
	{
		if (Model.Toggles.Count > 0)
			return;

		var allFilter = new ToggleFilter("All", item => true);
		// This filter and both dropdowns assume every item's Selectable is a DemoSelectable.
		var availableFilter = new ToggleFilter("Available", item => (item.Selectable as DemoSelectable).IsAvailable);

		Model.Toggles.SetContents(new[] { allFilter, availableFilter });
	}

	private void InitializeDropdowns()
	{
		if (Model.Dropdowns.Count > 0)
			return;

		var groupFilter = new DropdownFilter("Group", item => (item.Selectable as DemoSelectable).GroupName);
		var subGroupFilter = new DropdownFilter("SubGroup", item => (item.Selectable as DemoSelectable).SubGroupName);

		Model.Dropdowns.SetContents(new[] { groupFilter, subGroupFilter });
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

		for (int i = 0; i < Selectables.Count; i++)
		{
			AddItem(i, Selectables[i]);
		}

		Debug.Log($"Initialized {Items.Count} items." + $" Disable this {this.GetType().Name} to log their contents.");

		Model.Items.SetContents(Items);
	}

	private void AddItem(int i, DemoSelectable selectable)
	{
		var item = new SelectableMenuItemData(selectable.SelectableName, $"This is item {i}", selectable, isSelected: IsSelected(selectable));
		// Icons cycle by index, so with 3 icons item 4 uses Icons[1]; an empty Icons array makes
		// the modulo throw.
		item.Icon.Value = new TextureFieldData(Icons[i % Icons.Length], Rect.zero, AspectRatioFitter.AspectMode.EnvelopeParent);
		item.OnClick += OnDataClick;
		item.OnDoubleClick += OnDataDoubleClick;
		Items.Add(item);
	}
}
