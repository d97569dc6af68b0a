/// <summary>
/// Deletes the selected ResourceInstance items once the user confirms.
/// </summary>
public interface IResourceInstanceDeleteController : IDeleteHandler<ResourceInstance>
{
}
