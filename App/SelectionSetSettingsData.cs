/*
 * Holds the selection set panel, which has an action list, a name field, and extra model fields
 * that are appended after the normal ones.
 */
using Deets;

public class SelectionSetSettingsData : IInspectorItemData
{
	[DisplayName("")]
	public readonly NamedActionList Actions = new();

	public readonly EventfulValue<InputFieldData> SelectionSetName = new(new InputFieldData(null, "Enter Name..."));

	/// <summary>
	/// These fields are hidden from normal field discovery, so they appear only where GetFields
	/// adds them at the end.
	/// </summary>
	[HideField]
	public EventfulField[] ModelSet;

	public string PanelName => "Selection Set";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.SelectionSets;

	/// <summary>
	/// Yields the fields found on this object first, then each ModelSet entry in order; a null or
	/// empty ModelSet adds nothing.
	/// </summary>
	public System.Collections.Generic.IEnumerator<EventfulField> GetFields()
	{
		foreach (var field in EventfulField.GetFields(this))
		{
			yield return field;
		}
		
		if (!ModelSet.IsNullOrEmpty())
		{
			for (var i = 0; i < ModelSet.Length; i++)
			{
				yield return ModelSet[i];
			}
		}
	}
}
