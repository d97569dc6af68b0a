/// <summary>
/// Base for resource data views, holding whether they accept input.
/// </summary>
public interface IResourcesDataView
{
    bool IsInteractable { get; set; }
}
