/*
 * A data source of automation definitions that adds a name lookup, reporting success as a bool and
 * passing the match out.
 */
using UnityEngine;

namespace Automation
{
    public interface IAutomationDefinitions : IAsyncDataSource<AutomationDefinition>
    {
        bool TryGetDefinition(string name, out AutomationDefinition definition);
    }
}
