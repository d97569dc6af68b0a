using TELSANIA.Resources;

/// <summary>
/// Deletes the selected ResourceData items once the user confirms.
/// </summary>
public interface IResourcePrefabDeleteController : IDeleteHandler<ResourceData>
{
}
