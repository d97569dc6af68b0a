/*
 * When the inspector's only target converts to a MaterialData, builds a panel listing each project
 * object that uses that material, plus a "Select All Instances" action. ProvideData first strips
 * the callback from the shared _selectAction, so a button kept from an earlier target does
 * nothing. It gives the button a live callback only for an assigned material. GenerateFields then
 * adds one row per object whose instance set is not empty. SelectAllInstances rebuilds the scene
 * selection from the same per-object instance data.
 */
using System.Collections.Generic;
using Deets;

public class MaterialAssignmentDataProvider : IInspectorDataProvider
{
    private readonly ISelection Selection;
    private readonly ISubSelection SubSelection;

    public Feature Feature { get { return Features.Materials; } }

    private NamedAction _selectAction = new NamedAction("Select All Instances");

    public MaterialAssignmentDataProvider(ISelection selection, ISubSelection subSelection)
    {
        Selection = selection;
        SubSelection = subSelection;
    }

    public void ProvideData(InspectorData data)
    {
        // Cleared before the target check, so the button stays inert unless this pass finds an
        // assigned material.
        _selectAction = _selectAction.WithAction(null);

        MaterialData materialData;
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out materialData))
        {
            MaterialAssignmentData settings = data.GetOrCreate<MaterialAssignmentData>().Value;
            if (materialData.IsAssigned)
            {
                _selectAction = _selectAction.WithAction(() => SelectAllInstances(materialData));
            }

            // The null-conditional call adds the read-only override only when Enforce returns an
            // override object.
            FeatureEnforcer.Enforce(Feature, settings)?.AddReadonly(nameof(_selectAction));

            NamedActionList actionList = new NamedActionList
            {
                _selectAction
            };
            settings.Fields.Add(EventfulField.Create(string.Empty, actionList));

            if (!MaterialPreferences.MaterialsEnabled)
            {
                settings.Fields.Add(EventfulField.Create(string.Empty, "Custom materials are disabled"));
            }

            GenerateFields(settings, materialData);
        }
    }

    private void GenerateFields(DynamicInspectorItemData settings, MaterialData data)
    {
        foreach (IProjectObject projectObject in data.AssignedInstanceIds.Keys)
        {
            // Flatten turns this object's stored IDs into one set; objects left with no IDs get no
            // row.
            HashSet<int> instanceIds = MaterialData.Flatten(data.AssignedInstanceIds[projectObject]);
            if (instanceIds.IsNullOrEmpty())
            {
                continue;
            }

            // The label is the object's name and the button text is the instance count, e.g. "3".
            // Clicking it makes this object the whole selection and replaces its sub-selection
            // with exactly these IDs. The row callback selects only the object.
            settings.Fields.Add(EventfulField.Create
            (
                projectObject.SelectableName,
                new NamedAction($"{instanceIds.Count}", () =>
                {
                    Selection.SetContents(projectObject);
                    SubSelection.GetOrCreate(projectObject).SelectedIds.ApplySelection(SelectionType.New, instanceIds);
                }),
                false,
                () => Selection.SetContents(projectObject),
                typeof(LabelledFieldView)
            ));
        }
    }

    private void SelectAllInstances(MaterialData data)
    {
        // Clearing first means the Add calls below build a selection of only this material's
        // users, with SelectionType.Add accumulating IDs for each object.
        Selection.Clear();
        foreach (IProjectObject projectObject in data.AssignedInstanceIds.Keys)
        {
            HashSet<int> instanceIds = MaterialData.Flatten(data.AssignedInstanceIds[projectObject]);
            Selection.Add(projectObject);
            SubSelection.GetOrCreate(projectObject).SelectedIds.ApplySelection(SelectionType.Add, instanceIds);
        }
    }
}
