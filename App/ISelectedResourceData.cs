using TELSANIA.Resources;

/// <summary>
/// The resource data that makes up the selection, if one does.
/// </summary>
public interface ISelectedResourceData : ISelectedProxy<ResourceData>
{
}
