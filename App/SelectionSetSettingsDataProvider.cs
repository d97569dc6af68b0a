/*
 * Fills the selection set settings panel when exactly one selection set is the inspector target.
 * The panel shows an editable name, a row per model with its element count, and the Delete Set and
 * Select All actions. The model rows are rebuilt whenever a project object is loaded or removed,
 * through a handler that each ProvideData call replaces. Clicking a row's element count clears the
 * selection-set selection and selects those elements in that object's sub-selection.
 */
using Deets;
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using System.Collections.Generic;
using UnityEngine.Events;

public class SelectionSetSettingsDataProvider : IInspectorDataProvider
{
    public readonly ISelectionSetController Controller;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly ISelectionSetSelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly ISelection ObjectSelection;
    public readonly IProjectObjectController ProjectObjectController;
    public readonly ISelectionSetsDeleteController DeleteController;

    /// <summary>
    /// Kept so the next ProvideData call can unsubscribe it before building a new handler for the
    /// new target.
    /// </summary>
    private System.Action<IProjectObject> _onProjectObjectChanged;
    private EventfulValue<SelectionSetSettingsData> _currentData;

    public Feature Feature => Features.SelectionSets;

    private NamedAction _deleteAction = new NamedAction("Delete Set");
    private NamedAction _selectAllAction = new NamedAction("Select All");

    public SelectionSetSettingsDataProvider(
        ISelectionSetController controller,
        IProjectObjectManager projectObjectManager,
        ISelectionSetSelection selection,
        ISubSelection subSelection,
        ISelection objectSelection,
        IProjectObjectController projectObjectController,
        ISelectionSetsDeleteController deleteController)
    {
        Controller = controller;
        ProjectObjectManager = projectObjectManager;
        Selection = selection;
        SubSelection = subSelection;
        ObjectSelection = objectSelection;
        ProjectObjectController = projectObjectController;
        DeleteController = deleteController;
    }

    public void ProvideData(InspectorData data)
    {
        // Removing the previous handler first stops an earlier set's models from being gathered
        // into a panel that no longer shows it.
        ProjectObjectController.OnProjectObjectLoaded -= _onProjectObjectChanged;
        ProjectObjectController.OnProjectObjectRemoved -= _onProjectObjectChanged;

        _onProjectObjectChanged = null;
        _currentData = null;

        // If there is any target count other than one, or the target is not a SelectionSet, the
        // panel is left unfilled and no handler stays subscribed.
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out SelectionSet selectionSet))
        {
            _currentData = data.GetOrCreate<SelectionSetSettingsData>();
            var settings = _currentData.Value;

            settings.SelectionSetName.Value.Text.Value = selectionSet.Name;
            settings.SelectionSetName.Value.Text.OnValueChangedTo += value =>
            {
                RenameSet(selectionSet, value);
            };

            // Enforce can yield null, in which case the name field stays editable; otherwise the
            // name is marked read-only.
            Feature.Enforce(settings)?.AddReadonly(nameof(settings.SelectionSetName));

            _onProjectObjectChanged = (projectObject) =>
            {
                GatherSelectionSetModels(settings, selectionSet);
            };

            ProjectObjectController.OnProjectObjectLoaded += _onProjectObjectChanged;
            ProjectObjectController.OnProjectObjectRemoved += _onProjectObjectChanged;

            GatherSelectionSetModels(settings, selectionSet);

            _deleteAction = _deleteAction.WithAction(() =>
            {
                DeleteSet(selectionSet);
            });
            Feature.Enforce(ref _deleteAction);

            _selectAllAction = _selectAllAction.WithAction(() =>
            {
                SelectSet(selectionSet);
            });

            settings.Actions.SetContents(new[] { _deleteAction, _selectAllAction });
        }
    }

    private void GatherSelectionSetModels(SelectionSetSettingsData settings, SelectionSet selectionSet)
    {
        int index = 0;
        // Holds one row per model search id entry, filled in enumeration order through index.
        EventfulField[] models = new EventfulField[selectionSet.ModelSearchIds.Count];

        foreach (var modelInstances in selectionSet.ModelSearchIds)
        {
            List<int> runtimeInstanceIds = null;
            string fileName;
            string instances;
            IProjectObject _projectObject;

            // There are three cases. A loaded project object gives its file name and the count of
            // matched runtime ids. Data that is known but not loaded gives the file name with
            // Missing. An unknown key shows Missing with no instance text.
            if (ProjectObjectManager.TryGetProjectObject(modelInstances.Key, out _projectObject))
            {
                fileName = _projectObject.Data.ModelFileName;
                runtimeInstanceIds = _projectObject.ModelLinker.GetRuntimeInstanceIds(modelInstances.Value);
                instances = $"{runtimeInstanceIds.Count} Elements";
            }
            else if (ProjectObjectManager.TryFindProjectObjectData(modelInstances.Key, out ProjectObjectData data))
            {
                fileName = data.ModelFileName;
                instances = "Missing";
            }
            else
            {
                fileName = "Missing";
                instances = null;
            }

            // Without runtime ids, because the object is not loaded or nothing matched, the row is
            // plain text. Otherwise the count becomes a clickable action; for example, 12 matched
            // ids show "12 Elements" as a button.
            if (runtimeInstanceIds.IsNullOrEmpty())
            {
                models[index] = EventfulField.Create(fileName, instances, true);
            }
            else
            {
                // The lambda captures this iteration's project object and id list, so each row
                // selects only its own elements.
                NamedAction action = new NamedAction(instances, () =>
                {
                    Selection.Clear();
                    ObjectSelection.Add(_projectObject);

                    var subSelection = SubSelection.GetOrCreate(_projectObject);
                    subSelection.SelectedIds.ApplySelection(SelectionType.Explicit, runtimeInstanceIds);
                });
                models[index] = EventfulField.Create(fileName, action, false);
            }

            ++index;
        }

        settings.ModelSet = models;
        // Raising the value-changed event after replacing ModelSet lets the panel redraw the model
        // rows.
        _currentData.InvokeOnValueChanged();
    }

    private void RenameSet(SelectionSet set, MixedValue<string> label)
    {
        Controller.RenameSet(set, label.Value);
    }

    private void SelectSet(SelectionSet set)
    {
        Controller.SelectSet(set);
    }

    private void DeleteSet(SelectionSet set)
    {
        DeleteController.RequestDelete(set);
    }
}
