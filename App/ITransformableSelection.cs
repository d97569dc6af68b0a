/// <summary>
/// The ITransformableObject items in the shared selection.
/// </summary>
public interface ITransformableSelection : ITypedSelection<ITransformableObject>
{
}
