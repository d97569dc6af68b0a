/// <summary>
/// An observable list of models with a leader value and a synced flag.
/// </summary>
public interface IMultiModelSynchronizer<T> : IEventfulList<T> {

   EventfulValue<T> Leader { get; }

   bool IsSynced { get; }
}
