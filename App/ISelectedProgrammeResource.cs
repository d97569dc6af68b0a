using TELSANIA.Resources;

/// <summary>
/// The programme resource that makes up the selection, if one does.
/// </summary>
public interface ISelectedProgrammeResource : ISelectedProxy<ProgrammeResource>
{
}
