/*
 * Data for the "Import Settings" panel: a geolocation override toggle, a version dropdown and a
 * thumbnail shown through reflection. These are followed by the DisplayableInfo rows that
 * ImportSettingsDataProvider writes; that array is marked HideField and yielded explicitly, and
 * null or empty adds nothing.
 */
using Deets;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ImportSettingsData : IInspectorItemData
{
	/// <summary>
	/// Starts off; the provider then copies in the shared setting.
	/// </summary>
	public readonly EventfulValue<BinaryToggleFieldData> OverrideGeolocation = new EventfulValue<BinaryToggleFieldData>(new BinaryToggleFieldData(false));
	public readonly EventfulValue<DropdownFieldData> Version = new EventfulValue<DropdownFieldData>();
	[DisplayName("Thumbnail")] public EventfulValue<ImageFieldViewData> Thumbnail = new EventfulValue<ImageFieldViewData>();

	[HideField] public EventfulField[] DisplayableInfo;

	public string PanelName => "Import Settings";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Import;

	public IEnumerator<EventfulField> GetFields()
	{
		foreach (var provider in EventfulField.GetFields(this))
		{
			yield return provider;
		}

		if (!this.DisplayableInfo.IsNullOrEmpty())
		{
			for (int i = 0; i < this.DisplayableInfo.Length; i++)
			{
				yield return this.DisplayableInfo[i];
			}
		}
	}
}
