/// <summary>
/// Holds the currently active Sequence as a value that raises change events.
/// </summary>
public class ActiveSequence : EventfulValue<Sequence>, IActiveSequence {
}
