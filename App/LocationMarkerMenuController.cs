/*
 * Lists location markers in a selectable menu and offers two actions: toggle label visibility and
 * add a new image target. Items are rebuilt from AllMarkers whenever that collection reports a
 * change. The action list is rebuilt whenever LabelsAreVisible changes, so the toggle's caption
 * matches the setting.
 */
using VALVIDEX.Controller;
using System;
using UnityEngine;

public class LocationMarkerMenuController : SelectableMenuController, IDisposable
{
	public readonly ILocationMarkers LocationMarkers;
	public readonly ILocationMarkerSelection LocationMarkerSelection;
	public readonly ILocationMarkerSettings Settings;

	public LocationMarkerMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, ILocationMarkers locationMarkers, ILocationMarkerSelection locationMarkerSelection, ILocationMarkerSettings settings) : base(model, selection, selectionTypeController)
	{
		this.LocationMarkers = locationMarkers;
		this.LocationMarkerSelection = locationMarkerSelection;
		Settings = settings;

		LocationMarkers.AllMarkers.OnCollectionModified += RefreshItems;
		Settings.LabelsAreVisible.OnValueChanged += InitializeActions;
		InitializeActions();
	}

	public override void Dispose()
	{
		base.Dispose();
		LocationMarkers.AllMarkers.OnCollectionModified -= RefreshItems;
		Settings.LabelsAreVisible.OnValueChanged -= InitializeActions;
	}

	private void InitializeActions()
	{
		var newMarkerAction = new NamedAction("Add Image Target", AddNewMarker);
		FeatureEnforcer.Enforce(Features.LocationMarkers, ref newMarkerAction);

		// The caption names the next effect: "Hide Labels" while labels are visible, "Show Labels"
		// otherwise.
		var labelsAction = new NamedAction(Settings.LabelsAreVisible.Value ? "Hide Labels" : "Show Labels", ToggleMarkersVisibility);

		Model.Actions.SetContents(new[] { labelsAction, newMarkerAction });
	}

	private void AddNewMarker()
	{
		// Replaces the marker selection with one new marker whose transform is NaN; nothing is
		// added to AllMarkers here.
		LocationMarkerSelection.Clear();
		LocationMarkerSelection.Add(new LocationMarker("New Image Target", VbTransform.NaN));
	}

	private void ToggleMarkersVisibility()
	{
		Settings.LabelsAreVisible.Value = !Settings.LabelsAreVisible.Value;
		// Rebuilds the actions at once so the caption flips with the setting.
		InitializeActions();
	}

	private void RefreshItems()
	{
		ClearItems();

		foreach (ILocationMarker locationMarker in LocationMarkers.AllMarkers)
		{
			AddItem(locationMarker);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(ILocationMarker locationMarker)
	{
		var item = new SelectableMenuItemData(locationMarker.Name, null, selectable: locationMarker, isSelected: IsSelected(locationMarker));
		item.OnClick += OnDataClick;
		item.OnDoubleClick += OnDataDoubleClick;
		Items.Add(item);
	}
}
