/// <summary>
/// An event whose payload has been read into its data type.
/// </summary>
public interface IEvent<T> : IEvent where T : class, IEventData
{
	T Data { get; }

	void SerializeData();
}
