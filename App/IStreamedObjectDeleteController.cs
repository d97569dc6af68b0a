/// <summary>
/// Deletes the selected StreamObject items once the user confirms.
/// </summary>
public interface IStreamedObjectDeleteController : IDeleteHandler<StreamObject>
{
}
