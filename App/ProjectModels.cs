using Lorsania;

/// <summary>
/// The project's uploaded files as importable models, keyed by their upload Guid.
/// </summary>
public class ProjectModels : EventfulList<ImportableModelLorsania>, IProjectModels
{
    public bool TryGetModel(string key, out ImportableModelLorsania model)
    {
        int index = FindIndex(item => item.Data.Guid == key);
        model = index < 0 ? null : this[index];
        return model != null;
    }
}
