/*
 * Fills a selectable menu with library resources from the resource cache, one item per resource
 * that has data and is not archived. The constructor sets up Group, Discipline and Type dropdowns
 * and a name sorter, then rebuilds the items, deferred, on the initial gather and on every later
 * OnGatheredResources until Dispose. A double click passes the item to the base handler, then, at
 * the Full feature level, asks the programme data controller to create a programme resource for
 * the active task.
 */
using VALVIDEX.Controller;
using TELSANIA.Resources;

public class LibraryResourcesMenuController : SelectableMenuController
{
    public readonly IResourceCache ResourceCache;
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IActiveTask ActiveTask;

    public override bool SupportsMultiSelection => false;

    public LibraryResourcesMenuController(
        IResourceCache resourceCache,
        IProgrammeDataController programmeDataController,
        IActiveTask activeTask,
        ISelectableMenuData model,
        ISelection selection,
        ISelectionTypeController selectionTypeController) : base(model, selection, selectionTypeController)
    {
        ResourceCache = resourceCache;
        ProgrammeDataController = programmeDataController;
        ActiveTask = activeTask;

        InitializeDropdowns();
        InitializeSorters();

        ResourceCache.OnGatheredResources += RefreshItemsDelayed;
        // The completion callback and the event both route to the same deferred refresh.
        ResourceCache.GatherResources(RefreshItemsDelayed);
    }

    public override void Dispose()
    {
        base.Dispose();
        ResourceCache.OnGatheredResources -= RefreshItemsDelayed;
    }

    private void InitializeDropdowns()
    {
        // Filters already present on the model are kept as they are and no new ones are added.
        if (Model.Dropdowns.Count > 0) {
            return;
        }

        DropdownFilter groupFilter = new("Group", static item => (item.Selectable as ResourceData).Group);
        DropdownFilter disciplineFilter = new("Discipline", static item => (item.Selectable as ResourceData).Discipline);
        DropdownFilter typeFilter = new("Type", static item => (item.Selectable as ResourceData).Type);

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
        MenuComparer nameComparer = new("A-Z", (SelectableMenuItemData a, SelectableMenuItemData b) =>
        {
            // Names are compared in natural order; equal names fall back to the Guid so their
            // relative order stays fixed between sorts.
            int cmp = NaturalComparer.Compare(a.Name, b.Name);
            if (cmp != 0)
            {
                return cmp;
            }
            ResourceData aData = a.Selectable as ResourceData;
            ResourceData bData = b.Selectable as ResourceData;
            return aData.Guid.CompareTo(bData.Guid);
        });

        Model.Sorters.SetContents(new MenuComparer[] {
            nameComparer,
        });
    }

    private void RefreshItemsDelayed()
    {
        // Deferred through DelayCall instead of rebuilding inline inside the cache callback.
        DelayCall.AddUnique(RefreshItems);
    }

    private void RefreshItems()
    {
        ClearItems();
        foreach (ResourceCache.Resource resource in ResourceCache)
        {
            AddItem(resource);
        }
        Model.Items.SetContents(Items);
    }

    private void AddItem(ResourceCache.Resource resource)
    {
        ResourceData data = resource.Data;
        if (data == null || data.IsArchived)
        {
            return;
        }

        // Details show how many programme resources use this resource, e.g. 3 gives "3", or an
        // empty string when there are none.
        string details = resource.ProgrammeResources.IsNullOrEmpty() ? string.Empty : resource.ProgrammeResources.Count.ToString();

        SelectableMenuItemData menuItem = new SelectableMenuItemData(resource.Thumbnail, data.Name, details, data, IsSelected(data), data.SearchTags);
        menuItem.OnClick += OnDataClick;

        // The local function captures this item's resource, so each item creates from its own
        // data.
        void DoCreateProgrammeResource(SelectableMenuItemData item)
        {
            OnDataDoubleClick(item);

            // Below Full, a double click still goes through the base handler but creates nothing.
            if (Features.LibraryResources.Level < FeatureLevel.Full)
            {
                return;
            }

            ProgrammeResourceCreateData createDescriptor = new(resource.Data, ActiveTask.Value);
            ProgrammeDataController.CreateResource(createDescriptor);
        }

        menuItem.OnDoubleClick += DoCreateProgrammeResource;

        Items.Add(menuItem);
    }
}
