/*
 * Tracks the most recently added selection item that yields a ProgrammeResource.
 */
using TELSANIA.Resources;

public class LastSelectedProgrammeResource : LastSelectedProxy<ProgrammeResource>, ILastSelectedProgrammeResource
{
    public LastSelectedProgrammeResource(ISelection selection) : base(selection)
    {
    }
}
