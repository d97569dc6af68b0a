/*
 * Lists the four kinds of value an automation parameter can take.
 */
namespace Automation
{
	public enum AutomationParameterType
	{
		Float,
		Int,
		String,
		Options
	}
}
