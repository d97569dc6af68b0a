/*
 * For one selected project object, lists each material on its renderers as a picker row with an
 * entity-count button, a toggle and a thumbnail. When the object has a sub-selection, only the
 * selected instances count. Below the rows come All, None and Apply Selected actions. ProvideData
 * gathers per-renderer instance IDs for each material, converts them to entity IDs and stores each
 * row's IDs in CurrentObjects for the bulk actions. Toggling a row reruns RefreshActions, which
 * enables the buttons to match the toggle states. Picking a material, for one row or for all
 * toggled rows, calls MaterialCustomizationController.SetMaterial with per-renderer entity ID
 * arrays.
 */
using System;
using System.Collections.Generic;
using Deets;

public class MaterialRenderDataProvider : IInspectorDataProvider, IDisposable
{
    public readonly ISelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly IMaterialDatas MaterialDatas;
    public readonly IInspectorView InspectorView;
    public readonly IMaterialCustomizationController MaterialCustomizationController;

    private readonly NamedAction SelectAllAction;
    private readonly NamedAction DeselectAllAction;
    private readonly NamedAction ApplySelectedAction;

    /// <summary>
    /// Maps each material to one instance ID set per renderer index; filled by
    /// GatherMaterialInstanceIDs and emptied again after each pass.
    /// </summary>
    private readonly Dictionary<MaterialData, HashSet<int>[]> MaterialToInstanceIDs = new Dictionary<MaterialData, HashSet<int>[]>();
    /// <summary>
    /// The current panel's rows with their per-renderer entity IDs; read by RefreshActions,
    /// SetAllData and SetAll.
    /// </summary>
    private readonly Dictionary<ObjectSelectorFieldViewData, HashSet<int>[]> CurrentObjects = new Dictionary<ObjectSelectorFieldViewData, HashSet<int>[]>();
    /// <summary>
    /// Thumbnail callbacks registered in the last pass, kept so the next ProvideData can unregister
    /// them.
    /// </summary>
    private readonly Dictionary<MaterialThumbnail, ObjectSelectorFieldViewData> ThumbnailToFieldData = new Dictionary<MaterialThumbnail, ObjectSelectorFieldViewData>();

    private IProjectObject _currentProjectObject;
    private MaterialRenderData _currentMaterialRenderData;

    private const string MaterialPickerViewHeader = "Pick a Material";

    /// <summary>
    /// GetMaterials puts this entry first in every picker list.
    /// </summary>
    private readonly MaterialData DefaultMaterialData = new MaterialData(null, new MaterialMetaData() { Name = "Default" }, "Default", true, false)
    {
        Name = "Default",
        SortOverride = -1
    };

    /// <summary>
    /// One reused list: each GetMaterials call clears and refills it, so all callers get the same
    /// instance.
    /// </summary>
    private readonly List<MaterialData> Materials = new List<MaterialData>();

    public Feature Feature { get { return Features.Materials; } }

    public MaterialRenderDataProvider(ISelection selection, ISubSelection subSelection, IMaterialDatas materialDatas, IInspectorView inspectorView, IMaterialCustomizationController materialCustomizationController)
    {
        Selection = selection;
        SubSelection = subSelection;
        MaterialDatas = materialDatas;
        InspectorView = inspectorView;
        MaterialCustomizationController = materialCustomizationController;

        SelectAllAction = new NamedAction("All", () => SetAllData(true));
        DeselectAllAction = new NamedAction("None", () => SetAllData(false));
        // Apply Selected reads _currentProjectObject when clicked, not when built.
        ApplySelectedAction = new NamedAction("Apply Selected", () => SetAll(_currentProjectObject));

        // The inspector refreshes when the sub-selection changes, when a material changes and when
        // the materials preference is toggled.
        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
        MaterialCustomizationController.OnMaterialChanged += OnMaterialChanged;
        MaterialPreferences.MaterialsEnabled.OnValueChanged += InspectorView.RefreshDelayed;
    }

    /// <summary>
    /// Removes the three handlers added in the constructor; until then those sources hold
    /// references to this provider.
    /// </summary>
    public void Dispose()
    {
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
        MaterialCustomizationController.OnMaterialChanged -= OnMaterialChanged;
        MaterialPreferences.MaterialsEnabled.OnValueChanged -= InspectorView.RefreshDelayed;
    }

    private void OnSubSelectionChanged(ObjectSubSelection subSelection)
    {
        InspectorView.RefreshDelayed();
    }

    public void ProvideData(InspectorData data)
    {
        MaterialToInstanceIDs.Clear();
        _currentProjectObject = null;
        _currentMaterialRenderData = null;

        // Unregisters the previous rows' callbacks, so old field data stops receiving thumbnails.
        foreach (var item in ThumbnailToFieldData)
        {
            item.Key.Unregister(item.Value.SetThumbnail);
        }

        ThumbnailToFieldData.Clear();

        IProjectObject projectObject;
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out projectObject))
        {
            ProvideData(data, projectObject);
        }
    }

    private void ProvideData(InspectorData data, IProjectObject projectObject)
    {
        _currentProjectObject = projectObject;
        // While _currentMaterialRenderData is null, RefreshActions stops early, so rows kept from
        // an earlier pass do nothing.
        CurrentObjects.Clear();

        HashSet<int>[] instanceIdFilter = null;

        ObjectSubSelection subSelection;
        if (SubSelection.TryGet(projectObject, out subSelection))
        {
            // With a sub-selection, the same set of recursively selected instance IDs filters
            // every renderer. For example, three renderers give an array of three references to
            // one set; with no sub-selection the null filter keeps every instance.
            if (subSelection.SelectedIds.Count > 0)
            {
                HashSet<int> allInstanceIDs = subSelection.RecursivelySelectedInstanceIDSet;
                instanceIdFilter = new HashSet<int>[projectObject.SubObjectMaterials.RendererCount];
                for (int i = 0; i < instanceIdFilter.Length; i++)
                {
                    instanceIdFilter[i] = allInstanceIDs;
                }
            }
        }

        projectObject.SubObjectMaterials.GatherMaterialInstanceIDs(MaterialToInstanceIDs, instanceIdFilter);
        // No materials were found, so no panel is created.
        if (MaterialToInstanceIDs.Count == 0)
        {
            return;
        }

        _currentMaterialRenderData = data.GetOrCreate<MaterialRenderData>().Value;

        if (!MaterialPreferences.MaterialsEnabled)
        {
            _currentMaterialRenderData.Fields.Add(EventfulField.Create(string.Empty, "Custom materials are disabled"));
        }

        foreach (KeyValuePair<MaterialData, HashSet<int>[]> materialInstanceIDs in MaterialToInstanceIDs)
        {
            MaterialData materialData = materialInstanceIDs.Key;
            HashSet<int>[] instanceIDs = materialInstanceIDs.Value;
            int entityCount;
            // The entity IDs per renderer are used when setting the material, and their total
            // labels the count button.
            HashSet<int>[] entityIDs = InstanceIDsToEntityIDs(projectObject, instanceIDs, out entityCount);

            NamedAction entityCountAction = new NamedAction(entityCount.ToString(), () =>
            {
                // Clicking the count replaces the object's sub-selection with exactly this
                // material's instances.
                SubSelection.SetSelection(projectObject, new List<int>(MaterialData.Flatten(instanceIDs)));
            });

            ObjectSelectorFieldViewData fieldViewData = new ObjectSelectorFieldViewData
            (
                MaterialPickerViewHeader,
                materialData,
                GetMaterials,
                MaterialPreferences.MaterialsEnabled ? (selected) => { SetMaterial(projectObject, entityIDs, selected); } : null,
                entityCountAction
            );
            fieldViewData.Toggleable = MaterialPreferences.MaterialsEnabled;

            CurrentObjects.Add(fieldViewData, entityIDs);
            fieldViewData.IsToggled.OnValueChanged += RefreshActions;
            materialData.Thumbnail.GetThumbnail(fieldViewData.SetThumbnail);
            ThumbnailToFieldData.Add(materialData.Thumbnail, fieldViewData);

            // The row is read-only when the feature cannot write, and clicking the row selects the
            // material itself.
            EventfulField field = EventfulField.Create
            (
                materialInstanceIDs.Key.Name,
                fieldViewData,
                !Feature.CanWrite,
                () =>  Selection.SetContents(materialData)
            );

            _currentMaterialRenderData.Fields.Add(field);
        }

        RefreshActions();
        // Each row now holds its own arrays, so the map is emptied.
        MaterialToInstanceIDs.Clear();
    }

    private static HashSet<int>[] InstanceIDsToEntityIDs(IProjectObject projectObject, HashSet<int>[] instanceIDsPerRenderer, out int entityCount)
    {
        entityCount = 0;
        // Renderers without instances keep a null slot. For example, renderer 0 with 2 entities,
        // renderer 1 empty and renderer 2 with 3 give [set, null, set] and entityCount 5.
        HashSet<int>[] entityIDsPerRenderer = new HashSet<int>[instanceIDsPerRenderer.Length];
        for (int i = 0; i < instanceIDsPerRenderer.Length; i++)
        {
            HashSet<int> instanceIDs = instanceIDsPerRenderer[i];
            if (instanceIDs.IsNullOrEmpty())
            {
                continue;
            }

            HashSet<int> entityIDs = new HashSet<int>();

            projectObject.ModelLinker.InstanceIdsToEntityIds(instanceIDs, entityIDs);

            entityIDsPerRenderer[i] = entityIDs;
            entityCount += entityIDs.Count;
        }

        return entityIDsPerRenderer;
    }

    private void RefreshActions()
    {
        if (_currentProjectObject == null)
        {
            return;
        }

        if (_currentMaterialRenderData == null)
        {
            return;
        }

        // isMixed becomes true if any row is toggled. With one of three rows toggled, all three
        // buttons work. With no rows, allSelected and noneSelected both stay true and isMixed
        // stays false, so every button is disabled.
        bool isMixed = false;
        bool allSelected = true;
        bool noneSelected = true;
        foreach (ObjectSelectorFieldViewData fieldViewData in CurrentObjects.Keys)
        {
            isMixed |= fieldViewData.IsToggled;
            allSelected &= fieldViewData.IsToggled;
            noneSelected &= !fieldViewData.IsToggled;
        }

        bool isDisabled = !MaterialPreferences.MaterialsEnabled || !Feature.CanWrite;

        NamedAction selectAllAction = SelectAllAction.WithoutActionIf(isDisabled || allSelected);
        NamedAction deselectAllAction = DeselectAllAction.WithoutActionIf(isDisabled || noneSelected);
        NamedAction applySelectedAction = ApplySelectedAction.WithoutActionIf(isDisabled || !isMixed);

        _currentMaterialRenderData.Actions.SetContents(new[] { selectAllAction, deselectAllAction, applySelectedAction }, true);
    }

    private void SetAllData(bool value)
    {
        foreach (ObjectSelectorFieldViewData fieldViewData in CurrentObjects.Keys)
        {
            fieldViewData.IsToggled.OnValueChanged -= RefreshActions; //Unsubscribe in case listeners don't remove themselves when value set
            fieldViewData.IsToggled.SetValue(value);
            fieldViewData.IsToggled.OnValueChanged += RefreshActions;
        }

        // A single refresh after every toggle has been set.
        RefreshActions();
    }

    private void SetAll(IProjectObject projectObject)
    {
        // After a material is picked, the toggled rows' entity IDs are merged by renderer index.
        // For example, rows [{1}, null] and [{2}, {5}] give [{1,2}, {5}]. If no toggled row has
        // IDs, nothing is applied.
        IPopupFactory<IObjectSelectorMenu>.Create().SetItems(MaterialPickerViewHeader, null, GetMaterials(), null, (ISelectable selectable) =>
        {
            HashSet<int>[] selectedEntityIDs = new HashSet<int>[projectObject.SubObjectMaterials.RendererCount];
            bool anySelected = false;
            foreach (var item in CurrentObjects)
            {
                if (!item.Key.IsToggled)
                {
                    continue;
                }

                for (int i = 0; i < item.Value.Length; i++)
                {
                    HashSet<int> entityIDs = item.Value[i];
                    if (entityIDs.IsNullOrEmpty())
                    {
                        continue;
                    }

                    (selectedEntityIDs[i] ?? (selectedEntityIDs[i] = new HashSet<int>())).UnionWith(entityIDs);
                   
                    anySelected = true;
                }
            }

            if (!anySelected)
            {
                return;
            }

            SetMaterial(projectObject, selectedEntityIDs, selectable);
        });
    }

    private List<MaterialData> GetMaterials()
    {
        Materials.Clear();
        Materials.Add(DefaultMaterialData);
        Materials.AddRange(MaterialDatas.Values);
        return Materials;
    }

    private void SetMaterial(IProjectObject projectObject, HashSet<int>[] entityIDsPerRenderer, ISelectable materialData)
    {
        // A picked item that is not a MaterialData reaches the controller as null.
        MaterialCustomizationController.SetMaterial(projectObject, entityIDsPerRenderer, materialData as MaterialData);
    }

    private void OnMaterialChanged(IProjectObject projectObject)
    {
        // Only changes to an object among the sub-selection targets trigger a refresh.
        if (SubSelection.Targets.Contains(projectObject))
        {
            InspectorView.RefreshDelayed();
        }
    }
}
