/*
 * Exposes the single ProgrammeResource shared by the whole current selection, or null.
 */
using TELSANIA.Resources;

public class SelectedProgrammeResource : SelectedProxy<ProgrammeResource>, ISelectedProgrammeResource
{
    public SelectedProgrammeResource(ISelection selection)
        : base(selection) { }
}
