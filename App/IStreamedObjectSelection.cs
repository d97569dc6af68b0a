/// <summary>
/// The StreamObject items in the shared selection.
/// </summary>
public interface IStreamedObjectSelection : ITypedSelection<StreamObject>
{
}
