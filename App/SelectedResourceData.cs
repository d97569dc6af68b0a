/*
 * Exposes the single ResourceData shared by the whole current selection, or null.
 */
using TELSANIA.Resources;

public class SelectedResourceData : SelectedProxy<ResourceData>, ISelectedResourceData
{
    public SelectedResourceData(ISelection selection)
        : base(selection) { }
}
