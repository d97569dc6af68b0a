using Esri.HPFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsania;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

/// <summary>
/// Hierarchy panel controller for the desktop view; keeps the root order, maps row clicks and drops
/// onto the shared selection, and saves the drag order per project.
/// </summary>
public class HierarchyControllerPC : HierarchyController, IDisposable
{
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IProjectController ProjectController;
    public readonly IHierarchyPreferences Preferences;

    public readonly ISceneHierarchyPC SceneHierarchyPC;
    public readonly ISelection Selection;
    public readonly IProjectObjectSelection ObjectSelection;
    public readonly IProjectObjectDataSelection DataSelection;
    public readonly ISubSelection SubSelection;
    public readonly ISelectionTypeController SelectionTypeController;
    public readonly ITerrainCutting TerrainCutting;
    public readonly ICustomHierarchyController CustomHierarchyController;
    public readonly IModelVisibilityController ModelVisibilityController;

    #region Properties

    public IOpacitySliderView OpacitySliderView { get; private set; } = null;

    /// <summary>
    /// Should selection only call ApplyFilters once and expand the selected objects
    /// </summary>
    private bool _selectionDirty = false;

    #endregion

    public HierarchyControllerPC(
        IProjectObjectController projectObjectController,
        IHierarchyViewItemEvents hierarchyViewItemEvents,
        ISceneHierarchyPC sceneHierarchyPC,
        IModifierKeys modifierKeys,
        ICoroutineRunner coroutineRunner,
        IProjectObjectManager projectObjectManager,
        IProjectController projectController,
        IHierarchyPreferences preferences,
        ISelection selection,
        IProjectObjectSelection objectSelection,
        IProjectObjectDataSelection dataSelection,
        ISubSelection subSelection,
        ISelectionTypeController selectionTypeController,
        ITerrainCutting terrainCutting,
        ICustomHierarchyController customHierarchyController,
        IModelVisibilityController modelVisibilityController
    ) : base(projectObjectController, hierarchyViewItemEvents, sceneHierarchyPC, modifierKeys)
    {
        CoroutineRunner = coroutineRunner;
        ProjectObjectManager = projectObjectManager;
        ProjectController = projectController;
        Preferences = preferences;
        SceneHierarchyPC = sceneHierarchyPC;
        Selection = selection;
        ObjectSelection = objectSelection;
        DataSelection = dataSelection;
        SubSelection = subSelection;
        SelectionTypeController = selectionTypeController;
        TerrainCutting = terrainCutting;
        CustomHierarchyController = customHierarchyController;
        ModelVisibilityController = modelVisibilityController;

        // Every subscription here is matched in Dispose; the drag and drop events are static.
        HierarchyViewItemEvents.OnSelectionClicked += OnSelectedClicked;
        HierarchyViewItemEvents.OnVisbilityClicked += OnVisibilityToggled;
        HierarchyViewItemEvents.OnDeleteClicked += OnNodeDeleteClicked;
        HierarchyViewItemEvents.OnReloadClicked += OnNodeReloadClicked;
        HierarchyViewItemEvents.OnTerrainCuttingClicked += OnTerrainCuttingClicked;
        HierarchyViewItemEvents.OnCustomHierarchyClicked += OnCustomHierarchyClicked;
        HierarchyViewItemEvents.OnOpacityClicked += OnOpacityClicked;
        ProjectObjectController.OnProjectObjectLoadingFailed += OnProjectObjectLoadingFailed;
        ProjectObjectController.OnProjectObjectLoadingRemoved += OnProjectObjectLoadingRemoved;
        ProjectObjectController.OnProjectObjectRemoved += OnProjectObjectRemoved;
        ModelLinker.OnVisibilityChanged += OnVisibilityChanged;
        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
        SceneHierarchyPC.OnCollapseAllPressed = OnCollapseAllPressed;
        SceneHierarchyPC.OnShow = OnShow;
        SceneHierarchyPC.Opacity.OnValueChangedTo += OnOpacityChanged;
        ItemDropZoneHandler<HierarchyViewItemPC>.OnItemDropped += OnItemDropped;
        ReorderDragHandler<HierarchyViewItemPC>.OnDragStart += OnItemDrag;
    }

    public override void Dispose()
    {
        base.Dispose();
        HierarchyViewItemEvents.OnSelectionClicked -= OnSelectedClicked;
        HierarchyViewItemEvents.OnVisbilityClicked -= OnVisibilityToggled;
        HierarchyViewItemEvents.OnDeleteClicked -= OnNodeDeleteClicked;
        HierarchyViewItemEvents.OnReloadClicked -= OnNodeReloadClicked;
        HierarchyViewItemEvents.OnTerrainCuttingClicked -= OnTerrainCuttingClicked;
        HierarchyViewItemEvents.OnCustomHierarchyClicked -= OnCustomHierarchyClicked;
        HierarchyViewItemEvents.OnOpacityClicked -= OnOpacityClicked;
        ProjectObjectController.OnProjectObjectLoadingFailed -= OnProjectObjectLoadingFailed;
        ProjectObjectController.OnProjectObjectLoadingRemoved -= OnProjectObjectLoadingRemoved;
        ProjectObjectController.OnProjectObjectRemoved -= OnProjectObjectRemoved;
        ModelLinker.OnVisibilityChanged -= OnVisibilityChanged;
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
        SceneHierarchyPC.Opacity.OnValueChangedTo -= OnOpacityChanged;
        ItemDropZoneHandler<HierarchyViewItemPC>.OnItemDropped -= OnItemDropped;
        ReorderDragHandler<HierarchyViewItemPC>.OnDragStart -= OnItemDrag;
    }

    #region Selection Handling

    /// <summary>
    /// Called whenever SelectionController.SubSelection collection is modified.
    /// This includes changes from both hierarchy clicks and external selection sources (model clicks).
    /// Handles coordination between hierarchy visualization and actual selection state.
    /// </summary>
    private void OnSubSelectionChanged(ObjectSubSelection objectSubSelection)
    {
        // Refresh the rows first so selection ticks update even when the panel is closed or the
        // change came from a hierarchy click.
        SceneHierarchy.Items.InvokeCollectionModified();
        // When the change came from a hierarchy click, _selectionDirty is set, so the view is not
        // expanded or scrolled under the user's cursor.
        if (SceneHierarchyPC.IsOpen && _selectionDirty == false)
        {
            if (SubSelection.OneTarget != null && !SubSelection.HasSubSelection)
            {
                // object selection
                SceneHierarchyPC.FocusLastSelectedNode.Invoke();
            }
            else
            {
                // Part selection: open every root holding selected parts, then scroll only when
                // exactly one part is picked, since there is no single node to focus otherwise.
                ExpandSelectedParents();
                if (objectSubSelection.SelectedIds.Count == 1)
                {
                    SceneHierarchyPC.FocusLastSelectedNode.Invoke();
                }
            }
        }
        // Cleared after every change so that only the one change caused by a click skips the
        // expand and focus.
        _selectionDirty = false;
    }

    /// <summary>
    /// Determines if the move where the item is in the last position
    /// </summary>
    /// <param name="draggedItem">Dragged view item</param>
    /// <param name="collisionItem">Item you dropped on</param>
    /// <param name="beforeOrAfter">Where in the item you droped on; false if in the top half, true if in the lower half</param>
    private void OnItemDropped(HierarchyViewItemPC draggedItem, HierarchyViewItemPC collisionItem, bool beforeOrAfter)
    {
        // Only root rows can be reordered; drops involving child rows are ignored.
        if (draggedItem.Node is not HierarchyParentNode draggedRoot)
        {
            return;
        }
        if (collisionItem.Node is not HierarchyParentNode targetRoot)
        {
            return;
        }
        // Nothing is moved when nothing is selected or when dropping onto a selected root, because
        // that root is itself part of the block being moved.
        if ((ObjectSelection.Count == 0 && DataSelection.Count == 0) || Selection.Contains(targetRoot.ProjectObjectOrData))
        {
            return;
        }

        // Split the roots into two new lists, one with selected and one with non-selected roots
        var selectedRoots = new List<HierarchyParentNode>(ObjectSelection.Count + DataSelection.Count);
        // Selected roots keep their relative order. For example, with order A B C D, B and D
        // selected and a drop below C, the result is A C B D.
        var unselectedRoots = new List<HierarchyParentNode>(OrderedRoots.Count);
        for (int i = 0; i < OrderedRoots.Count; i++)
        {
            HierarchyParentNode root = OrderedRoots[i];
            if (Selection.Contains(root.ProjectObjectOrData))
            {
                selectedRoots.Add(root);
            }
            else
            {
                unselectedRoots.Add(root);
            }
        }

        // Find where to insert the items, this is the last position (on bottom) that isn't in the selected rows
        int collisionIndex = unselectedRoots.IndexOf(targetRoot);
        // The target should always be unselected here, but this guards against a stale row.
        if (collisionIndex < 0)
        {
            return;
        }

        // beforeOrAfter true means the top half, so insert at the target's index; false means the
        // lower half, so insert after it.
        int insertIndex = beforeOrAfter ? collisionIndex : collisionIndex + 1;

        // Insert the selected rows
        unselectedRoots.InsertRange(insertIndex, selectedRoots);

        // Set a new OrderedRoots list
        OrderedRoots.Clear();
        OrderedRoots.AddRange(unselectedRoots);

        // Rebuild the visible rows from the new order before saving it.
        ApplyFilters();

        // New order should be saved in Preferences
        Dictionary<string, List<string>> hierarchyOrder = Preferences.HierarchyOrder.Value;
        // The order is kept per project GUID, so each project keeps its own ordering.
        if (!hierarchyOrder.TryGetValue(ProjectController.ProjectDataGuid, out List<string> hierarchyOrderList))
        {
            hierarchyOrderList = new List<string>();
            hierarchyOrder.Add(ProjectController.ProjectDataGuid, hierarchyOrderList);
        }
        // Build the order as we go
        hierarchyOrderList.Clear();
        for (int i = 0; i < OrderedRoots.Count; i++)
        {
            hierarchyOrderList.Add(OrderedRoots[i].ProjectObjectData.GUID);
        }
        // Force-set because the dictionary was changed in place; a plain set with the same
        // instance might not notify or persist.
        Preferences.HierarchyOrder.ForceSetValue(hierarchyOrder);
    }

    /// <summary>
    /// Called when an item is dragged by the user. If an item other than the top level parent was clicked, this will
    /// deselect all the other selections and select this root.
    /// </summary>
    /// <param name="item">The item being dragged</param>
    private void OnItemDrag(HierarchyViewItemPC item)
    {
        // Dragging an unselected root selects it alone first, so the drop moves that root and not
        // the previous selection.
        if (item.Node is not HierarchyParentNode root)
        {
            return;
        }
        if (!root.IsRoot)
        {
            return;
        }
        // Check if the root is selected
        if (Selection.Contains(root.ProjectObjectOrData))
        {
            return;
        }
        // Check if the toggle is still interactable (most likely will still be disabled)
        if (!item.SelectionToggle.IsInteractable())
        {
            // A non-interactable toggle marks a row that cannot be selected, so it must not
            // replace the selection.
            return;
        }
        OnRootSelectedClicked(root);
    }

    /// <summary>
    /// Called when any hierarchy node is selected by clicking. If a root node is clicked it calls OnRootSelectedClicked,
    /// any other node will call OnChildSelectedClicked.
    /// </summary>
    /// <param name="node"></param>
    private void OnSelectedClicked(HierarchyNode node)
    {
        if (node is HierarchyParentNode { IsRoot: true } root)
        {
            OnRootSelectedClicked(root);
        }
        else
        {
            OnChildSelectedClicked(node);
        }
    }

    /// <summary>
    /// Called whenever a root node is clicked (selected or deselected). This is problematic as you need to carry out shift selecting within the
    /// visible OrderedRoots, however clicking on some model objects puts them in the Selection. This will result in objects that in the OrderedRoots
    /// being replaced with newly imported objects. Therefore the GetFilteredRoots must always be called first to see what current objects are visible
    /// within the View.
    /// </summary>
    /// <param name="node"></param>
    private void OnRootSelectedClicked(HierarchyParentNode node)
    {
        var visibleRoots = GetFilteredRoots().ToList();
        int currentIndex = visibleRoots.IndexOf(node);
        // Roots hidden by the search are ignored, so shift ranges always work over visible rows.
        if (currentIndex == -1)
        {
            return;
        }
        // Marks the coming selection change as coming from the hierarchy, so OnSubSelectionChanged
        // skips expanding and focusing.
        _selectionDirty = true;

        if (ModifierKeys.Shift)
        {
            HandleShiftRootSelect(visibleRoots, currentIndex);
        }
        else
        {
            HandleSingleRootSelect(node);
        }
    }

    private void HandleSingleRootSelect(HierarchyParentNode node)
    {
        if (ModifierKeys.Control)
        {
            // Ctrl toggles: if the node was not there to remove, it is added.
            if (!Selection.Remove(node.ProjectObjectOrData))
            {
                Selection.Add(node.ProjectObjectOrData);
            }
        }
        else
        {
            Selection.SetContents(node.ProjectObjectOrData);
        }
    }

    private void HandleShiftRootSelect(List<HierarchyParentNode> visibleRoots, int currentIndex)
    {
        // With nothing selected among visible roots, shift-click acts like a plain click.
        if (!TryGetSelectedRange(visibleRoots, out int firstIndex, out int lastIndex))
        {
            Selection.SetContents(visibleRoots[currentIndex].ProjectObjectOrData);
            return;
        }

        // Ranges are extended only over visible roots; loading roots inside the range are skipped,
        // and existing selections are never removed.
        GetPreferredSelectionRange(currentIndex, ref firstIndex, ref lastIndex);

        for (int i = firstIndex; i <= lastIndex; i++)
        {
            if (!visibleRoots[i].isObjectLoading)
            {
                Selection.Add(visibleRoots[i].ProjectObjectOrData);
            }
        }
    }

    private bool TryGetSelectedRange(List<HierarchyParentNode> visibleRoots, out int firstIndex, out int lastIndex)
    {
        firstIndex = -1;
        lastIndex = -1;

        for (int i = 0; i < visibleRoots.Count; i++)
        {
            if (!Selection.Contains(visibleRoots[i].ProjectObjectOrData))
            {
                continue;
            }

            if (firstIndex == -1)
            {
                firstIndex = i;
            }
            lastIndex = i;
        }

        return firstIndex != -1 && lastIndex != -1;
    }

    private static void GetPreferredSelectionRange(int currentIndex, ref int firstIndex, ref int lastIndex)
    {
        // Clicked below the first selected row: the range runs from the first selected row to the
        // click. For example, selected 2..4 and click 6 gives 2..6.
        if (firstIndex < currentIndex)
        {
            // Top of current selection range
            lastIndex = currentIndex;
            return;
        }

        // Clicked above: the range runs from the click to the last selected row. For example,
        // selected 2..4 and click 0 gives 0..4.
        if (lastIndex > currentIndex)
        {
            // Bottom of current selection range
            firstIndex = currentIndex;
            return;
        }

        // Inside of current selection range
        firstIndex = currentIndex;
        lastIndex = currentIndex;
    }

    /// <summary>
    /// Called whenever a child node (everything except root) is clicked (selected or deselected).
    /// </summary>
    /// <param name="node">The hierarchynode clicked</param>
    private void OnChildSelectedClicked(HierarchyNode node)
    {
        _selectionDirty = true;
        // In Define mode the click replaces the selection; in other modes it adds the object.
        SelectionType selectionType = SelectionTypeController.CurrentType;
        if (selectionType == SelectionType.Define)
        {
            Selection.SetContents(node.ProjectObject);
        }
        else
        {
            Selection.Add(node.ProjectObject);
        }

        var ids = ObjectPool.AcquireList<int>();
        var subSelection = SubSelection.GetOrCreate(node.ProjectObject);

        // One entity can map to several instance ids; when it cannot be converted, the node's own
        // id is used.
        if (node.ProjectObject.ModelLinker.TryConvertEntityIdToInstanceIds(node.entityId, ids))
        {
            subSelection.SelectedIds.ApplySelection(selectionType, ids);
        }
        else
        {
            subSelection.SelectedIds.ApplySelection(selectionType, node.NodeId);
        }
        
        // The pooled list is returned on both paths; it must not be used after this.
        ObjectPool.Release(ids);
    }


    #endregion

    /// <summary>
    /// Create a new set of the root nodes that are allowed by the search box, if the search box is active.
    /// </summary>
    protected override HashSet<HierarchyParentNode> GetFilteredRoots()
    {
        // A new set each call, so callers may change it. Filled from OrderedRoots and only removed
        // from, it enumerates in root order, which ApplyFilters shows.
        var items = new HashSet<HierarchyParentNode>();
        if (OrderedRoots.Count > 0)
        {
            items.UnionWith(OrderedRoots);
            if (Search.IsActive)
            {
                // Roots only; the second argument is passed through to Search.Allows.
                items.RemoveWhere(item => !Search.Allows(item.name, true));
            }
        }
        return items;
    }

    /// <summary>
    /// Called when the terrain cutting toggle is togged. Checks if the node already has cutting enabled, which if it is
    /// toggled to false without a warning, if its true then it pops up a warning.
    /// </summary>
    /// <param name="node">The node</param>
    private void OnTerrainCuttingClicked(HierarchyNode node)
    {
        var projectObject = node.ProjectObject;
        // Turning cutting off applies at once; turning it on needs confirmation because of its
        // cost.
        var enableCutting = !TerrainCutting.Contains(projectObject);

        if (enableCutting)
        {
            var content = IPopupFactory<IUserInputView>.Create();
            content.Title = "Enable Terrain Cutting?";

            content.AddLabel("Terrain cutting can impact performance");
            content.AddLabel(node.name);

            content.AddButton("Enable",
                () => projectObject.References.SetTerrainCutting(projectObject, enableCutting));

            content.AddCancelButton("Cancel");
            // Refresh the rows on close so the toggle shows the real state after a cancel.
            content.OnClose += () => PopupContent_OnClose();
        }
        else
        {
            projectObject.References.SetTerrainCutting(projectObject, enableCutting);
        }
    }

    /// <summary>
    /// Called when the delete button is pressed
    /// </summary>
    /// <param name="node">The root node</param>
    private void OnNodeDeleteClicked(HierarchyParentNode node)
    {
        var data = node?.ProjectObjectData;
        // Removed data is ignored, so no remove popup opens for an object already gone.
        if (data == null || data.Removed)
        {
            // It apears we can select objects that have already been removed from the undo stack sometimes
            // Does not cause any erorrs other than a strange popup appearing
            return;
        }

        var content = IPopupFactory<IUserInputView>.Create();
        content.Title = $"Remove {node.name}?";

        content.AddButton("Remove",
            () => ProjectObjectController.RemoveProjectObjectData(data, Injector.TryResolve<IUndoRedoEventSourcedController>()));

        content.AddCancelButton("Cancel");
    }

    /// <summary>
    /// Called when a root node's reload button is clicked. This reloads the model for a given project object data
    /// </summary>
    /// <param name="node">The root node</param>
    private void OnNodeReloadClicked(HierarchyParentNode node)
    {
        var data = node?.ProjectObjectData;
        // Removed data is ignored, so no reload popup opens for it.
        if (data == null || data.Removed)
        {
            // It appears we can select objects that have already been removed from the undo stack sometimes
            // Does not cause any erorrs other than a strange popup appearing
            return;
        }

        var content = IPopupFactory<IUserInputView>.Create();
        content.Title = $"Reload {node.name}?";

        content.AddButton("Reload",
            () =>
            {
                // Deselect before reloading so the old object does not stay in the selection.
                Selection.Remove(node.ProjectObjectOrData);
                ProjectObjectController.ReloadProjectObjectData(data);
            });

        content.AddCancelButton("Cancel");
    }

    /// <summary>
    /// Called when the custom hierarchy button is clicked on a root node. Will open a popup to create a custom hierarchy.
    /// </summary>
    /// <param name="node">The root node</param>
    private void OnCustomHierarchyClicked(HierarchyParentNode node)
    {
        CustomHierarchyController.EditCustomHierarchy(node, () =>
        {
            // On create
            if (node.areChildNodesExpanded)
            {
                // Collapse first, because its children are about to be discarded by Reset.
                SceneHierarchy.OperateOnItem.Invoke(node, HierarchyNodeOperation.Collapse | HierarchyNodeOperation.Recursively);
            }

            // We should reset the nodes children and collapse them as we can't update from here
            node.Reset();
            // Shows the loading state until the rebuild clears it.
            node.isObjectLoading = true;  // Gets unloading by the internal calls
            SceneHierarchy.Items.InvokeCollectionModified();
        }, () =>
        {
            // On failed
            node.isObjectLoading = false;
            SceneHierarchy.Items.InvokeCollectionModified();
        }, PopupContent_OnClose);
    }

    /// <summary>
    /// Called when the opacity slider value is changed to update the display models transparecy
    /// </summary>
    /// <param name="value">The current value</param>
    private void OnOpacityChanged(float value)
    {
        ModelVisibilityController.SetAllModelTransparency(value);
    }

    /// <summary>
    /// Called when the opacity toggle is clicked, pops up the opacity slider window
    /// </summary>
    /// <param name="node">The root node</param>
    private void OnOpacityClicked(HierarchyParentNode node)
    {
        // The slider view is created once and reused; it is recreated only after it has been
        // destroyed.
        if (Extensions.IsNullOrDestroyed(OpacitySliderView, true))
        {
            // Create the opacity slider if its not already present
            OpacitySliderView = IPopupFactory<IOpacitySliderView>.Create();
            OpacitySliderView.PopupContent.OnClose += PopupContent_OnClose;
        }

        OpacitySliderView.Show(
            node.ProjectObject.Data.ModelFileName, 
            ModelVisibilityController.GetProjectObjectModelTransparency(node.ProjectObject),
            (float value) =>
            {
                node.currentOpacityValue = value;  // Need to update the node to remember the opacity value as it gets hidden and unhidden
                ModelVisibilityController.SetProjectObjectModelTransparency(node.ProjectObject, value);
            }
        );
    }

    /// <summary>
    /// Updates the hierarchy's node list to auto close nodes if the expansion is removed
    /// </summary>
    private void PopupContent_OnClose()
    {
        SceneHierarchy.Items.InvokeCollectionModified();
    }

    #region SceneController events

    /// <summary>
    /// Handle a new project object data being loaded, set a loading root
    /// </summary>
    /// <param name="data"></param>
    protected override void OnProjectObjectLoading(ProjectObjectData data)
    {
        // Add a root node and hook up the project objects details as its loaded
        HierarchyParentNode rootLoading = new HierarchyParentNode(data)
        {
            entityId = int.MaxValue,
            name = data.SelectableName,
            areChildNodesExpanded = false,
            isObjectLoading = true
        };

        // Restore the saved order: saved GUIDs come first in saved order, and roots without an
        // entry, including the new one, follow in current order.
        if(Preferences.HierarchyOrder.Value.TryGetValue(ProjectController.ProjectDataGuid, out List<string> hierarchyOrderList))
        {
            // There is a saved hierarchy order for this project, let's try and reapply it
            var copyRoots = new List<HierarchyParentNode>(OrderedRoots) { rootLoading };
            OrderedRoots.Clear();
            foreach (string guid in hierarchyOrderList)
            {
                // GUIDs with no loaded root are skipped; each root is removed once it is placed,
                // so duplicate GUIDs cannot add it twice.
                int rootIndex = copyRoots.FindIndex(root => root.ProjectObjectData.GUID == guid);
                if (rootIndex > -1)
                {
                    // Put in the correct order
                    HierarchyParentNode existingRoot = copyRoots[rootIndex];
                    copyRoots.RemoveAt(rootIndex);
                    OrderedRoots.Add(existingRoot);
                }
            }
            // Add the rest of the objects/roots that didn't have an order associated with it (likely imported since the last save)
            OrderedRoots.AddRange(copyRoots);
        }
        else
        {
            OrderedRoots.Add(rootLoading);
        }
        ApplyFilters();
    }

    /// <summary>
    /// Handle a new project object being loaded, do the (python generated) bim files first
    /// </summary>
    /// <param name="projectObject"></param>
    protected override void OnProjectObjectLoaded(IProjectObject projectObject)
    {
        if (projectObject.BimPropertiesHandler != null)
        {
            GenerateBim(projectObject);
        }
        else
        {
            GenerateNonBim(projectObject);
        }

        // Runs after the tree is built so a re-added selection can find its nodes.
        ReselectIfBimSelected(projectObject);
    }

    /// <summary>
    /// Checks to see if the project object was in the Selection, and is read. So that the hierarchy loads with everything selectd correctly
    /// </summary>
    /// <param name="projectObject">The project object</param>
    private void ReselectIfBimSelected(IProjectObject projectObject)
    {
        int rootIndex = OrderedRoots.FindIndex(root => root.ProjectObjectData == projectObject.Data);
        // Remove then add the loaded object so selection listeners fire for it; this happens only
        // when the data itself was still selected.
        if (rootIndex >= 0 && Selection.Remove(projectObject.Data))
        {
            // The BIM was already in the selection. The selection has been removed to force the UI to be triggered in OnSelectionChanged.
            Selection.Add(projectObject);
        }
    }

    /// <summary>
    /// Handle a failure to load the project object data, as in it has started but not finished from the current save
    /// </summary>
    /// <param name="data">The project object data</param>
    private void OnProjectObjectLoadingFailed(ProjectObjectData data)
    {
        int rootIndex = OrderedRoots.FindIndex(root => root.ProjectObjectData == data);
        if (rootIndex >= 0)
        {
            var root = OrderedRoots[rootIndex];
            // Clears loading so the row shows the failed image with delete and reload.
            root.isObjectLoading = false;
            root.failedToLoad = true;
            SceneHierarchy.Items.InvokeCollectionModified();
        }
    }

    /// <summary>
    /// Handle a loading project object data being removed (before it has completed loaded)
    /// </summary>
    /// <param name="data">The project object data</param>
    private void OnProjectObjectLoadingRemoved(ProjectObjectData data)
    {
        int rootIndex = OrderedRoots.FindIndex(root => root.ProjectObjectData == data);
        if (rootIndex >= 0)
        {
            HierarchyParentNode root = OrderedRoots[rootIndex];
            // Remove from the list view and from OrderedRoots so they stay in step.
            SceneHierarchy.Items.Remove(root);
            OrderedRoots.RemoveAt(rootIndex);
        }
    }

    /// <summary>
    /// Remove a project object
    /// </summary>
    /// <param name="projectObject">The project object</param>
    private void OnProjectObjectRemoved(IProjectObject projectObject)
    {
        int rootIndex = OrderedRoots.FindIndex(root => root.ProjectObject == projectObject);
        if (rootIndex >= 0)
        {
            HierarchyParentNode root = OrderedRoots[rootIndex];
            SceneHierarchy.Items.Remove(root);
            OrderedRoots.RemoveAt(rootIndex);
        }
    }

    /// <summary>
    /// Expand all root items on show that contain a selected child
    /// </summary>
    private void ExpandSelectedParents()
    {
        foreach (var root in OrderedRoots)
        {
            // Skip roots whose object is not loaded yet or is destroyed.
            if (!root.ProjectObject.IsNullOrDestroyed() &&
                SubSelection.TryGet(root.ProjectObject, out var subSelection) &&
                subSelection.SelectedIds.Count > 0)
            {
                root.ExpandSelectedChildren();
                SceneHierarchy.OperateOnItem.Invoke(root, HierarchyNodeOperation.Expand);
            }
        }
    }

    /// <summary>
    /// Refreshes the hierarchy tree when shown
    /// </summary>
    private void OnShow()
    {
        SceneHierarchy.Items.InvokeCollectionModified();
        ExpandAndSelectLastNode();
    }

    private void ExpandAndSelectLastNode()
    {
        ExpandSelectedParents();

        if (SubSelection.HasSubSelection)
        {
            SceneHierarchyPC.FocusLastSelectedNode.Invoke();
        }
    }

    /// <summary>
    /// Collapse all the selected and unselected parent nodes
    /// </summary>
    private void OnCollapseAllPressed()
    {
        HierarchyNodeOperation hierarchyNodeOperation = HierarchyNodeOperation.Collapse;
        // Alt also collapses all descendants, not just the roots.
        if (ModifierKeys.Alt)
        {
            hierarchyNodeOperation |= HierarchyNodeOperation.Recursively;
        }

        foreach (HierarchyParentNode rootNode in OrderedRoots)
        {
            SceneHierarchy.OperateOnItem.Invoke(rootNode, hierarchyNodeOperation);
        }

        ApplyFilters();
    }

    #endregion
}
