using TELSANIA.Resources;

/// <summary>
/// The ProgrammeResource items in the shared selection.
/// </summary>
public interface IProgrammeResourceSelection : ITypedSelection<ProgrammeResource>
{
}
