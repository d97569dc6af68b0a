/// <summary>
/// Deletes the selected ProjectObjectData items once the user confirms.
/// </summary>
public interface IProjectObjectDataDeleteController : IDeleteHandler<ProjectObjectData>
{
}
