/*
 * Exposes the automation instance data through one getter-only property.
 */
namespace Automation
{
	public interface IAutomationInstances
	{
		EventfulHashSet<AutomationObjectData> Instances { get; }
	}
}
