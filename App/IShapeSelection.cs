/// <summary>
/// The IShapeData items in the shared selection.
/// </summary>
public interface IShapeSelection : ITypedSelection<IShapeData>
{
}
