/// <summary>
/// Inspector panel titled "Transform (To Do)" for transformable objects.
/// </summary>
public class TransformInspectorPanel : ObjectInspectorPanel<ITransformableObject>
{
	public override string Name => "Transform (To Do)";
}
