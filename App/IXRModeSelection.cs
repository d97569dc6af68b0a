/// <summary>
/// The XRModeToggle items in the shared selection.
/// </summary>
public interface IXRModeSelection : ITypedSelection<XRModeToggle>
{
}
