/// <summary>
/// Inspector panel titled "Info" for Importable objects.
/// </summary>
public class BimImportInfoInspectorPanel : ObjectInspectorPanel<Importable>
{
	public override string Name => "Info";
}
