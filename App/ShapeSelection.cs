/// <summary>
/// Typed view over the shared selection restricted to IShapeData items.
/// </summary>
public class ShapeSelection : TypedSelection<IShapeData>, IShapeSelection
{
	public ShapeSelection(ISelection selection) : base(selection)
	{
	}
}
