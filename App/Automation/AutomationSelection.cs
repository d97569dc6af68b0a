/*
 * Works out which automation definition, and which generated instance if any, is selected, and
 * raises OnSelectionChanged with them. Changes to any of the three selections, the unit system or
 * the loaded definitions all funnel into one deferred call that resolves the selection and raises
 * the event. The event fires even when nothing matches, with nulls.
 */
using System;
using LocalisationUnits;

namespace Automation
{
	public class AutomationSelection : IDisposable, IAutomationSelection
	{
		public readonly IAutomationDefinitionSelection AutomationDefinitionSelection;
		public readonly IProjectObjectSelection ProjectObjectSelection;
		public readonly IProjectObjectDataSelection ProjectObjectDataSelection;
		public readonly IAutomationDefinitions Definitions;
		private readonly AsyncDataHandler<AutomationDefinition> DefinitionHandler;
		
		public event Action<AutomationDefinition, AutomationObjectData> OnSelectionChanged = (a, b) => { };
		
		public AutomationSelection
		(
			IAutomationDefinitionSelection automationDefinitionSelection,
			IProjectObjectSelection projectObjectSelection, 
			IProjectObjectDataSelection projectObjectDataSelection,
			IAutomationDefinitions definitions
		)
		{
			AutomationDefinitionSelection = automationDefinitionSelection;
			ProjectObjectSelection = projectObjectSelection;
			ProjectObjectDataSelection = projectObjectDataSelection;
			Definitions = definitions;

			// Unit changes re-raise the event even when the selection itself is unchanged.
			LocalisationPrefs.Units.OnValueChanged += SelectionChanged;

			AutomationDefinitionSelection.OnCollectionModified += SelectionChanged;
			ProjectObjectSelection.OnCollectionModified += SelectionChanged;
			ProjectObjectDataSelection.OnCollectionModified += SelectionChanged;
			
			// Definitions arriving after a refresh can make a previously unknown GeneratorName
			// resolve, so a definition update re-runs the selection.
			DefinitionHandler = new AsyncDataHandler<AutomationDefinition>(null, null, SelectionChanged);
			Definitions.AddHandler(DefinitionHandler);
			Definitions.Refresh(false);
			
			// Queues an initial resolution so listeners get the state that exists at construction.
			SelectionChanged();
		}

		public void Dispose()
		{
			LocalisationPrefs.Units.OnValueChanged -= SelectionChanged;
			
			AutomationDefinitionSelection.OnCollectionModified -= SelectionChanged;
			ProjectObjectSelection.OnCollectionModified -= SelectionChanged;
			ProjectObjectDataSelection.OnCollectionModified -= SelectionChanged;
			
			Definitions.RemoveHandler(DefinitionHandler);
		}

		private void SelectionChanged()
		{
			// Triggers only queue the delayed method through AddUnique; resolution and the event
			// happen when it runs.
			DelayCall.AddUnique(SelectionChangedDelayed);
		}

		public void SelectionChangedDelayed()
		{
			TryGetDefinitionAndInstance(out AutomationDefinition def, out AutomationObjectData instance);
			OnSelectionChanged.Invoke(def, instance);
		}
		
		public bool TryGetDefinitionAndInstance
		(
			out AutomationDefinition definition, 
			out AutomationObjectData instance
		)
		{
			definition = null;
			instance = null;
			
			// Branches are tried in order: a lone definition, then a lone project object, then a
			// lone project object data entry. Each needs the whole selection to be of that kind
			// with exactly one item, and an instance counts only when its GeneratorName matches a
			// known definition; otherwise the next branch is tried.
			if (AutomationDefinitionSelection.ContainsEntireSelection &&
			    AutomationDefinitionSelection.TryGetOnlyOne(out definition))
			{
				//an automation definition is selected, not an instance of one.
				instance = null;
			}
			else if (ProjectObjectSelection.ContainsEntireSelection &&
			         ProjectObjectSelection.TryGetOnlyOne(out IProjectObject projectObject) &&
			         projectObject.Data is AutomationObjectData projectObjectData &&
			         Definitions.TryGetDefinition(projectObjectData.GeneratorName, out definition))
			{
				// A single automation generated model is selected
				instance = projectObjectData;
			}
			else if (ProjectObjectDataSelection.ContainsEntireSelection &&
			         ProjectObjectDataSelection.TryGetOnlyOne(out ProjectObjectData data) &&
			         data is AutomationObjectData selectedInstance &&
			         Definitions.TryGetDefinition(selectedInstance.GeneratorName, out definition))
			{
				// A single automation generated geometry instance is selected
				instance = selectedInstance;
			}

			// Success is judged by the definition alone, since selecting a definition yields no
			// instance.
			return definition != null;
		}
	}
}
