/*
 * Captures the current camera's view and saves it as a PNG named after the project and the capture
 * time. The camera comes from a delegate on each call, and a null camera ends the call silently.
 * The screenshot folder must be readable and writable; otherwise the folder locations popup and an
 * explanatory dialog open instead. The image arrives through a callback passed to the camera,
 * which encodes and writes it.
 */
using VALVIDEX;
using System;
using System.IO;
using UnityEngine;

public class CameraScreenshotController : ICameraScreenshotController
{
    /// <summary>
    /// Year-month-date T hours-minutes-seconds
    /// </summary>
    public const string TimeFormat = "yyyy'-'MM'-'dd'T'HH'-'mm'-'ss";

    public readonly IFileBrowserObject FileBrowser;
    public readonly IProjectController ProjectController;
    public readonly IPreferences Preferences;
    public readonly ICamera.GetCameraDelegate CameraGetter;
    public readonly IFolderLocationPopup FolderLocationPopup;

    /// <param name="cameraGetter">Delegate that gives the current camera.</param>
    public CameraScreenshotController(IFileBrowserObject fileBrowser, IProjectController projectController, IPreferences preferences, ICamera.GetCameraDelegate cameraGetter, IFolderLocationPopup folderLocationPopup)
    {
        FileBrowser = fileBrowser;
        ProjectController = projectController;
        Preferences = preferences;
        CameraGetter = cameraGetter;
        FolderLocationPopup = folderLocationPopup;
    }

    public void CaptureScreenshot()
    {
        ICamera camera = CameraGetter.Invoke();

        if (camera == null)
        {
            return;
        }

        // Captured by the callback below, so the image is saved to the folder checked here, not
        // whatever the setting holds later.
        string screenshotFolder = LorsaniaFoldersBuilder.ScreenshotFolder.Value;

        // Offload the validity check to the 'Screenshot' folder only. The user should be made aware of any proper folders not being set properly.
        if (!FolderValidator.CanReadAndWriteTo(screenshotFolder))
        {
            FolderLocationPopup.Show();
            var newDialog = IPopupFactory<IUserInputView>.Create();
            newDialog.Title = "Cannot Take Screenshot";

            newDialog.AddMultiLineTextField("The Screenshot folder does not exist or cannot be written to. \nPlease check the Screenshot folder in Folder Locations.");
            newDialog.AddCancelButton("Okay");
            return;
        }

        camera.CreateScreenshot(Preferences.ScreenshotIncludeOverlay.Value, (cameraLocation, screenshot) =>
        {
            SaveScreenshot(screenshot, screenshotFolder);
        });
    }

    private void SaveScreenshot(RenderTexture render, string directory)
    {
        Texture2D tex = render.ToTexture2D(TextureFormat.RGBA32, false);
        byte[] screenshotBytes = tex.EncodeToPNG();
        // Every separator in TimeFormat is a quoted literal, so the stamp holds only digits,
        // hyphens and a T, with no colons in the time part.
        string filename = ProjectController.ProjectData.name + "_" + DateTime.Now.ToString(TimeFormat) + ".png";

        var jpgPath = Extensions.ValidateFilePath(ref directory, ref filename, true);

        File.WriteAllBytes(jpgPath, screenshotBytes);
        // The Texture2D is a Unity object that the garbage collector does not free, so it is
        // destroyed once its bytes are written.
        UnityEngine.Object.Destroy(tex);
    }
}
