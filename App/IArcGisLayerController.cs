/*
 * A GIS layer controller that announces the ArcGIS map components it creates.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public interface IArcGisLayerController : IGisLayerController {
   event System.Action<ArcGISMapComponent> OnGisMapCreated;
}
