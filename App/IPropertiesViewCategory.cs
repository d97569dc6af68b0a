/// <summary>
/// A category of the properties view (implemented by PropertiesViewCategory).
/// </summary>
public interface IPropertiesViewCategory
{
}
