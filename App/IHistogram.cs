/// <summary>
/// A histogram that exposes its values as an observable normalised list.
/// </summary>
public interface IHistogram {
   IEventfulList<float> NormalisedList { get; }
}
