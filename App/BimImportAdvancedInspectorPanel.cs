/// <summary>
/// Inspector panel titled "Placement Options" for Importable objects.
/// </summary>
public class BimImportAdvancedInspectorPanel : ObjectInspectorPanel<Importable>
{
	public override string Name => "Placement Options";
}
