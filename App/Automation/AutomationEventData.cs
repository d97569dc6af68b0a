/*
 * Abstract base for automation event payloads: the event type is always "automation", the feature
 * defaults to Automations, and each subclass supplies its own path.
 */
namespace Automation
{
	public abstract class AutomationEventData : IEventData
	{
		public const string Type = "automation";

		public abstract string EventPath { get; }

		public virtual Feature Feature => Features.Automations;

		public string EventType => "automation";

		public static class Paths
		{
			public const string New = "new";
		}
	}
}
