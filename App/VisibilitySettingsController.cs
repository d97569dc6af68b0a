/*
 * Keeps a visibility settings view and four feature visibilities in step. The constructor first
 * pushes the current measurement, work zone, path and annotation visibility into the view, then
 * subscribes to the view's four toggle events. Each toggle writes its bool straight to the
 * matching controller, and Dispose removes the same handlers.
 */
using System;
using Quanovia.Runtime.Features.Annotations;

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

	public VisibilitySettingsController(IVisibilitySettingsView view, IWorkZoneController workZoneController,
		IPathController pathController, IMeasurementController measurementController, IAnnotationParameters annotationParameters)
	{
		View = view;
		WorkZoneController = workZoneController;
		PathController = pathController;
		MeasurementController = measurementController;
		AnnotationParameters = annotationParameters;

		// Seeding happens before subscribing, so the view shows the current states without raising
		// toggles back into the controllers.
		View.Set(MeasurementController.MeasurementsVisible, WorkZoneController.WorkZonesVisible,
			PathController.PathsVisible, AnnotationParameters.AnnotationsVisible.Value);
		View.OnHideMeasurementsToggled += SetMeasurementsVisible;
		View.OnHideWorkzonesToggled += SetWorkzonesVisible;
		View.OnHidePathsToggled += SetPathsVisible;
		View.OnHideAnnotationsToggled += SetAnnotationsVisible;
	}

	/// <summary>
	/// Must unsubscribe exactly the four handlers added in the constructor, or the view keeps this
	/// instance alive.
	/// </summary>
	public void Dispose()
	{
		View.OnHideMeasurementsToggled -= SetMeasurementsVisible;
		View.OnHideWorkzonesToggled -= SetWorkzonesVisible;
		View.OnHidePathsToggled -= SetPathsVisible;
		View.OnHideAnnotationsToggled -= SetAnnotationsVisible;
	}

	/// <summary>
	/// Each handler assigns the event's bool unchanged as the visibility.
	/// </summary>
	private void SetWorkzonesVisible(bool isVisible) => WorkZoneController.WorkZonesVisible = isVisible;
	private void SetPathsVisible(bool isVisible) => PathController.PathsVisible = isVisible;
	private void SetMeasurementsVisible(bool isVisible) => MeasurementController.MeasurementsVisible = isVisible;
	private void SetAnnotationsVisible(bool isVisible) => AnnotationParameters.AnnotationsVisible.Value = isVisible;
}
