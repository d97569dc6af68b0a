using Deets;
using System.Collections.Generic;

/// <summary>
/// Gathers data for the editor utilities, used by constructors to indicate any specific elements that need to be drilled into.
/// </summary>
public class EditorUtilitiesData : IInspectorItemData
{
	[DisplayName("Type")] public readonly EventfulValue<string> ObjectType = new EventfulValue<string>();
	/// <summary>
	/// Hidden itself. Its value's fields are expanded below the reflected fields instead.
	/// </summary>
	[HideField] public readonly EventfulValue<object> Object = new EventfulValue<object>();

	public string PanelName => "Editor Utilities";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.EditorUtilities;

	public IEnumerator<EventfulField> GetFields()
	{
		foreach (var provider in EventfulField.GetFields(this))
		{
			yield return provider;
		}

		// Set only when there is exactly one target. Otherwise it keeps whatever value it last
		// had.
		if (Object.Value != null)
		{
			foreach (var provider in EventfulField.GetFields(Object.Value))
			{
				yield return provider;
			}
		}
	}
}
