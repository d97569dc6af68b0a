namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The identity an entity carries from its source (IFC GUID, DWG handle, ...).
    /// </summary>
    public abstract class BaseIdentifier
    {
    }
}
