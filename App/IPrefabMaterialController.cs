/// <summary>
/// Is told when a prefab is being created from a project object, along with the new guid.
/// </summary>
public interface IPrefabMaterialController
{
    public void OnCreatingPrefab(IProjectObject sourceObject, string newGuid);
}
