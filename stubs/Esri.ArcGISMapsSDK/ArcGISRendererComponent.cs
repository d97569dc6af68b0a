// Stand-in for the Esri ArcGIS Maps SDK: the map's renderer; the map's tile meshes would be its
// children (the stand-in fetches none).
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    public class ArcGISRendererComponent : MonoBehaviour
    {
    }
}
