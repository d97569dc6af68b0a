using TELSANIA.Resources;

/// <summary>
/// Deletes the selected ProgrammeResource items once the user confirms.
/// </summary>
public interface IProgrammeResourceDeleteController : IDeleteHandler<ProgrammeResource>
{
}
