/*
 * Watches project-created and project-version events. For any project whose data format version is
 * not 2, it shows a popup asking the user to update the application, with a single button that
 * returns to the project menu. Handlers are attached in the constructor and detached in Dispose.
 */
using System;

public class ProjectVersionKickerController : IDisposable
{
    public readonly IProjectController ProjectController;
    public readonly IProjectDataController ProjectDataController;

    public ProjectVersionKickerController(IProjectController projectController, IProjectDataController projectDataController)
    {
        this.ProjectController = projectController;
        this.ProjectDataController = projectDataController;

        this.ProjectDataController.OnProjectCreated += OnProjectVersion;
        this.ProjectDataController.OnProjectVersion += OnProjectVersion;
    }

    public void Dispose()
    {
        this.ProjectDataController.OnProjectCreated -= OnProjectVersion;
        this.ProjectDataController.OnProjectVersion -= OnProjectVersion;
    }

    private void OnProjectVersion(ProjectData project)
    {
        int version = project.currentDataFormatVersion;
        // 2 is the only version accepted silently; any other value, older or newer, raises the
        // popup.
        if (version == 2)
        {
            return;
        }

        string name = project.currentDataFormatVersionName;
        // Falls back to the raw number: version 3 with no name shows "Unknown [3]".
        if (string.IsNullOrEmpty(name))
        {
            name = $"Unknown [{version}]";
        }

        var popup = IPopupFactory<IUserInputView>.Create();
        popup.Title = "Project Upgraded";
        popup.AddMultiLineTextField("This project has been upgraded to the new data format introduced in Lorsania Builder v" + name + ".\nPlease update to that version of Lorsania Builder in order to continue working on this project.");
        popup.AddCancelButton("Return to Project Menu", () =>
        {
            this.ProjectController.ReturnToProjectMenu();
        });
    }
}
