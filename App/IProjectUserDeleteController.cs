using Lorsania.Builder;

/// <summary>
/// Deletes the selected ProjectUserViewItem items once the user confirms.
/// </summary>
public interface IProjectUserDeleteController : IDeleteHandler<ProjectUserViewItem>
{
}
