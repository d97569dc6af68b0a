/*
 * Event data types that share the fixed type "events" and differ by path; pull data carries the id
 * of the event to pull.
 */
using Newtonsoft.Json;

/// <summary>
/// Base class for saucy-centered events
/// </summary>
public abstract class SaucyEventData : IEventData
{
	public const string Type = "events";

	/// <summary>
	/// JsonIgnore keeps these routing properties out of the serialized data.
	/// </summary>
	[JsonIgnore]
	public abstract string EventPath { get; }
	[JsonIgnore]
	public virtual Feature Feature => Feature.Full;
	[JsonIgnore]
	public string EventType => Type;

	protected SaucyEventData()
	{

	}
	public static class Paths
	{
		public const string Pull = "pull";
	}
}

public class PullEventData : SaucyEventData
{
	public ulong EventId;
	public override string EventPath => Paths.Pull;

	public PullEventData()
	{

	}
	public PullEventData(ulong eventId)
	{
		EventId = eventId;
	}
}
