using VALVIDEX.Controller;

/// <summary>
/// Deletes the selected ProgrammeTask items once the user confirms.
/// </summary>
public interface ITaskDeleteController : IDeleteHandler<ProgrammeTask>
{
}
