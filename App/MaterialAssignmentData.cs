/// <summary>
/// Dynamic inspector data for the "Material Assignments" panel.
/// </summary>
public class MaterialAssignmentData : DynamicInspectorItemData
{
	public MaterialAssignmentData() : base("Material Assignments", InspectorPanelPriority.MaterialAssignments)
	{
	}
}
