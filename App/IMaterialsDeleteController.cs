/// <summary>
/// Deletes the selected MaterialData items once the user confirms.
/// </summary>
public interface IMaterialsDeleteController : IDeleteHandler<MaterialData>
{
}
