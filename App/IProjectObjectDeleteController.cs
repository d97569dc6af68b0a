/// <summary>
/// Deletes the selected IProjectObject items once the user confirms.
/// </summary>
public interface IProjectObjectDeleteController : IDeleteHandler<IProjectObject>
{
}
