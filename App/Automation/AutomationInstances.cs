/*
 * Exposes one EventfulHashSet of automation object data, created with the object and never
 * replaced.
 */
namespace Automation
{
	public class AutomationInstances : IAutomationInstances
	{
		public EventfulHashSet<AutomationObjectData> Instances { get; } = new EventfulHashSet<AutomationObjectData>();
	}
}
