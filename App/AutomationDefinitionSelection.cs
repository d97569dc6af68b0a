/*
 * Passes the shared selection to TypedSelection, typed to AutomationDefinition items.
 */
using Automation;

public class AutomationDefinitionSelection : TypedSelection<AutomationDefinition>, IAutomationDefinitionSelection
{
  public AutomationDefinitionSelection(ISelection selection) : base(selection) { }
}
