/*
 * Shows the active alerts as a selectable menu and rebuilds the whole item list each time the
 * alert collection changes. The constructor sets up toggles, sorters and dropdowns, then builds
 * the first list. Double-clicking an item sends the user to the alert: the timeline moves if the
 * alert lies outside the loaded device data, and otherwise the follower focuses on the alert's
 * object and time. Dispose removes the collection handler added in the constructor.
 */
using System;
using UnityEngine;

public class LabAlertMenuController : SelectableMenuController
{
    public readonly ISensGridAlertsController AlertsController;
    public readonly IStreamObjectFollower Follower;
    public readonly IStreamTimeline StreamTimeline;

    public LabAlertMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, ISensGridAlertsController alertsController, IStreamObjectFollower follower, IStreamTimeline streamTimeline) : base(model, selection, selectionTypeController)
    {
        AlertsController = alertsController;
        Follower = follower;
        StreamTimeline = streamTimeline;

        // Each change to ActiveAlerts rebuilds every item rather than patching the list; Dispose
        // removes this handler.
        AlertsController.ActiveAlerts.OnCollectionModified += RefreshItems;

        Model.ContentMessage.SetValue("No Alerts to Show.");

        // Each Initialize method returns early if the model already holds entries of its kind, so
        // a model that is already set up keeps its existing toggles, sorters and dropdowns.
        InitializeToggles();
        InitializeSorters();
        InitializeDropdowns();
        RefreshItems();
    }

    public override void Dispose()
    {
        AlertsController.ActiveAlerts.OnCollectionModified -= RefreshItems;
        base.Dispose();
    }

    private void InitializeToggles()
    {
        if (Model.Toggles.Count > 0)
        {
            return;
        }

        var allFilter = ToggleFilter.Create<LorsaniaSensGridAlert>("All", item => true);

        var recentFilter = ToggleFilter.Create<LorsaniaSensGridAlert>("Recent", item => true);

        Model.Toggles.SetContents(new[] { allFilter, recentFilter });
    }

    private void InitializeSorters()
    {
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        var alphabeticalComparer = MenuComparer.CreateNameComparer();

        // SortableDate uses the "s" timestamp format, so comparing the strings follows time order,
        // as in "2020-01-02T…" before "2020-01-10T…".
        var dateComparer = MenuComparer.Create<LorsaniaSensGridAlert>("Triggered Date", (a, b) => a.SortableDate.CompareTo(b.SortableDate));

        var typeComparer = MenuComparer.Create<LorsaniaSensGridAlert>("Type", (a, b) => NaturalComparer.Compare(a.AlertType?.Name, b.AlertType?.Name));

        Model.Sorters.SetContents(new[] { alphabeticalComparer, dateComparer, typeComparer });
    }

    private void InitializeDropdowns()
    {
        if (Model.Dropdowns.Count > 0)
        {
            return;
        }

        // Alerts with no type or code are grouped under "Unknown".
        var typeFilter = new DropdownFilter("Type", (item) => (item.Selectable as LorsaniaSensGridAlert)?.AlertType?.Name ?? "Unknown");

        var codeFilter = new DropdownFilter("Code", item => (item.Selectable as LorsaniaSensGridAlert)?.Code ?? "Unknown");

        Model.Dropdowns.SetContents(new[] { typeFilter, codeFilter });
    }

    private void RefreshItems()
    {
        ClearItems();
        // ActiveAlerts holds groups of alerts, and they are flattened into one list in the order
        // the collection enumerates them.
        foreach (var alerts in AlertsController.ActiveAlerts.Values)
        {
            foreach (var alert in alerts)
            {
                AddItem(alert);
            }
        }
        Model.Items.SetContents(Items, false);
        // HasContent is false only when no group holds any alert.
        Model.HasContent.Value = Items.Count > 0;
    }

    private void AddItem(LorsaniaSensGridAlert alert)
    {
        // The label puts name and code on two lines, with the date as secondary text. IsSelected
        // carries the current selection over, so a rebuild keeps highlighted items highlighted.
        var item = new SelectableMenuItemData(null, alert.Name + "\n" + alert.Code, alert.DateLabel, alert, IsSelected(alert), alert.StreamObject?.SearchTags);
        item.OnClick += OnDataClick;
        item.OnDoubleClick += (data) =>
        {
            OnDataDoubleClick(data);
            // check if the alert is outside the device data range
            if (alert.Date < StreamTimeline.DeviceDataRange.Value.DeviceTimeStart || alert.Date > StreamTimeline.DeviceDataRange.Value.DeviceTimeEnd)
            {
                StreamTimeline.GoToDateWithOffset(alert.Date);
            }
            else
            {
                Follower.FocusObjectAndTime(alert.StreamObject, alert.Date);
            }
        };
        item.Colour.Value = alert.Color;
        Items.Add(item);
    }
}
