/// <summary>
/// Deletes the selected IShapeData items once the user confirms.
/// </summary>
public interface IShapeDeleteController : IDeleteHandler<IShapeData>
{
}
