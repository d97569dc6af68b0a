/*
 * Mirrors the ArcGIS map view's draw status and attribution text into eventful values that other
 * systems can read or watch. Nothing is tracked until the layer controller reports a created map.
 * At that point the current values are copied and the view's change events are followed. Each
 * update from those events is scheduled onto the main thread through the SDK scheduler before the
 * value is set.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils;
using Esri.GameEngine.MapView;
using Esri.GameEngine.View;

/// <summary>
/// Keeps track of the Gis map status for external systems
/// </summary>
public class GisStatus : IDisposable, IGisStatus
{
	public readonly IArcGisLayerController Controller;

	IReadOnlyEventfulValue<ArcGISDrawStatus> IGisStatus.DrawStatus => DrawStatus;
	IReadOnlyEventfulValue<string> IGisStatus.AttributionText => AttributionText;

	public EventfulValue<ArcGISDrawStatus> DrawStatus { get; private set; } = new EventfulValue<ArcGISDrawStatus>();
	public EventfulValue<string> AttributionText { get; private set; } = new EventfulValue<string>();

	private ArcGISMapComponent _map;

	public GisStatus(IArcGisLayerController controller)
	{
		Controller = controller;
		
		Controller.OnGisMapCreated += OnGisMapCreated;
	}

	public void Dispose()
	{
		Controller.OnGisMapCreated -= OnGisMapCreated;

		// If no map was created, or it has no view, there are no view handlers to remove.
		if (!_map || !_map.View)
			return;

		_map.View.DrawStatusChanged -= OnDrawStatusChanged;
		_map.View.AttributionChanged -= OnAttributionChanged;
	}

	private void OnGisMapCreated(ArcGISMapComponent map)
	{
		_map = map;
		DrawStatus   .ForceSetValue(_map.View.DrawStatus);
		AttributionText.ForceSetValue(_map.View.AttributionText);

		_map.View.DrawStatusChanged += OnDrawStatusChanged;
		_map.View.AttributionChanged += OnAttributionChanged;
	}

	private void OnDrawStatusChanged(ArcGISDrawStatus drawStatus)
	{
		ArcGISMainThreadScheduler.Instance().Schedule(() => { DrawStatus.ForceSetValue(drawStatus);});
	}

	private void OnAttributionChanged()
	{
		// The text is read when the event fires, and only that string is handed to the scheduled
		// action.
		var attributionText = _map.View.AttributionText;
		ArcGISMainThreadScheduler.Instance().Schedule(() => { AttributionText.ForceSetValue(attributionText);});
	}

	/// <summary>
	/// True only when the view last reported Completed; before any map exists the value is the enum
	/// default.
	/// </summary>
	public bool IsDrawStatusComplete()
	{
		return DrawStatus.Value == ArcGISDrawStatus.Completed;
	}
}
