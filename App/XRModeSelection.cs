/// <summary>
/// Selection of XR mode toggles built on a general ISelection.
/// </summary>
public class XRModeSelection : TypedSelection<XRModeToggle>, IXRModeSelection
{
    public XRModeSelection(ISelection selection) : base(selection) { }
}
