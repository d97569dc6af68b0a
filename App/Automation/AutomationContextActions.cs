/*
 * Keeps the selection context menu in step with the current automation selection. Each selection
 * change either clears the stored definition and instance and removes the actions, or stores them
 * and adds or removes the download, edit, draft and publish actions by ownership and definition
 * state. The actions read the stored selection when invoked, so they act on whatever was selected
 * last.
 */
using System;
using System.Collections.Generic;

namespace Automation
{
	public class AutomationContextActions : IDisposable
	{
		public AutomationDefinition SelectedDefinition { get; private set; }
		public AutomationObjectData SelectedInstance { get; private set; }
		
		public readonly IModifierKeys ModifierKeys;
		public readonly IMainToken MainToken;
		public readonly IAdminMode AdminMode;
		public readonly ISelectionContextActions ContextActions;
		public readonly IAutomationDefinitionsController AutomationDefinitionsController;
		public readonly IAutomationGenerator Generator;
		public readonly IAutomationSelection Selection;
		public readonly AsyncDataHandler<AutomationDefinition> DefinitionHandler;
		
		/// <summary>
		/// Created once in the constructor and reused, unlike the edit, draft and publish actions,
		/// which are rebuilt on every selection.
		/// </summary>
		private readonly NamedAction DownloadDefinitionAction;
		private readonly NamedAction DownloadIfcAction;
		private NamedAction _publishDefinitionAction;
		private NamedAction _draftDefinitionAction;
		private NamedAction _editDefinitionAction;

		public AutomationContextActions
		(
			IModifierKeys modifierKeys, 
			IMainToken mainToken, 
			IAdminMode adminMode,
			ISelectionContextActions contextActions,
			IAutomationDefinitionsController automationDefinitionsController, 
			IAutomationGenerator generator, 
			IAutomationSelection selection
		)
		{
			ModifierKeys = modifierKeys;
			MainToken = mainToken;
			AdminMode = adminMode;
			
			ContextActions = contextActions;
			AutomationDefinitionsController = automationDefinitionsController;
			Generator = generator;
			Selection = selection;

			DownloadDefinitionAction = new NamedAction("Download Automation Definition", DownloadDefinition);
			DownloadIfcAction = new NamedAction("Download Automation IFC Model", DownloadIFC);
			// No actions are shown until the selection raises its first change; Dispose removes
			// this subscription again.
			Selection.OnSelectionChanged += OnSelectionChanged;
		}

		public void Dispose()
		{
			// Clear runs before unsubscribing so the actions this object added are taken out of
			// the shared context actions.
			Clear();
			Selection.OnSelectionChanged -= OnSelectionChanged;
		}

		private void OnSelectionChanged(AutomationDefinition definition, AutomationObjectData instance)
		{
			if (definition == null)
			{
				Clear();
			}
			else
			{
				SetContextActions(definition, instance);
			}
		}
		
		private void SetContextActions(AutomationDefinition definition, AutomationObjectData instance)
		{
			SelectedDefinition = definition;
			SelectedInstance = instance;
			// Admin mode grants the same rights as owning the definition, which is checked against
			// the current user's id.
			bool isDefinitionsOwner = AdminMode.Value || definition.Owner == MainToken.GetUserId();
			
			// The IFC download needs a generated instance, so it is offered only when an instance,
			// not just a definition, is selected.
			ContextActions.AddOrRemove(instance != null, DownloadIfcAction);
			ContextActions.AddOrRemove(isDefinitionsOwner, DownloadDefinitionAction);
			
			_editDefinitionAction = new NamedAction("Edit Automation Definition", EditDefinition);
			// Enforce takes the action by ref and may replace it, so the field is rebuilt on each
			// selection and handed to AddOrRemove only afterwards.
			Features.AutomationDefinitions.Enforce(ref _editDefinitionAction);
			ContextActions.AddOrRemove(isDefinitionsOwner, _editDefinitionAction);
				
			_draftDefinitionAction = new NamedAction( "Set Automation Definition as Draft", DraftDefinition);
			Features.AutomationDefinitions.Enforce(ref _draftDefinitionAction);
			// Draft and publish both need a successful definition and exclude each other on
			// Visible: a visible one can be set to draft, a hidden one published.
			ContextActions.AddOrRemove(isDefinitionsOwner && definition.Successful && definition.Visible, 
				_draftDefinitionAction);
			
			_publishDefinitionAction = new NamedAction( "Publish Automation Definition", PublishDefinition);
			Features.AutomationDefinitions.Enforce(ref _publishDefinitionAction);
			ContextActions.AddOrRemove(isDefinitionsOwner && definition.Successful && !definition.Visible, 
				_publishDefinitionAction);
		}

		private void Clear()
		{
			SelectedDefinition = null;
			SelectedInstance = null;
			ContextActions.Remove(DownloadDefinitionAction);
			ContextActions.Remove(DownloadIfcAction);
			ContextActions.Remove(_editDefinitionAction);
			ContextActions.Remove(_publishDefinitionAction);
			ContextActions.Remove(_draftDefinitionAction);
		}

		private void DownloadDefinition()
		{
			AutomationDefinitionsController.DownloadDefinition(SelectedDefinition);
		}
		
		private void DownloadIFC()
		{
			// Parameters go into a new dictionary, so the generator gets its own dictionary rather
			// than the selected instance's.
			string instanceName = SelectedInstance.JobName;
			Dictionary<string, string> parameters = new(SelectedInstance.Parameters);
			AutomationShape shape = SelectedDefinition.Shape;
			IShapeData shapeData = SelectedInstance.CreateShapeData(shape);
			
			Generator.Download(SelectedDefinition, instanceName, parameters, shapeData);
		}

		private void EditDefinition()
		{
			AutomationDefinitionsController.EditDefinition(SelectedDefinition);
		}
		
		private void PublishDefinition()
		{
			AutomationDefinitionsController.SetDefinitionVisible(SelectedDefinition, true);
		}
		
		private void DraftDefinition()
		{
			AutomationDefinitionsController.SetDefinitionVisible(SelectedDefinition, false);
		}
	}
}
