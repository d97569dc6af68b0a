/// <summary>
/// One event-sourced message: its key ("project/type/object/path"), payload JSON and server stamps.
/// </summary>
public interface IEvent
{
	ulong Id { get; set; }
	string Timestamp { get; set; }
	string User { get; set; }
	string Key { get; set; }
	string DataJson { get; set; }
	string ProjectId { get; set; }
	string ObjectType { get; set; }
	string ObjectId { get; }
	bool IsLocal { get; set; }
	bool? MuteSignalR { get; set; }
	IEventData BaseData { get; }

	bool TrySetTypeAndIdsFromKey();
}
