/*
 * Lists the known projects as a multi-select menu and rebuilds the items when either the project
 * collection or the active-project collection changes. The "Refresh" action asks the object
 * controller to fetch projects again, and the new projects reach the list through those collection
 * events. Double-clicking a project, when the LiveAsBuilt feature is shown, requests deletion of
 * an active project and activates an inactive one. Dropdowns filter by active state and tenant,
 * and sorters order by name, active state or tenant.
 */
using System;
using UnityEngine;
using Esri.GameEngine.Geometry;
using Esri.ArcGISMapsSDK.Components;
using UnityEngine.Events;

public class LabProjectMenuController : SelectableMenuController
{
    public readonly IStreamObjectDataController ObjectController;
    public readonly ITwinProjectDeleteController DeleteController;
    public readonly ISensGridModels Models;
    public override bool SupportsMultiSelection => true;

    public LabProjectMenuController(IStreamObjectDataController objectController, ISensGridModels models, ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, ITwinProjectDeleteController deleteController) : base(model, selection, selectionTypeController)
    {
        ObjectController = objectController;
        Models = models;
        DeleteController = deleteController;

        // Starts empty until RefreshItems runs.
        model.HasContent.Value = false;
        model.ContentMessage.Value = "No Projects to Show.";
        InitializeActions();
        InitializeDropdowns();
        InitializeSorters();
        RefreshItems();

        // The constructor has already built the list once. From here on, changes to either
        // collection rebuild it.
        Models.Projects.OnCollectionModified += RefreshItems;
        Models.ActiveProjects.OnCollectionModified += RefreshItems;
    }

    public override void Dispose()
    {
        base.Dispose();
        Models.Projects.OnCollectionModified -= RefreshItems;
        Models.ActiveProjects.OnCollectionModified -= RefreshItems;
    }

    private void InitializeActions()
    {
        var refreshAction = new NamedAction("Refresh", RefreshLabs);
        Model.Actions.SetContents(new[] { refreshAction });
    }

    private void RefreshLabs()
    {
        // Returns at once and does not touch the items here; the rebuild happens when the models'
        // collections change.
        ObjectController.GetProjectsThenStartUpdates();
    }

    private void InitializeDropdowns()
    {
        if (Model.Dropdowns.Count > 0)
        {
            return;
        }

        // Sorts each item into one of three buckets: "Active", "Inactive", or "Unknown" when the
        // item is not a project.
        var activeFilter = new DropdownFilter("Active", (item) => (item.Selectable as LorsaniaSensGridProject) is { } project ? project.Active ? "Active" : "Inactive" : "Unknown" );

        var tenantFilter = new DropdownFilter("Tenant", item => (item.Selectable as LorsaniaSensGridProject)?.Project.TenantName ?? "Unknown");

        Model.Dropdowns.SetContents(new[] { activeFilter, tenantFilter });
    }

    private void InitializeSorters()
    {
        if (Model.Toggles.Count > 0)
        {
            return;
        }

        var alphabeticalComparer = MenuComparer.CreateNameComparer();

        // bool.CompareTo orders false before true, so in ascending order inactive projects come
        // before active ones.
        var activeComparer = MenuComparer.Create<LorsaniaSensGridProject>("Active", (a, b) => a.Active.Value.CompareTo(b.Active.Value));

        var tenantComparer = MenuComparer.Create<LorsaniaSensGridProject>("Tenant", (a, b) => NaturalComparer.Compare(a.Project.TenantName, b.Project.TenantName));

        Model.Sorters.SetContents(new[] { alphabeticalComparer, activeComparer, tenantComparer });
    }

    private void RefreshItems()
    {
        ClearItems();
        foreach (var project in Models.Projects)
        {
            AddItem(project);
        }
        Model.Items.SetContents(Items, false);
        Model.HasContent.Value = Items.Count > 0;
    }

    private void AddItem(LorsaniaSensGridProject lorsaniaProject)
    {
        var project = lorsaniaProject.Project;

        // For an active project with tenant "North", the secondary text reads "Active: North"; an
        // inactive one shows just "North".
        var tenantName = lorsaniaProject.Active ? $"Active: {project.TenantName}" : project.TenantName;

        var item = new SelectableMenuItemData(null, lorsaniaProject.Project.Name, tenantName, lorsaniaProject, IsSelected(lorsaniaProject));

        item.OnClick += OnDataClick;
        item.OnDoubleClick += (data) =>
        {
            OnDataDoubleClick(data);
            // When the feature is hidden, a double-click only does the base selection handling.
            // Otherwise a double-click toggles the project: an active one goes to the delete
            // controller and an inactive one is made active.
            if (Features.LiveAsBuilt.Level > FeatureLevel.Hide)
            {
                if (lorsaniaProject.Active)
                {
                    DeleteController.RequestDelete(lorsaniaProject);
                }
                else
                {
                    Models.SetActive(lorsaniaProject, true);
                }
            }
        };

        Items.Add(item);
    }
}
