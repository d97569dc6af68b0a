/// <summary>
/// Deletes the selected IArGroundAnchor items once the user confirms.
/// </summary>
public interface IGroundAnchorDeleteController : IDeleteHandler<IArGroundAnchor>
{
}
