/// <summary>
/// Inspector panel titled "BIM Links (To Do)" for project objects.
/// </summary>
public class BimLinksInspectorPanel : ObjectInspectorPanel<IProjectObject>
{
	public override string Name => "BIM Links (To Do)";
}
