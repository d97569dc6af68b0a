/*
 * Lists every selection set as a single-selection menu sorted by name, with one action that
 * creates a selection set from the current sub-selection. The action is rebuilt on each delayed
 * sub-selection change, and it carries a creation callback only while a sub-selection exists. The
 * item list is rebuilt whenever the selection-set collection is modified. Double-clicking an item
 * also selects its set through SelectionSetController. Open asks TabContentManager to get or
 * create, and then focus, the content registered under a fixed identifier.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using VALVIDEX.Utility;
using Unity.Mathematics;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System;
using WinDocky;

public class SelectionSetsMenuController : SelectableMenuController
{
    #region Injected Data
    public readonly ISelectionSetDataController SelectionSetDataController;
    public readonly ISelectionSetController SelectionSetController;
    public readonly ISubSelection SubSelection;
    public readonly ISelectionSetCreationController SelectionSetCreationController;
    #endregion


    /// <summary>
    /// This turns off multi-selection so only one set can be selected at a time.
    /// </summary>
    public override bool SupportsMultiSelection => false;


    public SelectionSetsMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, ISelectionSetDataController selectionSetDataController, ISelectionSetController selectionSetController,
        ISubSelection subSelection, ISelectionSetCreationController selectionSetCreationController)
        : base(model, selection, selectionTypeController)
    {
        // Setup Injected Variables
        SelectionSetDataController = selectionSetDataController;
        SubSelection = subSelection;
        SelectionSetCreationController = selectionSetCreationController;
        this.SelectionSetController = selectionSetController;

        // Setup Menu Data Changes
        SelectionSetDataController.SelectionSets.OnCollectionModified += RefreshItems;

        // Setup Action Link
        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;

        // Setup Menu Data
        InitializeActions();
        InitializeSorters();
        RefreshItems();
    }


    public override void Dispose()
    {
        base.Dispose();

        SelectionSetDataController.SelectionSets.OnCollectionModified -= RefreshItems;
        // Removes both handlers added in the constructor.
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
    }


    public static void Open()
    {
        // The created or found instance is discarded; only the focusing matters here.
        TabContentManager.Instance.GetOrCreateContentInstanceAndFocus("0093384e-d309-4c8b-8adb-1b58a4c930a1", out _);
    }


    void OnSubSelectionChanged(ObjectSubSelection _)
    {
        CheckSelectionSetConditions();
    }
    void CheckSelectionSetConditions()
    {
        // With no sub-selection, the action is built with a null callback in place of
        // CreateSelectionSet.
        var createNamedAction = new NamedAction("Create Selection Set from Sub-Selection", SubSelection.HasSubSelection ? SelectionSetCreationController.CreateSelectionSet : null);
        FeatureEnforcer.Enforce(Features.SelectionSets, ref createNamedAction);

        // This replaces the whole action list, so the menu never holds more than this one action.
        Model.Actions.SetContents(new NamedAction[] { createNamedAction }, false);
    }


    void InitializeActions()
    {
        // Actions depend only on the sub-selection state, so setup reuses the same check that runs
        // on each change.
        CheckSelectionSetConditions();
    }


    void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        var nameSorter = MenuComparer.CreateNameComparer();

        Model.Sorters.SetContents(new MenuComparer[] { nameSorter }, false);
    }


    void RefreshItems()
    {
        ClearItems();

        foreach (SelectionSet set in SelectionSetDataController.SelectionSets)
        {
            AddItem(set);
        }

        Model.Items.SetContents(Items, false);
    }
    void AddItem(SelectionSet selectable)
    {
        // The subtitle is the entity count, or "Legacy" when the count is zero; a set with 12
        // entities shows "12".
        SelectableMenuItemData data = new(selectable.Name, selectable.EntityCount != 0 ? selectable.EntityCount.ToString() : "Legacy", selectable, IsSelected(selectable));
        data.OnClick += OnDataClick;
        data.OnDoubleClick += (selectableItem) =>
        {
            OnDataDoubleClick(selectableItem);

            // This selects the set captured when the item was built, not the set taken from the
            // item argument.
            SelectionSetController.SelectSet(selectable);
        };

        Items.Add(data);
    }
}
