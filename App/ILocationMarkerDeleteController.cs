/// <summary>
/// Deletes the selected ILocationMarker items once the user confirms.
/// </summary>
public interface ILocationMarkerDeleteController : IDeleteHandler<ILocationMarker>
{
}
