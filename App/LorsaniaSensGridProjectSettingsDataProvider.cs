/*
 * Builds the inspector contents for one or more selected projects. It shows a single action:
 * Activate if any selected project is inactive, otherwise Deactivate, which hands the whole
 * selection to the delete controller. For a single selection it also shows a list of the project's
 * info fields. Each call first unsubscribes from the previous selection, then subscribes to every
 * project's Active change so the shown action is rebuilt when state flips.
 */
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;

public class LorsaniaSensGridProjectSettingsDataProvider : IInspectorDataProvider
{
	public Feature Feature => Features.LiveAsBuilt;

	public readonly ISensGridModels Models;
	public readonly ITwinProjectDeleteController DeleteController;

	private System.Action _updateAction;
	public NamedAction _activateAction = new NamedAction("Activate");
	public NamedAction _deactivateAction = new NamedAction("Deactivate");
	/// <summary>
	/// Selection from the last ProvideData call, kept so its change handlers can be removed and so
	/// both actions always act on the current targets.
	/// </summary>
	private List<LorsaniaSensGridProject> _currentLabProjectDatas;

	public LorsaniaSensGridProjectSettingsDataProvider(ISensGridModels models, ITwinProjectDeleteController deleteController)
	{
		Models = models;
		DeleteController = deleteController;
	}

	public void ProvideData(InspectorData data)
	{

		// Unsubscribing needs the same delegate instance that was added, so _updateAction is
		// cleared only after this loop.
		if (!_currentLabProjectDatas.IsNullOrEmpty())
		{
			foreach (LorsaniaSensGridProject labProjectData in _currentLabProjectDatas)
			{
				labProjectData.Active.OnValueChanged -= _updateAction;
			}
			_currentLabProjectDatas.Clear();
		}
		_updateAction = null;

		if (data.Targets.TryConvertAny(out _currentLabProjectDatas))
		{
			var settings = data.GetOrCreate<LorsaniaSensGridProjectSettingsData>().Value;

			_updateAction = () =>
			{
				SetAction(settings);
			};

			foreach (var lorsaniaLabProject in _currentLabProjectDatas)
			{
				lorsaniaLabProject.Active.OnValueChanged += _updateAction;
			}

			SetAction(settings);

			// With several targets only the action is shown; the info fields describe a single
			// project.
			if (_currentLabProjectDatas.Count > 1)
			{
				return;
			}

			GatherInfoSettings(settings,  _currentLabProjectDatas.First());
		}
	}

	private void SetAction(LorsaniaSensGridProjectSettingsData settings)
	{
		// Any inactive project selects Activate; e.g. one active and one inactive project shows
		// Activate, and only an all-active selection shows Deactivate.
		if (_currentLabProjectDatas.Any(x => !x.Active.Value))
		{
			_activateAction = _activateAction.WithAction(() =>
			{
				ActivateProjects();
			});
			// Passed by ref so the feature check can change the action before it is shown.
			FeatureEnforcer.Enforce(Feature, ref _activateAction);
			settings.Actions.SetContents(new[] { _activateAction }, false);
		}
		else
		{
			_deactivateAction = _deactivateAction.WithAction(() =>
			{
				DeleteController.RequestDelete(_currentLabProjectDatas);
			});
			FeatureEnforcer.Enforce(Feature, ref _deactivateAction);
			settings.Actions.SetContents(new[] { _deactivateAction }, false);
		}
	}

	private void GatherInfoSettings(LorsaniaSensGridProjectSettingsData settings, LorsaniaSensGridProject lorsaniaProject)
	{
		var project = lorsaniaProject.Project;
		settings.Info = new[]
				{
					EventfulField.Create("Tenant", project.TenantName),
					EventfulField.Create("Tenant Id", project.TenantId.ToString()),
					EventfulField.Create("Project Id", project.PrjId.ToString()),
					EventfulField.Create("Name", project.Name),
					EventfulField.Create("Country", project.Country),
					EventfulField.Create("Region", project.Region),
					EventfulField.Create("TimeZone", project.Timezone),
					EventfulField.Create("TimeZoneName", project.TimeZoneName),
				};
	}

	/// <summary>
	/// Sets every selected project active, including ones that already are.
	/// </summary>
	private void ActivateProjects()
	{
		foreach (var lorsaniaLabProject in _currentLabProjectDatas)
		{
			Models.SetActive(lorsaniaLabProject, true);
		}
	}
}
