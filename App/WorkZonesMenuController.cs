/*
 * Fills a selectable menu with every work zone, each with a type label, icon and colour. The list
 * is rebuilt when the active task changes or when any zone is created, edited or removed. It adds
 * create actions to the shared model on every construction, but adds the All/In Task toggles, the
 * type dropdown and the name sorter only when the model has none yet. Double clicking a zone, with
 * the inspector open and full Shapes access, puts the matching shape inspector into editing.
 * Dispose removes every subscription the constructor made.
 */
using Deets;
using UnityEngine;
using VALVIDEX;
using VALVIDEX.Controller;
using Lorsania.Builder;

public class WorkZonesMenuController : SelectableMenuController
{
	public readonly WorkZonesMenuIcons Icons;
	public readonly IProjectTimeline ProjectTimeline;
	public readonly IActiveTask ActiveTask;
	public readonly IToolController ToolController;
	public readonly IWorkZoneDataController WorkZoneDataController;

	/// <summary>
	/// Inspector data providers are resolved on double click and kept in these fields.
	/// </summary>
	private BoxZoneInspectorDataProvider _boxInspectorDataProvider;
	private CylinderZoneInspectorDataProvider _cylinderInspectorDataProvider;
	private PolygonZoneInspectorDataProvider _polygonInspectorDataProvider;

	public WorkZonesMenuController(WorkZonesMenuIcons icons, IProjectTimeline projectTimeline, IActiveTask activeTask, IToolController toolController,
	IWorkZoneDataController workZoneDataController, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController) : base(model, selection, selectionTypeController)
	{
		Icons = icons;
		ProjectTimeline = projectTimeline;
		ActiveTask = activeTask;
		ToolController = toolController;
		WorkZoneDataController = workZoneDataController;

		ActiveTask.OnValueChanged += RefreshItems;

		// All eight zone events lead to OnEvent, which ignores its argument and rebuilds the whole
		// list.
		WorkZoneDataController.OnCreateBox += OnEvent;
		WorkZoneDataController.OnEditBox += OnEvent;
		WorkZoneDataController.OnCreateCylinder += OnEvent;
		WorkZoneDataController.OnEditCylinder += OnEvent;
		WorkZoneDataController.OnCreatePolygon += OnEvent;
		WorkZoneDataController.OnEditPolygon += OnEvent;
		WorkZoneDataController.OnEditProperties += OnEvent;
		WorkZoneDataController.OnRemove += OnEvent;

		InitializeActions();
		InitializeToggles();
		InitializeDropdowns();
		InitializeSorters();

		RefreshItems();
	}

	public override void Dispose()
	{
		ActiveTask.OnValueChanged -= RefreshItems;

		WorkZoneDataController.OnCreateBox -= OnEvent;
		WorkZoneDataController.OnEditBox -= OnEvent;
		WorkZoneDataController.OnCreateCylinder -= OnEvent;
		WorkZoneDataController.OnEditCylinder -= OnEvent;
		WorkZoneDataController.OnCreatePolygon -= OnEvent;
		WorkZoneDataController.OnEditPolygon -= OnEvent;
		WorkZoneDataController.OnEditProperties -= OnEvent;
		WorkZoneDataController.OnRemove -= OnEvent;

		base.Dispose();
	}

	private void OnEvent(object _)
	{
		RefreshItems();
	}

	private void InitializeActions()
	{
		NamedAction createBoxAction = new("Create Box", CreateBox);
		// Each action is passed by ref, so the Shapes feature can change it before it is added.
		FeatureEnforcer.Enforce(Features.Shapes, ref createBoxAction);

		NamedAction createCylinderAction = new("Create Cylinder", CreateCylinder);
		FeatureEnforcer.Enforce(Features.Shapes, ref createCylinderAction);

		NamedAction createPolygonAction = new("Create Polygon", CreatePolygon);
		FeatureEnforcer.Enforce(Features.Shapes, ref createPolygonAction);

		Model.Actions.SetContents(createBoxAction, createCylinderAction, createPolygonAction);
	}

	private void CreateBox()
	{
		// Counts are per shape type; for example, two existing box zones give "Box Zone 3".
		ShapeTool.CreateAndSelect<BoxZoneData>($"Box Zone {WorkZoneDataController.BoxZones.Count + 1}");
	}

	private void CreateCylinder()
	{
		ShapeTool.CreateAndSelect<CylinderZoneData>($"Cylinder Zone {WorkZoneDataController.CylinderZones.Count + 1}");
	}

	private void CreatePolygon()
	{
		ShapeTool.CreateAndSelect<PolygonZoneData>($"Polygon Zone {WorkZoneDataController.PolygonZones.Count + 1}");
	}

	private void InitializeToggles()
	{
		// Already initialized
		if (Model.Toggles.Count > 0)
			return;

		var allToggle = ToggleFilter.CreateAllFilter();
		// The lambda reads ActiveTask.Value each time it filters, so it always tests against the
		// current task.
		var inTaskToggle = ToggleFilter.Create<WorkZoneData>("In Task", (item) => item.IsInTask(ActiveTask.Value));
		Model.Toggles.SetContents(allToggle, inTaskToggle);
	}

	private void InitializeDropdowns()
	{
		// Already initialized
		if (Model.Dropdowns.Count > 0)
			return;

		// Labels match those in AddItem; any other selectable type is grouped under its class
		// name.
		var typeDropdown = new DropdownFilter("Type", (item) => item.Selectable switch
		{
			BoxZoneData => "Box",
			CylinderZoneData => "Cylinder",
			PolygonZoneData => "Polygon",
			ISelectable selectable => selectable.GetType().Name
		});

		Model.Dropdowns.SetContents(typeDropdown);
	}

	private void InitializeSorters()
	{
		// Already initialized
		if (Model.Sorters.Count > 0)
			return;

		var nameComparer = MenuComparer.CreateNameComparer();
		Model.Sorters.SetContents(nameComparer);
	}

	private void RefreshItems()
	{
		ClearItems();

		// AllWorkZones is enumerated as key/value pairs, and only the zone values become items.
		foreach (var workZone in WorkZoneDataController.AllWorkZones)
		{
			AddItem(workZone.Value);
		}

		Model.Items.SetContents(Items);
	}

	private void AddItem(WorkZoneData selectable)
	{
		var type = selectable switch
		{
			BoxZoneData => "Box",
			CylinderZoneData => "Cylinder",
			PolygonZoneData => "Polygon",
			ISelectable => selectable.GetType().Name
		};

		// Only the three known shape types get an icon; any other type gets null.
		var thumbnailData = selectable switch
		{
			BoxZoneData => Icons.Box,
			CylinderZoneData => Icons.Cylinder,
			PolygonZoneData => Icons.Polygon,
			_ => null,
		};

		var item = new SelectableMenuItemData(selectable.Name, type, selectable, IsSelected(selectable));
		item.Icon.Value = thumbnailData;
		item.Colour.Value = selectable.Color.ToColor();
		item.OnClick += OnDataClick;
		item.OnDoubleClick += (item) =>
		{
			OnDataDoubleClick(item);

			// When the inspector is closed or Shapes is below full level, only the base
			// double-click handling runs.
			if (!SelectionInspectorController.IsOpen() || Features.Shapes.Level < FeatureLevel.Full)
				return;

			switch (item.Selectable)
			{
				case BoxZoneData:
					// The null-conditional calls skip forcing edit mode when the provider or its
					// ShapeFieldData is not available.
					Injector.Resolve(ref _boxInspectorDataProvider);
					_boxInspectorDataProvider?.ShapeFieldData?.IsEditing.ForceSetValue(true);
					break;
				case CylinderZoneData:
					Injector.Resolve(ref _cylinderInspectorDataProvider);
					_cylinderInspectorDataProvider?.ShapeFieldData?.IsEditing.ForceSetValue(true);
					break;
				case PolygonZoneData:
					Injector.Resolve(ref _polygonInspectorDataProvider);
					_polygonInspectorDataProvider?.ShapeFieldData?.IsEditing.ForceSetValue(true);
					break;
			}
		};

		Items.Add(item);
	}
}
