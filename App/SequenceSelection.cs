/// <summary>
/// Typed view over the shared selection restricted to Sequence items.
/// </summary>
public class SequenceSelection : TypedSelection<Sequence>, ISequenceSelection
{
	public SequenceSelection(ISelection selection) : base(selection)
	{
	}
}
