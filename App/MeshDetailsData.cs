/// <summary>
/// An inspector panel titled "Mesh Details" at the MeshDetails priority, adding no members of its
/// own.
/// </summary>
public class MeshDetailsData : DynamicInspectorItemData
{
    public MeshDetailsData() : base("Mesh Details", InspectorPanelPriority.MeshDetails)
    {
    }
}
