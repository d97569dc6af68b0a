using TELSANIA.Resources;

/// <summary>
/// The ResourceData items in the shared selection.
/// </summary>
public interface IResourceDataSelection : ITypedSelection<ResourceData>
{
}
