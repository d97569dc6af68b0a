/*
 * Forwards each click of this button to the injected controller's screenshot capture.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraScreenshotButton : ButtonWrapper
{
    [Inject]
    public readonly ICameraScreenshotController Controller;

    protected override void OnClick()
    {
        Controller.CaptureScreenshot();
    }
}
