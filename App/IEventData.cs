/*
 * Default members derive keys from the three routing properties. EventBaseKey is "type/path",
 * BuildKey is "project/type/object/path", and BuildEvent wraps this payload, serialized to JSON,
 * in a BaseEvent with that key.
 */
using Newtonsoft.Json;

public interface IEventData
{
	[JsonIgnore]
	Feature Feature { get; }
	[JsonIgnore]
	string EventType { get; }
	[JsonIgnore]
	string EventPath { get; }

	[JsonIgnore]
	public string EventBaseKey { get { return IEventExtensions.Join(EventType, EventPath); } }

	public string BuildKey(string projectId, string objectId)
	{
		return IEventExtensions.Join(projectId, EventType, objectId, EventPath);
	}

	public IEvent BuildEvent(string projectId, string objectId)
	{
		return new BaseEvent(projectId, EventType, objectId, BuildKey(projectId, objectId), this);
	}
}
