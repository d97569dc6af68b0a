/// <summary>
/// Deletes the selected ViewState items once the user confirms.
/// </summary>
public interface IViewStateDeleteController : IDeleteHandler<ViewState>
{
}
