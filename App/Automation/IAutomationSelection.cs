/*
 * Reports the selected automation definition and instance, both through a change event and through
 * a try-get query.
 */
using System;

namespace Automation
{
	public interface IAutomationSelection
	{
		event Action<AutomationDefinition, AutomationObjectData> OnSelectionChanged;
		bool TryGetDefinitionAndInstance(out AutomationDefinition definition, out AutomationObjectData instance);
	}
}
