/*
 * Fills the inspector's AR view settings panel only when exactly one AR view is selected. Edits to
 * the name field rename the view through the data controller, and the Delete and Edit actions are
 * bound to that view. Read-only rows show its state, required device, storage and creation
 * details. Each ProvideData call rebinds the two stored actions to the view selected at that time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Deets;
using Lorsania;

public class ArViewSettingsDataProvider : IInspectorDataProvider
{
    public readonly IProjectArViewDataController DataController;
    public readonly IARViewsDeleteController DeleteController;
    public readonly IActiveArView ActiveArView;

    public Feature Feature => Features.ARViews;

    /// <summary>
    /// Held as fields and reassigned with WithAction on each ProvideData call, so the actions
    /// always target the view selected at that call.
    /// </summary>
    NamedAction _editAction = new NamedAction("Edit", null);
    NamedAction _deleteAction = new NamedAction("Delete", null);

    public ArViewSettingsDataProvider(IProjectArViewDataController dataController,
        IARViewsDeleteController deleteController, IActiveArView activeArView)
    {
        DataController = dataController;
        DeleteController = deleteController;
        ActiveArView = activeArView;
    }

    public void ProvideData(InspectorData data)
    {
        // A multi-selection or a target that is not an AR view leaves the panel untouched.
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out ArView selectedArView))
        {
            var settingsData = data.GetOrCreate<ArViewSettingsData>().Value;

            settingsData.ViewName.Value.Text.Value = selectedArView.SelectableName;
            settingsData.ViewName.Value.Text.OnValueChangedTo += value => RenameView(selectedArView, value.Value);
            Feature?.Enforce(settingsData)?.AddReadonly(nameof(ArViewSettingsData.ViewName));

            _deleteAction = _deleteAction.WithAction(() => DeleteController.RequestDelete(selectedArView));
            Feature.Enforce(ref _deleteAction);

            _editAction = _editAction.WithAction(() => EditView(selectedArView));
            Feature.Enforce(ref _editAction);

            settingsData.Actions.SetContents(new[] { _deleteAction, _editAction });

            // The storage value output here is shown below with two decimals, e.g. 12.345 is
            // displayed as "12.35 MB Storage".
            var filters = ArUtilities.GetPerformanceMetric(selectedArView.visibilitySets, out var storage);

            // A status value without a [Description] falls back to its enum name.
            var state = GetEnumDescription(selectedArView.status) ?? selectedArView.status.ToString();

            var requiredDevices = GetEnumDescription(filters);

            var displayableInfo = new List<EventfulField>
            {
                EventfulField.Create("State", state, true),
                EventfulField.Create("Required Device", requiredDevices, true),
                EventfulField.Create("Storage", $"{storage:F2} MB Storage", true),
                EventfulField.Create("Created By", selectedArView.createUserId, true),
                EventfulField.Create("Created Date", selectedArView.createTimestamp, true),
            };

            // The Legacy and Deprecated rows are appended only when their flag is set, so a view
            // with neither flag shows just the five base rows.
            if (selectedArView.isLegacy)
                displayableInfo.Add(EventfulField.Create("Legacy", "True", true));

            if (selectedArView.deprecated)
                displayableInfo.Add(EventfulField.Create("Deprecated", "True", true));

            settingsData.DisplayableInfo = displayableInfo.ToArray();
        }
    }

    void EditView(ArView view)
    {
        AREditorTab.Open();
        ActiveArView.EditNewView(view);
    }

    void RenameView(ArView view, string text) => DataController.Rename(view.guid, text);

    /// <summary>
    /// The value's [Description], or null when it has none.
    /// </summary>
    static string GetEnumDescription(Enum value)
        => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description;
}
