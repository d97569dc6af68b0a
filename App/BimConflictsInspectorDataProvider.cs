/*
 * Holds the conflict group fields that BimConflictsInspectorData builds. GetFields yields them
 * after any reflected fields; ConflictGroups is marked HideField and yielded explicitly, and null
 * or empty adds nothing.
 */
using Deets;
using System.Collections.Generic;
using UnityEngine;

public class BimConflictsInspectorDataProvider : IInspectorItemData
{
	[HideField] public EventfulField[] ConflictGroups;

	public string PanelName => "Conflicts";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.BIMConflicts;

	public IEnumerator<EventfulField> GetFields()
	{
		foreach (var provider in EventfulField.GetFields(this))
		{
			yield return provider;
		}

		if (!ConflictGroups.IsNullOrEmpty())
		{
			for (int i = 0; i < ConflictGroups.Length; i++)
			{
				yield return ConflictGroups[i];
			}
		}
	}
}
