/*
 * Deletes the selected location markers as an undoable step. Only markers with a valid transform
 * pass the filter. OnDelete pairs a delegate that re-adds the markers with one that removes them
 * from the shared marker list, calls Do, and passes the result to the undo history.
 */
using System.Collections.Generic;

public class LocationMarkerDeleteController : DeleteHandler<ILocationMarker>, ILocationMarkerDeleteController
{
    private readonly ILocationMarkers _locationMarkers;
    private readonly IUndoRedo _undoRedo;
    public override DeletePriority Priority => DeletePriority.LocationMarkers;
    public override Feature Feature => Features.LocationMarkers;

    public LocationMarkerDeleteController(
        IDeleteManager deleteManager,
        ILocationMarkerSelection locationMarkerSelection,
        ILocationMarkers locationMarkers,
        IUndoRedo undoRedo
    ) : base(deleteManager, locationMarkerSelection)
    {
        _locationMarkers = locationMarkers;
        _undoRedo = undoRedo;
    }

    public override IEnumerable<ILocationMarker> FilterDeletableItems(IEnumerable<ILocationMarker> locationMarkers)
    {
        foreach (var marker in locationMarkers)
        {
            if (marker.Transform.IsValid)
            {
                yield return marker;
            }
        }
    }

    protected override void OnDelete(IEnumerable<ILocationMarker> locationMarkers)
    {
        _undoRedo.Add(
            new UndoRedoDelegates(
                    () =>
                    {
                        var hasAddedChanges = false;
                        // Both delegates enumerate the captured locationMarkers sequence again
                        // each time they run.
                        foreach (var locationMarker in locationMarkers)
                        {
                            // AddIfNew skips markers that are already present, so the result is
                            // true only when at least one marker was actually added.
                            hasAddedChanges |= _locationMarkers.AllMarkers.AddIfNew(locationMarker);
                        }

                        return hasAddedChanges;
                    },
                    () =>
                    {
                        var hasAddedChanges = false;
                        foreach (var locationMarker in locationMarkers)
                        {
                            // Despite the variable name, this tracks removals: the result is true
                            // when any marker was removed from the list.
                            hasAddedChanges |= _locationMarkers.AllMarkers.Remove(locationMarker);
                        }

                        return hasAddedChanges;
                    }
                )
                .Do()
        );
    }
}
