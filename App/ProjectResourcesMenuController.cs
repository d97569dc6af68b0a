/*
 * Lists programme resources from the resource cache, one item per programme resource, whose
 * selectable is its assignment to the active task when one exists and the programme resource
 * itself otherwise. Mobilized, Available and In Task toggles choose which items show and what
 * detail text they carry; Group, Discipline and Type dropdowns and a name sorter complete the
 * filters. Items rebuild, deferred, when the active task changes or the cache gathers, while
 * assignment changes and toggle switches only rewrite details. Selection and scrolling treat an
 * assignment as standing for its instances.
 */
using VALVIDEX.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using TELSANIA.Resources;

public class ProjectResourcesMenuController : SelectableMenuController
{
    public readonly IActiveTask ActiveTask;
    public readonly IResourceCache ResourceCache;
    public readonly IResourceAssignmentModels AssignmentModels;
    public readonly IAdminMode AdminMode;
    public readonly IModifierKeys ModifierKeys;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IResourceInstanceSelection ResourceSelection;

    /// <summary>
    /// Kept as fields so RefreshItemDetails can tell the current toggle apart by reference.
    /// </summary>
    private ToggleFilter _mobilized;
    private ToggleFilter _available;
    private ToggleFilter _inTask;

    public override bool SupportsMultiSelection => false;

    public ProjectResourcesMenuController(
        ISelectableMenuData model,
        ISelection selection,
        ISelectionTypeController selectionTypeController,
        IActiveTask activeTask,
        IResourceCache resourceCache,
        IResourceAssignmentModels assignmentModels,
        IAdminMode adminMode,
        IModifierKeys modifierKeys,
        IProjectTimeline projectTimeline,
        IResourceInstanceSelection resourceSelection) : base(model, selection, selectionTypeController)
    {
        ActiveTask = activeTask;
        ResourceCache = resourceCache;
        AssignmentModels = assignmentModels;
        AdminMode = adminMode;
        ModifierKeys = modifierKeys;
        ProjectTimeline = projectTimeline;
        ResourceSelection = resourceSelection;

        InitializeToggles();
        InitializeDropdowns();
        InitializeSorters();

        ActiveTask.OnValueChanged += RefreshItemsDelayed;
        ResourceCache.OnGatheredResources += RefreshItemsDelayed;
        AssignmentModels.OnAssignmentChanged += OnAssignmentChanged;
        Model.CurrentToggle.OnValueChanged += RefreshItemDetails;

        ResourceCache.GatherResources(RefreshItemsDelayed);
    }

    public override void Dispose()
    {
        base.Dispose();
        ActiveTask.OnValueChanged -= RefreshItemsDelayed;
        ResourceCache.OnGatheredResources -= RefreshItemsDelayed;
        AssignmentModels.OnAssignmentChanged -= OnAssignmentChanged;
        Model.CurrentToggle.OnValueChanged -= RefreshItemDetails;
    }

    private void RefreshItemDetails()
    {
        ToggleFilter toggle = Model.CurrentToggle.Value;
        if (toggle == null)
        {
            return;
        }

        foreach (SelectableMenuItemData item in Items)
        {
            ISelectable selectable = item.Selectable;

            ResourceTaskAssignment assignment = selectable as ResourceTaskAssignment;
            // An assignment is resolved to its programme resource so both kinds of item get the
            // same details.
            ProgrammeResource programmeResource = assignment is null ? selectable as ProgrammeResource : assignment.Resource;
            if (programmeResource is not null)
            {
                // Allocation is the number of allocation entries, e.g. 4 gives "4 Mobilized".
                float allocation = programmeResource.Allocation.Count;
                if (toggle == _mobilized)
                {
                    item.Details.Value = $"{allocation} Mobilized";
                }
                else if (toggle == _available)
                {
                    ProgrammeTask task = ActiveTask.Value;
                    // With no active task the availability is 0, giving e.g. "0/4 Available".
                    float availability = task == null ? 0f : programmeResource.GetAvailability(task);
                    item.Details.Value = $"{availability}/{allocation} Available";
                }
                else if (toggle == _inTask)
                {
                    ProgrammeTask task = ActiveTask.Value;
                    ResourceTaskAssignment taskAssignment = programmeResource.GetTaskAssignment(task);
                    float amount = taskAssignment == null ? 0f : taskAssignment.Amount;
                    string guid = taskAssignment?.GUID;
                    // An assignment counts as placed when its GUID has a resource model, e.g. an
                    // unplaced one reads "Not Placed - 2/4 In Task".
                    bool isPlaced = !string.IsNullOrEmpty(guid) && AssignmentModels.AssignmentGuidToResourceModel.ContainsKey(guid);
                    item.Details.Value = $"{(isPlaced ? "" : "Not Placed - ")}{amount}/{allocation} In Task";
                }
                else
                {
                    item.Details.Value = null;
                }

                // The archived tag is appended after the details are written, and only in admin
                // mode.
                if (AdminMode.Value)
                {
                    TryAppendArchivedTag(programmeResource.Guid, item);
                }
            }
        }
    }

    private void OnAssignmentChanged(string guid)
    {
        // The GUID is not used: every item's details are refreshed, deferred.
        DelayCall.AddUnique(RefreshItemDetails);
    }

    private void InitializeToggles()
    {
        // Existing toggles are taken by position, so the model must hold them in the order set
        // below.
        if (Model.Toggles.Count > 0)
        {
            _mobilized = Model.Toggles.ElementAt(0);
            _available = Model.Toggles.ElementAt(1);
            _inTask = Model.Toggles.ElementAt(2);
            return;
        }

        _mobilized = new("Mobilized", static item => true);

        // Not static because it reads the active task.
        _available = new("Available", item => {
            float availability = ActiveTask.Value == null
                ? 0f
                : item.Selectable is ResourceTaskAssignment selection
                    ? selection.Resource.GetAvailability(ActiveTask.Value)
                    : item.Selectable is ProgrammeResource groupSelection
                        ? groupSelection.GetAvailability(ActiveTask.Value)
                        : 0f;

            // Availability at or below 1e-05 counts as none.
            return availability > 1e-05f;
        });

        // Only items built with an assignment to the active task pass.
        _inTask = new("In Task", static item => item.Selectable is ResourceTaskAssignment);

        Model.Toggles.SetContents(new ToggleFilter[] {
            _mobilized,
            _available,
            _inTask,
        });
    }

    private void InitializeDropdowns()
    {
        if (Model.Dropdowns.Count > 0)
        {
            return;
        }

        // Items that are neither kind fall under "Unknown".
        DropdownFilter groupFilter = new("Group", static item => item.Selectable is ResourceTaskAssignment assignment ? assignment.Resource.Group : item.Selectable is ProgrammeResource resource ? resource.Group : "Unknown");
        DropdownFilter disciplineFilter = new("Discipline", static item => item.Selectable is ResourceTaskAssignment assignment ? assignment.Resource.Discipline : item.Selectable is ProgrammeResource resource ? resource.Discipline : "Unknown");
        DropdownFilter typeFilter = new("Type", static item => item.Selectable is ResourceTaskAssignment assignment ? assignment.Resource.Type : item.Selectable is ProgrammeResource resource ? resource.Type : "Unknown");

        Model.Dropdowns.SetContents(new DropdownFilter[] {
            groupFilter,
            disciplineFilter,
            typeFilter,
        });
    }

    private void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }
        MenuComparer nameComparer = MenuComparer.CreateNameComparer();
        Model.Sorters.SetContents(new MenuComparer[] {
            nameComparer,
        });
    }

    private void RefreshItemsDelayed()
    {
        DelayCall.AddUnique(RefreshItems);
    }

    private void RefreshItems()
    {
        ClearItems();

        foreach (ResourceCache.Resource resource in ResourceCache)
        {
            foreach (ProgrammeResource programmeResource in resource.ProgrammeResources)
            {
                // With no active task, no assignment is looked up and every item uses its
                // programme resource.
                ResourceTaskAssignment assignment = ActiveTask.Value?.GetResourceAssignment(programmeResource);
                AddItem(resource, programmeResource, assignment);
            }
        }

        Model.Items.SetContents(Items);
        // New items start with null details, so the toggle change is raised again to refill them.
        if (Model.CurrentToggle.Value != null)
        {
            Model.CurrentToggle.InvokeOnValueChanged();
        }
    }

    private void AddItem(ResourceCache.Resource resource, ProgrammeResource programmeResource, ResourceTaskAssignment assignment)
    {
        ResourceData data = resource.Data;
        if (data is null || programmeResource is null)
        {
            return;
        }

        ISelectable selectable = assignment is not null ? assignment : programmeResource;

        SelectableMenuItemData menuItem = new(
            resource.Thumbnail,
            programmeResource.Name,
            null,
            selectable,
            IsSelected(selectable),
            data.SearchTags);

        menuItem.OnClick += OnDataClick;
        menuItem.OnDoubleClick += item =>
        {
            OnDataDoubleClick(item);
            // Focusing runs only for resources with task assignments; the base double-click
            // handling runs either way.
            if (programmeResource.HasTaskAssignments)
            {
                ResourceSelection.SelectResourceAndFocusNearestTask(programmeResource);
            }
        };

        Items.Add(menuItem);
    }

    protected override void TryScrollToRow(ISelectable selectable)
    {
        foreach (SelectableMenuItemData item in Items)
        {
            // A selected instance scrolls to the assignment row that contains it; otherwise the
            // base lookup runs.
            if (item.Selectable is ResourceTaskAssignment assignment && assignment.Instances.Contains(selectable))
            {
                Model.ScrollToItem(item);
                return;
            }
        }
        base.TryScrollToRow(selectable);
    }

    protected override void CollectSelectables(ISelectable from, List<ISelectable> selectables)
    {
        // An assignment with instances selects those instances; one with none falls back to the
        // base collection.
        if (from is ResourceTaskAssignment assignment && !assignment.Instances.IsNullOrEmptyR())
        {
            selectables.AddRange(assignment.Instances);
            return;
        }

        base.CollectSelectables(from, selectables);
    }

    protected override bool IsSelected(ISelectable selectable)
    {
        // An assignment row also counts as selected when any of its instances is.
        return base.IsSelected(selectable) || selectable is ResourceTaskAssignment assignment && assignment.Instances.Any(instance => IsSelected(instance));
    }

    private void TryAppendArchivedTag(string guid, SelectableMenuItemData item)
    {
        // Nothing is appended unless the cache reports UpToDate.
        if (ResourceCache.CurrentState != TELSANIA.Resources.ResourceCache.State.UpToDate)
        {
            return;
        }
        ResourceCache.Resource resource = ResourceCache.TryGetResource(guid);
        if (resource is null || !resource.Data.IsArchived)
        {
            return;
        }

        // Empty details become "[Archived]"; otherwise the tag is added, e.g. "2/4 Available
        // [Archived]".
        if (string.IsNullOrEmpty(item.Details.Value))
        {
            item.Details.Value = "[Archived]";
            return;
        }

        item.Details.Value += " [Archived]";
    }
}
