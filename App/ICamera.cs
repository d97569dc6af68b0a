/*
 * A camera that captures screenshots at screen size or a given size, optionally limited to a
 * project object's instances. It can also move to a position and rotation and report its own
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ICamera : IComponent, IHasTransform {
	/// <summary>
	/// includeOverlay decides whether screen overlays appear in the capture.
	/// </summary>
	void CreateScreenshot(bool includeOverlay, CreateScreenshotDelegate onCreated);
	void CreateScreenshot(int width, int height, CreateScreenshotDelegate onCreated);
	void CreateScreenshot(int width, int height, IProjectObject projectObject, List<int> instanceIds, CreateScreenshotDelegate onCreated);

	void FocusToCameraLocation(VbPosition position, VbRotation rotation);
	VbTransform GetCameraTransform();
	float GetOrthographicSize();

	/// <summary>
	/// Receives the camera transform and the rendered texture for one capture.
	/// </summary>
	public delegate void CreateScreenshotDelegate(VbTransform transform, RenderTexture texture);
	public delegate ICamera GetCameraDelegate();
}
