/// <summary>
/// Typed view over the shared selection restricted to ITransformableObject items.
/// </summary>
public class TransformableSelection : TypedSelection<ITransformableObject>, ITransformableSelection
{
	public TransformableSelection(ISelection selection) : base(selection)	{}
}
