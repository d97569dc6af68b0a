/*
 * Observable map draw status and attribution text, plus a check for whether drawing is complete.
 */
using Esri.GameEngine.MapView;

public interface IGisStatus {
   IReadOnlyEventfulValue<ArcGISDrawStatus> DrawStatus { get; }
   IReadOnlyEventfulValue<string> AttributionText { get; }
   bool IsDrawStatusComplete();
}
