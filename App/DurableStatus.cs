/*
 * Lifecycle states of a durable job, serialized to JSON by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonConverter(typeof(StringEnumConverter))]
public enum DurableStatus
{
	Pending,
	Running,
	Completed,
	ContinuedAsNew,
	Failed,
	Canceled,
	Terminated
}
