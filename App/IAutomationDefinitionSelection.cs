using Automation;

/// <summary>
/// The AutomationDefinition items in the shared selection.
/// </summary>
public interface IAutomationDefinitionSelection : ITypedSelection<AutomationDefinition>
{
}
