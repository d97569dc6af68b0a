/*
 * Names the output formats an automation can produce; Ifc is the only member.
 */
namespace Automation
{
	public enum AutomationOutputType
	{
		Ifc
	}
}
