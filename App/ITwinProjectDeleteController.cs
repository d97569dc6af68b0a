/// <summary>
/// Deletes the selected LorsaniaSensGridProject items once the user confirms.
/// </summary>
public interface ITwinProjectDeleteController : IDeleteHandler<LorsaniaSensGridProject>
{
}
