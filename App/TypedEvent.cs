/*
 * Event envelope whose JSON payload is deserialized to T on construction; EventCallbacks builds it
 * by reflection. SerializeData writes a changed Data back to DataJson.
 */
using Newtonsoft.Json;

public sealed class TypedEvent<T> : BaseEvent, IEvent<T> where T : class, IEventData
{
	public TypedEvent(IEvent iEvent) : base(iEvent)
	{
		Data = JsonConvert.DeserializeObject<T>(iEvent.DataJson);
		BaseData = Data;
	}

	[JsonIgnore]
	public T Data { get; private set; }

	public void SerializeData()
	{
		SerializeData(Data);
	}
}
