/*
 * Fills ImportSettingsData when every target converts to ImportableModel. The geolocation toggle
 * is set from the shared IModelImportSettings, and its changes are written back. A single model
 * gets its thumbnail and displayable info, plus a version dropdown if it is a BIM model. Several
 * models get their total size and count instead. FeatureEnforcer may make the toggle and the
 * dropdown read-only.
 */
using Deets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ImportSettingsDataProvider : IInspectorDataProvider
{
	public readonly IModelImportSettings ImportSettings;

	public Feature Feature => Features.Import;

	public ImportSettingsDataProvider(IModelImportSettings importSettings)
	{
		this.ImportSettings = importSettings;
	}

	public void ProvideData(InspectorData data)
	{
		if (data.Targets.TryConvertAll<ImportableModel>(out var targets))
		{
			var importSettings = data.GetOrCreate<ImportSettingsData>().Value;

			importSettings.OverrideGeolocation.Value.Value.SetValue(ImportSettings.OverrideGeolocation.Value);
			importSettings.OverrideGeolocation.Value.Value.OnValueChangedTo += (MixedValue<bool> isOn) => ImportSettings.OverrideGeolocation.Value = isOn.Value;

			// Enforce can return null, in which case no field is made read-only.
			FeatureEnforcer.Enforce(this.Feature, importSettings)?
					.AddReadonly(nameof(ImportSettingsData.OverrideGeolocation));

			// Single model mode.
			if (targets.TryGetOnlyOne(out var target))
			{
				GatherSingleModel(data, importSettings, target);
				return;
			}

			GatherData(importSettings, targets);
		}
	}

	void GatherSingleModel(InspectorData data, ImportSettingsData settings, ImportableModel model)
	{
		SetSingleModelInfo(data, settings, model);

		if (model is ImportableModelBim bimModel)
		{
			settings.Version.Value = new DropdownFieldData(bimModel.CurrentVersionIndex, bimModel.VersionInfo.VersionNumbers.ConvertAll(x => x.ToString()), "No Value");
			settings.Version.Value.SelectedIndex.OnValueChangedTo += index => bimModel.SetItemVersionInfo(bimModel.VersionInfo.Versions.ElementAt(index));	// order should be same as above
			settings.Version.InvokeOnValueChanged();

			FeatureEnforcer.Enforce(this.Feature, settings)?
					.AddReadonly(nameof(ImportSettingsData.Version));

			// When the BIM model's displayable info changes, the info rows are rebuilt and the
			// panel is signalled.
			bimModel.DisplayableInfo.OnCollectionModified += () => SetSingleModelInfo(data, settings, bimModel);
		}
	}

	void SetSingleModelInfo(InspectorData data, ImportSettingsData settings, ImportableModel model)
	{
		// Cleared first; the callback sets the thumbnail later, and never if the model has no
		// thumbnail source.
		settings.Thumbnail.Value = null;
		model.Thumbnail?.GetThumbnail((thumbnail) => settings.Thumbnail.Value = new ImageFieldViewData(model.Name, thumbnail));

		// Convert display info into eventful fields with existing inspector values
		var displayInfo = model.DisplayableInfo.ConvertAllToArray(di => EventfulField.Create(di.Attribute, di.Value, true));
		settings.DisplayableInfo = displayInfo;

		// Raises the change so the panel redraws with the new rows.
		data.GetOrCreate<ImportSettingsData>().InvokeOnValueChanged();
	}

	void GatherData(ImportSettingsData settings, List<ImportableModel> importableModels)
	{
		long totalModelSizeBytes = 0;

		foreach (var model in importableModels)
		{
			// Null models add nothing to the size, yet they still count in Number of Models.
			if (model != null)
				totalModelSizeBytes += model.ModelSize;
		}

		var displayInfo = new EventfulField[2];
		// Bytes divided by 1024*1024; for example, 3145728 bytes shows as "3.00MB".
		displayInfo[0] = EventfulField.Create("Total Size", $"{(totalModelSizeBytes / 1048576.0f):F2}MB", true);
		displayInfo[1] = EventfulField.Create("Number of Models", $"{importableModels.Count}", true);

		settings.DisplayableInfo = displayInfo;
	}


}
