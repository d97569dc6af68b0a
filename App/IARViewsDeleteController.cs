/// <summary>
/// Deletes the selected ArView items once the user confirms.
/// </summary>
public interface IARViewsDeleteController : IDeleteHandler<ArView>
{
}
