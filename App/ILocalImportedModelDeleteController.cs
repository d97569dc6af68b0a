/// <summary>
/// Deletes the selected Importable items once the user confirms.
/// </summary>
public interface ILocalImportedModelDeleteController : IDeleteHandler<Importable>
{
}
