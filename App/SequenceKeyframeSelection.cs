/// <summary>
/// Typed view over the shared selection restricted to SequenceKeyframe items.
/// </summary>
public class SequenceKeyframeSelection : TypedSelection<SequenceKeyframe>, ISequenceKeyframeSelection
{
	public SequenceKeyframeSelection(ISelection selection) : base(selection)
	{
	}
}
