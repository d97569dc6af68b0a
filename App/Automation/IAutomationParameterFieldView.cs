/*
 * String-valued field view that keeps a list of parameter item views; AddItem creates one and
 * returns it.
 */
using Deets;
using System.Collections.Generic;

namespace Automation
{
	public interface IAutomationParameterFieldView : IFieldView<string>
	{
		List<AutomationParameterItemView> Items { get; }
		AutomationParameterItemView AddItem();
	}
}
