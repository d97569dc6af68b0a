/*
 * Builds a selectable menu that lists every measurement held by MeasurementDataController, with
 * actions to create distance and surface-area measurements, an "In Task" toggle, a type dropdown
 * and a name sorter. The constructor subscribes RefreshItems to the active-task change and to six
 * measurement events, and Dispose removes the same handlers. Every one of these events rebuilds
 * the whole item list rather than patching one item. Toggles, dropdowns and sorters are installed
 * only when the shared model has none yet, while actions are replaced each time. Each item
 * forwards clicks to the base controller; a double-click can also put the matching inspector's
 * shape field into editing mode.
 */
using Lorsania.Builder;
using VALVIDEX;
using VALVIDEX.Controller;
using VALVIDEX.Utility;
using WinDocky;


public class MeasurementsMenuController : SelectableMenuController
{
    #region Injected Data
    public readonly MeasurementsMenuIcons Icons;
    public readonly IActiveTask ActiveTask;
    public readonly IMeasurementDataController MeasurementDataController;
    #endregion
    private DistanceMeasurementInspectorDataProvider _distanceInspectorDataProvider;
    private AreaMeasurementInspectorDataProvider _areaInspectorDataProvider;


    public MeasurementsMenuController(MeasurementsMenuIcons icons, IActiveTask activeTask, IMeasurementDataController measurementDataController, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController)
        : base(model, selection, selectionTypeController)
    {
        // Setup Injected Variables
        Icons = icons;
        ActiveTask = activeTask;
        MeasurementDataController = measurementDataController;


        // Setup Menu Data Changes
        ActiveTask.OnValueChanged += RefreshItems;
        
        // These six events all route to OnEvent, which ignores its argument, so any create, edit
        // or remove triggers a full rebuild.
        MeasurementDataController.OnCreateDistance += OnEvent;
        MeasurementDataController.OnEditDistance += OnEvent;
        MeasurementDataController.OnCreateSurfaceArea += OnEvent;
        MeasurementDataController.OnEditSurfaceArea += OnEvent;
        MeasurementDataController.OnEditProperties += OnEvent;
        MeasurementDataController.OnRemove += OnEvent;


        // Setup Menu Data
        InitializeActions();
        InitializeToggles();
        InitializeDropdowns();
        InitializeSorters();
        RefreshItems();
    }

    public override void Dispose()
    {
        // Removes exactly the handlers added in the constructor; one left behind would keep
        // rebuilding this disposed controller's items.
        ActiveTask.OnValueChanged -= RefreshItems;

        MeasurementDataController.OnCreateDistance -= OnEvent;
        MeasurementDataController.OnEditDistance -= OnEvent;
        MeasurementDataController.OnCreateSurfaceArea -= OnEvent;
        MeasurementDataController.OnEditSurfaceArea -= OnEvent;
        MeasurementDataController.OnEditProperties -= OnEvent;
        MeasurementDataController.OnRemove -= OnEvent;
        
        base.Dispose();
    }

    void OnEvent(object _)
    {
        RefreshItems();
    }
    void InitializeActions()
    {
        var createDistanceAction = new NamedAction("Create Distance", CreateDistanceMeasurement);
        // The action is passed by ref, so Enforce can adjust or replace it according to the Shapes
        // feature before it reaches the model.
        FeatureEnforcer.Enforce(Features.Shapes, ref createDistanceAction);

        var createAreaAction = new NamedAction("Create Surface Area", CreateAreaMeasurement);
        FeatureEnforcer.Enforce(Features.Shapes, ref createAreaAction);

        Model.Actions.SetContents(new NamedAction[]
        {
            createDistanceAction,
            createAreaAction
        }, false);
    }


    void InitializeToggles()
    {
        // Skipping when toggles already exist keeps a model reused by another controller instance
        // from getting a second set.
        if (Model.Toggles.Count > 0)
            return;

        var allToggle = ToggleFilter.CreateAllFilter();
        // The predicate reads ActiveTask.Value each time it runs, so the filter follows the
        // current task rather than the task at creation.
        var taskToggle = ToggleFilter.Create<MeasurementData>("In Task", item => item.IsInTask(ActiveTask.Value));

        Model.Toggles.SetContents(new ToggleFilter[]
        {
            allToggle,
            taskToggle
        }, false);
    }

    void InitializeDropdowns()
    {
        if (Model.Dropdowns.Count > 0)
            return;

        // The labels match the ones AddItem shows, so both must change together; any type other
        // than the two measurement types is grouped as "Unknown".
        var typeFilter = new DropdownFilter("Type", item =>
        {
            switch (item.Selectable)
            {
                case DistanceMeasurementData:
                    return "Distance";
                case SurfaceAreaMeasurementData:
                    return "Surface Area";
                default:
                    return "Unknown";
            }
        });

        // Unlike the other setters this call passes no second argument.
        Model.Dropdowns.SetContents(typeFilter);
    }

    void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
            return;

        var nameSorter = MenuComparer.CreateNameComparer();

        Model.Sorters.SetContents(new MenuComparer[] { nameSorter }, false);
    }

    void RefreshItems()
    {
        // The list is rebuilt from scratch, and only the values of AllMeasurements become items.
        ClearItems();

        foreach (var kvp in MeasurementDataController.AllMeasurements)
        {
            AddItem(kvp.Value);
        }

        Model.Items.SetContents(Items, false);
    }
    void AddItem(MeasurementData selectable)
    {
        // The type label and icon come from the runtime type; for example, a
        // DistanceMeasurementData gets "Distance" and Icons.Distance, while any other type gets
        // "Unknown" and a null icon.
        string itemType = selectable switch
        {
            DistanceMeasurementData _ => "Distance",
            SurfaceAreaMeasurementData _ => "Surface Area",
            _ => "Unknown"
        };
        Deets.TextureFieldData iconData = selectable switch
        {
            DistanceMeasurementData _ => Icons.Distance,
            SurfaceAreaMeasurementData _ => Icons.SurfaceArea,
            _ => null
        };

        // Seeding with IsSelected lets the rebuilt items keep the current selection.
        SelectableMenuItemData data = new(selectable.Name, itemType, selectable, IsSelected(selectable))
        {
            Icon = { Value = iconData },
            Colour = { Value = selectable.Color.ToColor() }
        };
        data.OnClick += OnDataClick;
        // After the base double-click handling, editing starts only when the selection inspector
        // is open and the Shapes feature is at Full level.
        data.OnDoubleClick += (item) =>
        {
            OnDataDoubleClick(item);

            // Also interact as per the general interaction if needed.
            if (!SelectionInspectorController.IsOpen() || Features.Shapes.Level < FeatureLevel.Full)
            {
                return;
            }

            switch (item.Selectable)
            {
                case DistanceMeasurementData _:
                    // Resolve fills the cached provider field by ref, and the null-conditional
                    // calls that follow do nothing if the provider or its ShapeFieldData is still
                    // null.
                    Injector.Resolve(ref _distanceInspectorDataProvider);
                    _distanceInspectorDataProvider?.ShapeFieldData?.IsEditing.ForceSetValue(true);
                    break;
                case SurfaceAreaMeasurementData _:
                    Injector.Resolve(ref _areaInspectorDataProvider);
                    _areaInspectorDataProvider?.ShapeFieldData?.IsEditing.ForceSetValue(true);
                    break;
            }
        };

        Items.Add(data);
    }

    void CreateDistanceMeasurement()
    {
        // The number counts measurements of both types, so with three existing measurements the
        // new name is "Distance Measurement 4".
        ShapeTool.CreateAndSelect<DistanceMeasurementData>($"Distance Measurement {MeasurementDataController.AllMeasurements.Count + 1}");
    }
    void CreateAreaMeasurement()
    {
        ShapeTool.CreateAndSelect<SurfaceAreaMeasurementData>($"Area Measurement {MeasurementDataController.AllMeasurements.Count + 1}");
    }
}
