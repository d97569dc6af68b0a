/*
 * Supplies the visibility set panel and rebuilds it whenever the active view's filter quality or
 * its visibility set collection changes. The last InspectorData passed to ProvideData is
 * remembered for this. The panel gets a select-model action for one set or a select-models action
 * for several. It also shows a combined element count and a quality dropdown that writes the
 * chosen quality to every selected set.
 */
using System.Collections.Generic;
using System.Linq;
using Deets;

public class VisibilitySetSettingsDataProvider : IInspectorDataProvider, System.IDisposable
{
    public readonly IActiveArView ActiveArView;
    public readonly IProjectObjectSelection ProjectObjectSelection;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IVisibilitySetCoordinator VisibilitySetCoordinator;
    public Feature Feature => Features.VisibilitySets;

    /// <summary>
    /// Null until the first ProvideData call, so change events that arrive before then are ignored.
    /// </summary>
    InspectorData _data;

    NamedAction _selectModelAction = new NamedAction("Select Model");
    NamedAction _selectModelsAction = new NamedAction("Select Models");

    public VisibilitySetSettingsDataProvider(IActiveArView activeArView, IProjectObjectSelection projectObjectSelection, IProjectObjectManager projectObjectManager, IVisibilitySetCoordinator visibilitySetCoordinator)
    {
        ActiveArView = activeArView;
        ProjectObjectSelection = projectObjectSelection;
        ProjectObjectManager = projectObjectManager;
        VisibilitySetCoordinator = visibilitySetCoordinator;

        // These subscriptions are removed only in Dispose, so each created instance must be
        // disposed.
        ActiveArView.CurrentFilterModeValueQuality.OnValueChanged += Refresh;
        ActiveArView.CurrentVisibilitySets.OnCollectionModified += Refresh;
    }

    public void Dispose()
    {
        ActiveArView.CurrentFilterModeValueQuality.OnValueChanged -= Refresh;
        ActiveArView.CurrentVisibilitySets.OnCollectionModified -= Refresh;
    }

    void Refresh()
    {
        if (_data == null) return;
        ProvideData(_data);
    }

    public void ProvideData(InspectorData data)
    {
        _data = data;
        if (data.Targets.TryConvertAll(out List<VisibilitySet> selectedVisibilitySets))
        {
            var settings = data.GetOrCreate<VisibilitySetSettingsData>().Value;

            // Several sets get the plural action, which selects the project objects of all of
            // them. Otherwise, only the first set's project object is selected.
            if (selectedVisibilitySets.Count > 1)
            {
                _selectModelsAction = _selectModelsAction.WithAction(() => SelectModels(selectedVisibilitySets.Select(vs => vs.projectObjectGUID).ToList()));
                settings.Actions.SetContents(new[] { _selectModelsAction });
            }
            else
            {
                _selectModelAction = _selectModelAction.WithAction(() => SelectModels(new List<string>() { selectedVisibilitySets[0].projectObjectGUID}));
                settings.Actions.SetContents(new[] { _selectModelAction });
            }

            var mixedElementString = new MixedValue<string>();
            var mixedQuality = new MixedValue<VisibilitySetQuality>();
            foreach (var vs in selectedVisibilitySets)
            {
                mixedQuality.SetValue(vs.Quality);
                mixedElementString.SetValue(vs.ElementsString);
            }
            settings.VisibleElementCount = mixedElementString.ToString();

            // Index -1 with the "Mixed" label marks differing qualities. Otherwise the index is
            // the shared quality's position in the enum names.
            settings.Quality.Value = new DropdownFieldData(mixedQuality.IsMixed ? -1 : EnumNames<VisibilitySetQuality>.GetIndex(mixedQuality.Value), EnumNames<VisibilitySetQuality>.Names.ToList(), "Mixed");
            // The handler is attached to the newly created dropdown data. The chosen index is
            // mapped back to an enum value through the same EnumNames order.
            settings.Quality.Value.SelectedIndex.OnValueChangedTo += (index) =>
            {
                VisibilitySetCoordinator.OnVisibilitySetQuality(selectedVisibilitySets, EnumNames<VisibilitySetQuality>.Values[index]);
            };

            FeatureEnforcer.Enforce(Feature, settings)?.AddReadonly("Quality");
        }
    }

    /// <summary>
    /// Any GUID the manager cannot resolve is skipped. The selection is replaced by the objects
    /// that were found, which may be an empty list.
    /// </summary>
    void SelectModels(List<string> projectObjectguids)
    {
        var projectObjects = new List<IProjectObject>();
        foreach (var guid in projectObjectguids)
        {
            if (ProjectObjectManager.TryGetProjectObject(guid, out var selectedProjectObject))
            {
                projectObjects.Add(selectedProjectObject);
            }
        }

        ProjectObjectSelection.SetContents(projectObjects);
    }
}
