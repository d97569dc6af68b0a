/*
 * Holds the selection's context actions under an unnamed action list.
 */
using Deets;

public class SelectionContextActionsData : IInspectorItemData
{
	public string PanelName => "Actions";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Actions;

	[DisplayName("")]
	public NamedActionList Actions = new();
}
