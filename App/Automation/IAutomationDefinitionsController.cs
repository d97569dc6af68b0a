/*
 * Controller contract for the list of automation definitions. It exposes the current items, raises
 * parameterless events around loading, and takes add, download, edit, visibility and refresh
 * requests. A force flag can be passed to a refresh.
 */
using System;
using System.Collections.Generic;

namespace Automation
{
	public interface IAutomationDefinitionsController
	{
		event Action OnFinishLoadingDefinitions;
		event Action OnStartLoadingDefinitions;
		List<AutomationDefinition> Items { get; }
		void AddDefinition();
		void DownloadDefinition(AutomationDefinition definition);
		void EditDefinition(AutomationDefinition definition);
		void RefreshDefinitions(bool force);
		void SetDefinitionVisible(AutomationDefinition definition, bool isVisible);
	}
}
