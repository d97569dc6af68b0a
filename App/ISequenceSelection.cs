/// <summary>
/// The Sequence items in the shared selection.
/// </summary>
public interface ISequenceSelection : ITypedSelection<Sequence>
{
}
