using Newtonsoft.Json;

public class BaseEvent : IEvent
{
	public BaseEvent()
	{
	}

	/// <summary>
	/// BaseData stays unset here; TypedEvent fills it.
	/// </summary>
	public BaseEvent(IEvent other)
	{
		IsLocal = other.IsLocal;
		Id = other.Id;
		Timestamp = other.Timestamp;
		User = other.User;
		Key = other.Key;
		DataJson = other.DataJson;
		ProjectId = other.ProjectId;
		ObjectType = other.ObjectType;
		_objectId = other.ObjectId;
	}

	/// <summary>
	/// Data is serialized now. Later edits to it reach DataJson only after another SerializeData
	/// call.
	/// </summary>
	public BaseEvent(string projectId, string objectType, string objectId, string key, IEventData data)
	{
		Key = key;
		ProjectId = projectId;
		ObjectType = objectType;
		_objectId = objectId;
		SerializeData(data);
	}

	protected void SerializeData(IEventData data)
	{
		DataJson = JsonConvert.SerializeObject(data);
	}

	/// <summary>
	/// An object id that is already set is kept. Otherwise the third key segment is taken:
	/// "p1/object/abc/transform" gives "abc", and an unset project id and object type come from
	/// the first two ("p1", "object").
	/// </summary>
	public bool TrySetTypeAndIdsFromKey()
	{
		if (!_objectId.IsNullOrEmpty())
			return true;

		var splitKey = this.SpliterateKey();
		if (!splitKey.TryGetNext(out var projectId) || !splitKey.TryGetNext(out var objectType) || !splitKey.TryGetNext(out _objectId))
			return false;
		ProjectId ??= projectId;
		ObjectType ??= objectType;

		return !_objectId.IsNullOrEmpty();
	}

	public ulong Id { get; set; }
	public string Timestamp { get; set; }
	public string User { get; set; }
	public string Key { get; set; }
	public string DataJson { get; set; }
	public string ProjectId { get; set; }
	public string ObjectType { get; set; }
	[JsonIgnore]
	private string _objectId;
	[JsonIgnore]
	public string ObjectId { get { return _objectId; } }
	[JsonIgnore]
	public bool IsLocal { get; set; }
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public bool? MuteSignalR { get; set; }
	[JsonIgnore]
	public IEventData BaseData { get; protected set; }
}
