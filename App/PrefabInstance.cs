/// <summary>
/// Pairs a prefab project object's data with its definition, which may be null.
/// </summary>
public class PrefabInstance
{
	public readonly ProjectObjectDataPrefab Data;
	public readonly PrefabDefinition Definition;

	public PrefabInstance()
	{

	}
	public PrefabInstance(ProjectObjectDataPrefab data, PrefabDefinition definition)
	{
		Data = data;
		Definition = definition;
	}
}
