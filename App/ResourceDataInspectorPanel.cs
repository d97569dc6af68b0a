/// <summary>
/// Inspector panel titled "Resource Data" for ProgrammeResource objects.
/// </summary>
public class ResourceDataInspectorPanel : ObjectInspectorPanel<TELSANIA.Resources.ProgrammeResource>
{
	public override string Name => "Resource Data";
}
