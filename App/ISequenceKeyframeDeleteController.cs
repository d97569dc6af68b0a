/// <summary>
/// Deletes the selected SequenceKeyframe items once the user confirms.
/// </summary>
public interface ISequenceKeyframeDeleteController : IDeleteHandler<SequenceKeyframe>
{
}
