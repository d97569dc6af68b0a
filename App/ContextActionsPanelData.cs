using Deets;

/// <summary>
/// A panel of its own listing the selection's context actions (the resource actions and project file panels).
/// </summary>
public abstract class ContextActionsPanelData : IInspectorItemData
{
	public abstract string PanelName { get; }
	public abstract InspectorPanelPriority PanelPriority { get; }

	[DisplayName("")]
	public NamedActionList Actions = new();
}
