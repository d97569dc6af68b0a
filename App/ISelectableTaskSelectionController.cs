/*
 * Selects one programme task.
 */
using VALVIDEX.Controller;

public interface ISelectableTaskSelectionController
{
    void SelectTask(ProgrammeTask task);
}
