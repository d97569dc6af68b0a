/// <summary>
/// Inspector panel titled "Mesh (To Do)" for transformable objects.
/// </summary>
public class MeshInspectorPanel : ObjectInspectorPanel<ITransformableObject>
{
	public override string Name => "Mesh (To Do)";
}
