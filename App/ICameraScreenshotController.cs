/// <summary>
/// Captures a camera screenshot on request.
/// </summary>
public interface ICameraScreenshotController {
	void CaptureScreenshot();
}
