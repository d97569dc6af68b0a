/// <summary>
/// The SequenceKeyframe items in the shared selection.
/// </summary>
public interface ISequenceKeyframeSelection : ITypedSelection<SequenceKeyframe>
{
}
