/*
 * Builds the image target settings panel when every target converts to a location marker. It shows
 * a possibly mixed name, renames all selected markers when the name is edited, and offers a Delete
 * action.
 */
using System.Collections.Generic;

public class LocationMarkerSettingsDataProvider : IInspectorDataProvider
{
    public readonly ILocationMarkerCoordinator LocationMarkerCoordinator;
    public readonly ILocationMarkerDeleteController DeleteController;
    public Feature Feature => Features.LocationMarkers;

    private NamedAction _deleteModelsAction = new NamedAction("Delete");

    public LocationMarkerSettingsDataProvider(ILocationMarkerCoordinator locationMarkerCoordinator, ILocationMarkerDeleteController deleteController)
    {
        LocationMarkerCoordinator = locationMarkerCoordinator;
        DeleteController = deleteController;
    }

    public void ProvideData(InspectorData data)
    {
        if (data.Targets.TryConvertAll(out List<LocationMarker> selectedLocationMarkers))
        {
            // A single marker whose transform is NaN gets no panel at all. Selections with more
            // than one marker skip this check.
            if (selectedLocationMarkers.TryGetOnlyOne(out var selectedLocationMarker))
            {
                if (selectedLocationMarker.Transform.IsNaN)
                {
                    return;
                }
            }

            var settings = data.GetOrCreate<LocationMarkerSettingsData>().Value;

            var mixedName = new MixedValue<string>();
            foreach (var locationMarker in selectedLocationMarkers)
            {
                mixedName.SetValue(locationMarker.Name);
            }
            settings.Name.Value.Text.Value = mixedName;
            // An edit renames every selected marker to the same entered value.
            settings.Name.Value.Text.OnValueChangedTo += value => LocationMarkerCoordinator.RenameMarkers(selectedLocationMarkers, value.Value);

            FeatureEnforcer.Enforce(Feature, settings)?.AddReadonly("Name");

            // The action captures the current selection list. Its result is stored back so that
            // the feature check applies to the latest action.
            _deleteModelsAction = _deleteModelsAction.WithAction(() => DeleteController.RequestDelete(selectedLocationMarkers, null));
            FeatureEnforcer.Enforce(Feature, ref _deleteModelsAction);

            settings.Actions.SetContents(new[] { _deleteModelsAction });
        }
    }
}
