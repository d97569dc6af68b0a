/// <summary>
/// Exposes the shared selection typed to location markers.
/// </summary>
public class LocationMarkerSelection : TypedSelection<ILocationMarker>, ILocationMarkerSelection {
    public LocationMarkerSelection(ISelection selection)
        : base(selection) {}
}
