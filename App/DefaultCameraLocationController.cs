/*
 * Moves the camera between a stored default location and the project's initial location. It also
 * lets the user make the current camera transform the project's default after confirming in a
 * dialog.
 */
using UnityEngine;

public class DefaultCameraLocationController : IDefaultCameraLocationController
{
    public readonly IProjectControllerPC ProjectController;
    public readonly ICamera.GetCameraDelegate GetCamera;
    public readonly IViewStateSettings Settings;

    public DefaultCameraLocationController(IProjectControllerPC projectController, ICamera.GetCameraDelegate getCamera, IViewStateSettings settings)
    {
        ProjectController = projectController;
        GetCamera = getCamera;
        Settings = settings;
    }

    /// <summary>
    /// Moves the camera to the default location. If the camera is already there, it moves to the project's initial location instead.
    /// </summary>
    public void GoToDefaultLocation()
    {
        VbTransform cameraTransform = GetCamera().GetCameraTransform();
        VbTransform targetTransform = GetTargetTransform();
        // A camera within 0.1 of the target counts as already there, so pressing again while there
        // switches to the project's initial transform.
        double tolerance = 0.1;

        if (cameraTransform.ApproximatelyEquals(targetTransform, tolerance))
        {
            VbTransform initialTransform = GetProjectInitialTransform();
            GetCamera().FocusToCameraLocation(initialTransform.Position, initialTransform.Rotation);
            return;
        }

        GetCamera().FocusToCameraLocation(targetTransform.Position, targetTransform.Rotation);
    }

    private VbTransform GetTargetTransform()
    {
        // Falls back to the local view state's camera transform when no default view state is set.
        return Settings.DefaultViewState.Value?.CameraTransform ?? Settings.LocalViewState.Value.CameraTransform;
    }

    private VbTransform GetProjectInitialTransform()
    {
        ProjectData projectData = ProjectController.ProjectData;
        // Position takes longitude, latitude and altitude in that order, and rotation takes
        // heading, pitch and roll, each read from the project data.
        return new VbTransform(
            new VbPosition(projectData.longitude, projectData.latitude, projectData.altitude),
            new VbRotation(projectData.heading, projectData.pitch, projectData.roll));
    }

    public void SetDefaultLocation()
    {
        var dialog = IPopupFactory<IUserInputView>.Create();
        dialog.Title = "Set Default Camera Location";

        dialog.AddMultiLineTextField("Would you like to set your current camera location as the default for anyone loading this project?");
        dialog.AddButton("Set Default", () =>
        {
            // The transform is read when the user presses Set Default, not when the dialog opens,
            // so camera moves made in between are included.
            ProjectController.SetProjectCameraTransform(GetCamera().GetCameraTransform());
        }, false, false, true);
        dialog.AddCancelButton("Cancel", null);
    }
}
