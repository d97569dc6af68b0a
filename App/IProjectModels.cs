/// <summary>
/// An observable list of importable models that can also find a model by key.
/// </summary>
public interface IProjectModels : IEventfulList<ImportableModelLorsania>
{
    bool TryGetModel(string key, out ImportableModelLorsania model);
}
