/*
 * Keeps the visibility toggles in step with the current selection and the models' visibility, and
 * carries out the user's show and hide requests. Loads, removals, visibility changes and selection
 * or sub-selection changes only schedule refreshes through DelayCall.AddUnique, which collapses
 * bursts of events into one update. Both the state reading and the show/hide actions take a
 * sub-object path when a sub-selection exists and a whole-object path otherwise. Visibility is
 * always read and written under ProjectObjectModelLinker.VisibilityMaskForController. Dispose must
 * run to drop pending calls and detach every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class SelectionVisibilityViewController : IDisposable
{
    public readonly IProjectObjectSelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly IProjectObjectController ProjectObjectController;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly ISelectionVisibilityView SelectionVisibilityView;

    /// <summary>
    /// All loops iterate this list of loaded BIM instances; objects outside it are never shown or
    /// hidden here.
    /// </summary>
    public IReadOnlyList<IProjectObject> BimInstances => ProjectObjectManager.BimInstances;

    public SelectionVisibilityViewController(IProjectObjectSelection selection, ISubSelection subSelection,
        IProjectObjectController projectObjectController, IProjectObjectManager projectObjectManager,
        ISelectionVisibilityView selectionVisibilityView)
    {
        Selection = selection;
        SubSelection = subSelection;
        ProjectObjectController = projectObjectController;
        ProjectObjectManager = projectObjectManager;
        SelectionVisibilityView = selectionVisibilityView;

        // Loading or removing objects only matters to the hide-all button, which depends on
        // whether any instance exists.
        ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectsChanged;
        ProjectObjectController.OnProjectObjectRemoved += OnProjectObjectsChanged;
        // Each toggle's isOn value is passed straight through as "shown", which matches how
        // SetSelectionToggleStates sets the toggles.
        SelectionVisibilityView.OnHideSelectedObjectsToggled += SetSelectedObjectsShown;
        SelectionVisibilityView.OnHideUnselectedObjectsToggled += SetUnselectedObjectsShown;
        SelectionVisibilityView.OnHideAllObjectsToggled += SetAllObjectsHidden;

        // This event is not reached through an injected dependency, so only Dispose detaches it.
        ModelLinker.OnVisibilityChanged += RefreshSelectionState;
        Selection.OnCollectionModified += DelayedSetSelectionToggleStates;
        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;

        // Initial state is computed through the same deferred path, so a selection that exists at
        // construction shows up in the view.
        DelayedSetHideAllButtonState();
        DelayedSetSelectionToggleStates();
    }

    public void Dispose()
    {
        // Pending deferred calls are removed so they cannot run against a view or selection after
        // this controller is torn down.
        DelayCall.UniqueCalls.Remove(SetHideAllButtonState);
        DelayCall.UniqueCalls.Remove(SetSelectionToggleStates);

        ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectsChanged;
        ProjectObjectController.OnProjectObjectRemoved -= OnProjectObjectsChanged;
        SelectionVisibilityView.OnHideSelectedObjectsToggled -= SetSelectedObjectsShown;
        SelectionVisibilityView.OnHideUnselectedObjectsToggled -= SetUnselectedObjectsShown;
        SelectionVisibilityView.OnHideAllObjectsToggled -= SetAllObjectsHidden;

        ModelLinker.OnVisibilityChanged -= RefreshSelectionState;
        Selection.OnCollectionModified -= DelayedSetSelectionToggleStates;
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
    }

    void OnProjectObjectsChanged(IProjectObject projectObject)
    {
        DelayedSetHideAllButtonState();
    }

    void DelayedSetHideAllButtonState()
    {
        // This delays the update to once per frame if the HideAll button state is called many times in one frame
        DelayCall.AddUnique(SetHideAllButtonState);
    }

    void SetHideAllButtonState()
    {
        // The button can be pressed only while at least one BIM instance is loaded.
        SelectionVisibilityView.SetHideAllButtonInteractable(BimInstances.Count > 0);
    }

    void RefreshSelectionState(IProjectObject projectObject)
    {
        // Only visibility changes on objects with a BimPropertiesHandler trigger a toggle refresh.
        if (projectObject.BimPropertiesHandler != null)
        {
            DelayedSetSelectionToggleStates();
        }
    }

    void OnSubSelectionChanged(ObjectSubSelection _)
    {
        DelayedSetSelectionToggleStates();
    }

    void DelayedSetSelectionToggleStates()
    {
        // This delays the update to once per frame if SetSelectionToggleStates is called many times in one frame
        DelayCall.AddUnique(SetSelectionToggleStates);
    }

    void SetSelectionToggleStates()
    {
        // The view is a Unity object and can be destroyed while a deferred call is still pending.
        if (SelectionVisibilityView.IsNullOrDestroyed()) return;

        // With an empty selection, both toggles are hidden and disabled and their on-states keep
        // their last values.
        bool isActive = Selection.Count != 0;
        SelectionVisibilityView.ActivateToggles(isActive);
        SelectionVisibilityView.SetHideSelectedToggleInteractable(isActive);
        SelectionVisibilityView.SetHideUnselectedToggleInteractable(isActive);
        if (!isActive) return;

        bool anySelectedHidden, allUnselectedHidden;
        // Get sub selection data if it exists
        if (SubSelection.HasSubSelection)
        {
            GetSubSelectionVisibilityStates(out anySelectedHidden, out allUnselectedHidden);
        }
        else
        {
            GetRootSelectionVisibilityStates(out anySelectedHidden, out allUnselectedHidden);
        }

        // The toggles show a "shown" state. The hide-selected toggle is on only when no selected
        // object is hidden. The hide-unselected toggle is on when at least one unselected object
        // is still visible.
        SelectionVisibilityView.SetHideSelectedObjectsToggle(!anySelectedHidden);
        SelectionVisibilityView.SetHideUnselectedObjectsToggle(!allUnselectedHidden);
    }

    /// <summary>
    /// anySelectedHidden is set when some selected instance ID is not in the shown set.
    /// allUnselectedHidden stays true only when no unselected ID is shown. An instance without a
    /// sub-selection counts as entirely unselected. Example: shown {1,2,3} and selected {2,4} give
    /// hidden selected {4}, so anySelectedHidden is true, and shown unselected {1,3}, so
    /// allUnselectedHidden is false.
    /// </summary>
    void GetSubSelectionVisibilityStates(out bool anySelectedHidden, out bool allUnselectedHidden)
    {
        anySelectedHidden = false;
        allUnselectedHidden = true;
        foreach (var bimInstance in BimInstances)
        {
            var visibilityMaskSet = bimInstance.ModelLinker.VisibilityMaskSet;
            var shownObjects = visibilityMaskSet.GetOnInstances(ProjectObjectModelLinker.VisibilityMaskForController);
            if (SubSelection.TryGet(bimInstance, out var subSelection))
            {
                // A fresh copy is built so that removing selected IDs from it leaves the mask's
                // own data untouched.
                var shownObjectSet = shownObjects.ToHashSet();
                // The pooled sets are released at the end of every iteration that acquires them.
                var hiddenSelectedSet = ObjectPool.AcquireSet<int>();
                var hiddenUnselectedSet = ObjectPool.AcquireSet<int>();

                hiddenSelectedSet.UnionWith(subSelection.RecursivelySelectedInstanceIDSet);
                hiddenSelectedSet.ExceptWith(shownObjectSet);
                anySelectedHidden |= hiddenSelectedSet.Count > 0;

                // This set only holds the selected IDs to subtract. What is left in shownObjectSet
                // is the visible unselected IDs.
                hiddenUnselectedSet.UnionWith(subSelection.RecursivelySelectedInstanceIDSet);
                shownObjectSet.ExceptWith(hiddenUnselectedSet);
                allUnselectedHidden &= shownObjectSet.Count == 0;

                ObjectPool.Release(hiddenSelectedSet);
                ObjectPool.Release(hiddenUnselectedSet);
            }
            else
            {
                // Without a sub-selection, any shown instance in this object means some unselected
                // geometry is visible.
                allUnselectedHidden &= shownObjects.Count == 0;
            }
        }
    }

    /// <summary>
    /// Works per whole object. A selected object counts as hidden when it has no instances on under
    /// the controller mask. An unselected object counts as shown when it has any. The guards stop
    /// repeated checks once an answer is settled.
    /// </summary>
    void GetRootSelectionVisibilityStates(out bool anySelectedHidden, out bool allUnselectedHidden)
    {
        anySelectedHidden = false;
        allUnselectedHidden = true;
        foreach (var bimInstance in BimInstances)
        {
            var visibilityHandler = bimInstance.ModelLinker.VisibilityMaskSet;
            if (Selection.Contains(bimInstance))
            {
                if (!anySelectedHidden && !visibilityHandler.HasOnInstances(ProjectObjectModelLinker.VisibilityMaskForController))
                {
                    anySelectedHidden = true;
                    if (!allUnselectedHidden)
                    {
                        // When a selected object is hidden and an unselected one is shown, both
                        // answers are final, so the loop exits early.
                        return;
                    }
                }
            }
            else
            {
                if (allUnselectedHidden && visibilityHandler.HasOnInstances(ProjectObjectModelLinker.VisibilityMaskForController))
                {
                    allUnselectedHidden = false;
                    if (anySelectedHidden)
                    {
                        return;
                    }
                }
            }
        }
    }

    public void SetSelectedObjectsShown(bool shown)
    {
        if (SubSelection.HasSubSelection)
        {
            SetSelectedSubObjectsShown(shown);
            return;
        }

        SetSelectedRootObjectsShown(shown);
    }

    /// <summary>
    /// Example: with shown {1,2,3} and selected {2,4}, hiding gives {1,3} and showing gives
    /// {1,2,3,4}. The result is written back as the full list of shown instances. Only objects that
    /// have a sub-selection are affected.
    /// </summary>
    void SetSelectedSubObjectsShown(bool shown)
    {
        foreach (var subSelection in SubSelection)
        {
            var projectObject = subSelection.Target;
            // ToSet gives a working copy that is edited and then passed to SetInstancesShown.
            var shownObjectSet = projectObject.ModelLinker.VisibilityMaskSet.GetOnInstances(ProjectObjectModelLinker.VisibilityMaskForController).ToSet();
            var selectedIDSet = subSelection.RecursivelySelectedInstanceIDSet;

            if (shown)
            {
                shownObjectSet.UnionWith(selectedIDSet);
            }
            else
            {
                shownObjectSet.ExceptWith(selectedIDSet);
            }

            projectObject.ModelLinker.SetInstancesShown(ProjectObjectModelLinker.VisibilityMaskForController, shownObjectSet.ToList(), true);
        }
    }

    /// <summary>
    /// Applies whole-object Hide or UnHide to every selected project object.
    /// </summary>
    void SetSelectedRootObjectsShown(bool shown)
    {
        foreach (var projectObject in Selection)
        {
            SetRootObjectShown(projectObject, shown);
        }
    }

    /// <summary>
    /// Hide and UnHide act only on the controller's mask, so other visibility masks are left
    /// unchanged.
    /// </summary>
    void SetRootObjectShown(IProjectObject projectObject, bool shown)
    {
        if (shown)
        {
            projectObject.ModelLinker.UnHide(ProjectObjectModelLinker.VisibilityMaskForController);
        }
        else
        {
            projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
        }
    }

    /// <summary>
    /// Chooses the sub-object path whenever any sub-selection exists, even for objects that have
    /// none.
    /// </summary>
    public void SetUnselectedObjectsShown(bool shown)
    {
        if (SubSelection.HasSubSelection)
        {
            SetUnselectedSubObjectsShown(shown);
            return;
        }

        SetUnselectedRootObjectsShown(shown);
    }

    /// <summary>
    /// For an object with a sub-selection, every instance ID not recursively selected counts as
    /// unselected. Other objects are hidden or shown whole. Example: all IDs {1..5}, selected {2}
    /// and shown {1,2,3}: hiding gives {2}, showing gives {1,2,3,4,5}.
    /// </summary>
    void SetUnselectedSubObjectsShown(bool shown)
    {
        foreach (var projectObject in BimInstances)
        {
            // If the bimInstance contains an object subselection we need to hide/show only the subobjects EXCEPT the subobjects within the subselection
            if (SubSelection.TryGet(projectObject, out var subSelection))
            {
                var linker = projectObject.ModelLinker;
                var shownObjectSet = linker.VisibilityMaskSet.GetOnInstances(ProjectObjectModelLinker.VisibilityMaskForController).ToSet();
                var unselectedSet = linker.VisibilityMaskSet.GetAllInstances().ToSet();
                var selectedIDSet = subSelection.RecursivelySelectedInstanceIDSet;
                unselectedSet.ExceptWith(selectedIDSet);

                if (shown)
                {
                    shownObjectSet.UnionWith(unselectedSet);
                }
                else
                {
                    shownObjectSet.ExceptWith(unselectedSet);
                }

                linker.SetInstancesShown(ProjectObjectModelLinker.VisibilityMaskForController, shownObjectSet.ToList(), true);
            }
            else
            {
                if (shown)
                {
                    projectObject.ModelLinker.UnHide(ProjectObjectModelLinker.VisibilityMaskForController);
                }
                else
                {
                    projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
                }
            }
        }
    }

    /// <summary>
    /// Unselected here means BIM instances that the project object selection does not contain.
    /// </summary>
    void SetUnselectedRootObjectsShown(bool shown)
    {
        foreach (var projectObject in BimInstances)
        {
            if (!Selection.Contains(projectObject))
            {
                SetRootObjectShown(projectObject, shown);
            }
        }
    }

    /// <summary>
    /// Acts on every BIM instance, whatever the selection. The view's button passes false, so each
    /// instance is unhidden.
    /// </summary>
    public void SetAllObjectsHidden(bool hidden)
    {
        foreach (var projectObject in BimInstances)
        {
            SetRootObjectShown(projectObject, !hidden);
        }
    }
}
