/*
 * Supplies the transform inspector with the scene objects behind the selected location markers.
 * The targets are converted to markers. Each marker is looked up in the shared
 * marker-to-transformable pairs, and only the markers found there contribute. The base class then
 * binds the refresh callbacks and applies inspector edits to that list.
 */
using System.Collections.Generic;
using VALVIDEX.Placement;
using Lorsania.Builder;

public class LocationMarkerTransformDataProvider : TransformablesDataProvider, IInspectorDataProvider
{
    public readonly ISelectableTransformables SelectableTransformables;

    public override Feature Feature => Features.LocationMarkers;

    public LocationMarkerTransformDataProvider(ISelectableTransformables selectableTransformables, ITransformableController transformableController) : base(transformableController)
    {
        SelectableTransformables = selectableTransformables;
    }

    protected override bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables)
    {
        if (!data.Targets.TryConvertAny(out List<ILocationMarker> markers))
        {
            transformables = null;
            return false;
        }

        var transformList = new List<ITransformableObject>();
        foreach (var marker in markers)
        {
            if (SelectableTransformables.Pairs.TryGetValue(marker, out var transformable))
            {
                transformList.Add(transformable);
            }
        }

        // A marker missing from Pairs is skipped without error, so a selection where no marker has
        // a pair returns false, just like a selection with no markers.
        if (transformList.IsNullOrEmpty())
        {
            transformables = null;
            return false;
        }

        transformables = transformList;
        return true;
    }
}
