/// <summary>
/// Interface for handling assets BIM properties access and updates.
/// </summary>
public interface IBimPropertiesHandler : IBimPropertiesHandlerCommon
{
    /// <summary>
    /// Fills the given root node with the default grouping.
    /// </summary>
    void GenerateDefaultHierarchy(HierarchyParentNode rootItem);

    bool HasValidBimProperties();
}
