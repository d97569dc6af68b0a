using VALVIDEX.Controller;

/// <summary>
/// The ProgrammeTask items in the shared selection.
/// </summary>
public interface ISelectableTaskSelection : ITypedSelection<ProgrammeTask>
{
}
