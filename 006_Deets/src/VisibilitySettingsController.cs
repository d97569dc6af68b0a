using System;

/// <summary>
/// Exposes setters that apply the view's visibility toggles to the work zone, path and measurement
/// controllers.
/// </summary>
public class VisibilitySettingsController : IDisposable
{
	public readonly IVisibilitySettingsView View;
	public readonly IWorkZoneController WorkZoneController;
	public readonly IPathController PathController;
	public readonly IMeasurementController MeasurementController;
	public readonly IAnnotationParameters AnnotationParameters;

	private void SetWorkzonesVisible(bool isVisible) => WorkZoneController.WorkZonesVisible = isVisible;
	private void SetPathsVisible(bool isVisible) => PathController.PathsVisible = isVisible;
	private void SetMeasurementsVisible(bool isVisible) => MeasurementController.MeasurementsVisible = isVisible;
}
