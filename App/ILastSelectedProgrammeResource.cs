using TELSANIA.Resources;

/// <summary>
/// The programme resource selected last.
/// </summary>
public interface ILastSelectedProgrammeResource : ILastSelectedProxy<ProgrammeResource>
{
}
