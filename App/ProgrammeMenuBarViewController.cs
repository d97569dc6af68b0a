/*
 * Connects the programme menu view to programme logic. View button events are forwarded straight
 * to the programme controller, while the created and removed data events decide which buttons the
 * view shows. The constructor subscribes everything and clears the view. It then replays the
 * current programme, if there is one, so the view reflects a state it never received as an event.
 * Dispose detaches every subscription made in the constructor.
 */
using VALVIDEX.Controller;
using System;

public class ProgrammeMenuBarViewController : IDisposable
{
    public readonly IProgrammeMenuView ProgrammeMenuView;
    public readonly IProgrammeController ProgrammeController;
    public readonly IProgrammeDataEventController ProgrammeDataEventController;

    #region MONO

    public ProgrammeMenuBarViewController(
        IProgrammeMenuView programmeMenuView,
        IProgrammeController programmeController,
        IProgrammeDataEventController programmeDataEventController,
         IProgrammeTasks programmeTasks)
    {
        this.ProgrammeMenuView = programmeMenuView;
        this.ProgrammeController = programmeController;
        this.ProgrammeDataEventController = programmeDataEventController;

        this.ProgrammeMenuView.OnCreateProgramme += this.ProgrammeController.CreateProgramme;
        this.ProgrammeMenuView.OnLoadProgramme += this.ProgrammeController.LoadProgramme;
        this.ProgrammeMenuView.OnRefreshProgramme += this.ProgrammeController.RefreshProgramme;
        this.ProgrammeMenuView.OnRemoveProgramme += this.ProgrammeController.RemoveProgramme;
        this.ProgrammeMenuView.OnExportProgramme += this.ProgrammeController.ExportProgramme;
        this.ProgrammeMenuView.OnImportProgramme += this.ProgrammeController.ImportProgramme;

        this.ProgrammeDataEventController.OnProgrammeCreated += this.OnProgrammeCreated;
        this.ProgrammeDataEventController.OnProgrammeRemoved += this.OnProgrammeRemoved;

        this.ProgrammeMenuView.Clear();

        if (programmeTasks.CurrentProgramme != null)
        {
            // Going through OnProgrammeCreated reuses the same created-versus-loaded button choice
            // that a live event gets.
            OnProgrammeCreated(programmeTasks.CurrentProgramme.Value);
        }
    }

    /// <summary>
    /// Each removal must name the same delegate as its constructor subscription, or that handler
    /// stays attached after disposal.
    /// </summary>
    public void Dispose()
    {
        this.ProgrammeMenuView.OnCreateProgramme -= this.ProgrammeController.CreateProgramme;
        this.ProgrammeMenuView.OnLoadProgramme -= this.ProgrammeController.LoadProgramme;
        this.ProgrammeMenuView.OnRefreshProgramme -= this.ProgrammeController.RefreshProgramme;
        this.ProgrammeMenuView.OnRemoveProgramme -= this.ProgrammeController.RemoveProgramme;
        this.ProgrammeMenuView.OnExportProgramme -= this.ProgrammeController.ExportProgramme;
        this.ProgrammeMenuView.OnImportProgramme -= this.ProgrammeController.ImportProgramme;

        this.ProgrammeDataEventController.OnProgrammeCreated -= this.OnProgrammeCreated;
        this.ProgrammeDataEventController.OnProgrammeRemoved -= this.OnProgrammeRemoved;
    }

    #endregion

    #region OTHER METHODS

    /// <summary>
    /// A null programme leaves the view unchanged. A programme flagged Created shows remove, export
    /// and import. Any other programme gets the loaded layout, which also shows refresh.
    /// </summary>
    private void OnProgrammeCreated(Programme programme)
    {
        if (programme == null)
            return;

        if (programme.Created)
            this.ProgrammeMenuView.SetCreatedButtonsActive();
        else this.ProgrammeMenuView.SetLoadedItems();
    }

    /// <summary>
    /// Both arguments are ignored; any removal puts the view back to the create and load buttons
    /// only.
    /// </summary>
    private void OnProgrammeRemoved(Programme _, bool __)
    {
        this.ProgrammeMenuView.Clear();
    }

    #endregion
}
