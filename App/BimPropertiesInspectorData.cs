using Deets;
using System.Collections.Generic;

/// <summary>
/// Wraps BimProperties data in an <see cref="EventfulField"/>.
/// This is because properties won't live on the InspectorData
/// and instead the we display multiple IARCs component based.
/// </summary>
public class BimPropertiesInspectorData : IInspectorItemData
{
	/// <summary>
	/// Marked hidden so the reflected fields skip it. GetFields appends the entries itself.
	/// </summary>
	[HideField] public EventfulField[] Properties;

	public string PanelName => "BIM Properties";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.BIMProperties;

	public IEnumerator<EventfulField> GetFields()
	{
		foreach (var provider in EventfulField.GetFields(this))
		{
			yield return provider;
		}

		// Null or empty yields only the reflected fields.
		if (!Properties.IsNullOrEmpty())
		{
			for (int i = 0; i < Properties.Length; i++)
			{
				yield return Properties[i];
			}
		}
	}
}
