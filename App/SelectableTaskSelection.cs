/*
 * Typed view over the shared selection restricted to ProgrammeTask items.
 */
using VALVIDEX.Controller;

public class SelectableTaskSelection : TypedSelection<ProgrammeTask>, ISelectableTaskSelection
{
	public SelectableTaskSelection(ISelection selection) : base(selection) {}
}
