/*
 * Lists every path from the path data controller as a menu entry and rebuilds the whole list when
 * the active task changes or a path is created, reshaped, edited or removed. The constructor
 * subscribes to those events, then sets up the create action, toggles and name sorter before the
 * first build. Dispose removes the same subscriptions before base disposal. Toggles and sorters
 * are set only when the model holds none, while the actions are always replaced. Double-clicking
 * an entry runs the base handling and, with the inspector open and full shapes access, puts the
 * path inspector into shape editing.
 */
using VALVIDEX;
using VALVIDEX.Controller;
using VALVIDEX.Utility;
using WinDocky;
using Lorsania.Builder;


/// <summary>
/// Menu listing paths, with an "In Task" filter tied to the active task.
/// </summary>
public class PathsMenuController : SelectableMenuController
{
    #region Injected Data
    public readonly IActiveTask ActiveTask;
    public readonly IPathDataController PathDataController;
    #endregion
    private PathInspectorDataProvider _pathInspectorDataProvider;


    public PathsMenuController(IActiveTask activeTask, IPathDataController pathDataController, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController)
        : base(model, selection, selectionTypeController)
    {
        // Setup Injected Variables
        ActiveTask = activeTask;
        PathDataController = pathDataController;


        // Setup Menu Data Changes
        ActiveTask.OnValueChanged += RefreshItems;
        
        // All four path events go through OnEvent, so each one triggers the same full rebuild.
        PathDataController.OnCreate += OnEvent;
        PathDataController.OnEditShape += OnEvent;
        PathDataController.OnEditProperties += OnEvent;
        PathDataController.OnRemove += OnEvent;


        // Setup Menu Data
        InitializeActions();
        InitializeToggles();
        InitializeSorters();
        RefreshItems();
    }

    public override void Dispose()
    {
        ActiveTask.OnValueChanged -= RefreshItems;

        // These must match the constructor's subscriptions, or a disposed controller keeps
        // rebuilding on path changes.
        PathDataController.OnCreate -= OnEvent;
        PathDataController.OnEditShape -= OnEvent;
        PathDataController.OnEditProperties -= OnEvent;
        PathDataController.OnRemove -= OnEvent;

        base.Dispose();
    }

    void OnEvent(PathData path)
    {
        RefreshItems();
    }
    void InitializeActions()
    {
        var createPathAction = new NamedAction("Create Path", CreatePath);
        // The action is passed by ref, so the version left after enforcement is the one put in the
        // model.
        FeatureEnforcer.Enforce(Features.Shapes, ref createPathAction);

        Model.Actions.SetContents(new NamedAction[]
        {

            createPathAction
        }, false);
    }

    void CreatePath()
    {
        // New paths start curved; the name suffix is the path count plus one, e.g. 2 paths gives
        // "Path 3".
        ShapeTool.CreateAndSelect<PathData>($"Path {PathDataController.AllPaths.Count + 1}").IsCurved = true;
    }


    void InitializeToggles()
    {
        // When the model already has toggles they are kept, not replaced or duplicated.
        if (Model.Toggles.Count > 0)
            return;

        var allToggle = ToggleFilter.CreateAllFilter();
        // The filter reads the active task each time it runs, not when it is created.
        var taskToggle = ToggleFilter.Create<PathData>("In Task", item => item.IsInTask(ActiveTask.Value));

        Model.Toggles.SetContents(new ToggleFilter[]
        {
            allToggle,
            taskToggle
        }, false);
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
        // Items are cleared, every path is re-added with its current selection state, then the
        // list is pushed to the model.
        ClearItems();

        foreach (var kvp in PathDataController.AllPaths)
        {
            AddItem(kvp.Value);
        }

        Model.Items.SetContents(Items, false);
    }
    void AddItem(PathData selectable)
    {
        // Paths show no secondary label.
        string itemType = null;
        SelectableMenuItemData data = new(selectable.Name, itemType, selectable, IsSelected(selectable))
        {
            Colour = { Value = selectable.Color.ToColor() }
        };
        data.OnClick += OnDataClick;
        // The lambda shares this controller's cached provider field across all entries.
        data.OnDoubleClick += (item) =>
        {
            OnDataDoubleClick(item);

            // Also interact as per the general interaction if needed.
            if (!SelectionInspectorController.IsOpen() || Features.Shapes.Level < FeatureLevel.Full)
            {
                return;
            }

            // Resolved on first use and cached; null results leave editing unchanged.
            Injector.Resolve(ref _pathInspectorDataProvider);
            _pathInspectorDataProvider?.ShapeFieldData?.IsEditing.ForceSetValue(true);
        };

        Items.Add(data);
    }
}
