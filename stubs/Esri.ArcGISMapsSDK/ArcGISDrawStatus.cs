// Stand-in for the Esri ArcGIS Maps SDK: whether the view has finished drawing.
namespace Esri.GameEngine.MapView
{
    public enum ArcGISDrawStatus
    {
        InProgress,
        Completed
    }
}
