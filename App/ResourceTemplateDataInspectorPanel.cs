/// <summary>
/// Inspector panel titled "Resource Data" for ResourceData objects.
/// </summary>
public class ResourceTemplateDataInspectorPanel : ObjectInspectorPanel<TELSANIA.Resources.ResourceData>
{
	public override string Name => "Resource Data";
}
