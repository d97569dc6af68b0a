/// <summary>
/// The sequence open in the editor; null when none is.
/// </summary>
public interface IActiveSequence : IEventfulValue<Sequence>
{
}
