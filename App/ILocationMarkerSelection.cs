/// <summary>
/// The ILocationMarker items in the shared selection.
/// </summary>
public interface ILocationMarkerSelection : ITypedSelection<ILocationMarker>
{
}
