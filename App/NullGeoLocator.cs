using UnityEngine;

// Used for .fbx imports
// NOTE: This needs to rest with the objects pivot position being flush with the 3D model.
// There is a guide on how to configure your model so that it loads correctly in VisualBuilder,
// a PDF is available from the VisualBuilder website.
public class NullGeoLocator : GeoLocator
{
    /// <summary>
    /// Never moves the model; its geo data is always zero and reported as unavailable.
    /// </summary>
    public NullGeoLocator(IProjectObject behaviour, Vector3 gridOffset) : base(behaviour, gridOffset) { }

    public override void Locate(bool isLocalEvent)
    {
    }

    public override bool GetImportedGeoData(out GeoLocatorData geoLocatorData)
    {
        geoLocatorData = GeoLocatorData.Zero;
        // Returning false tells callers that no geo data exists for this model.
        return false;
    }

    public override bool GetCurrentGeoData(out GeoLocatorData geoLocatorData)
    {
        geoLocatorData = GeoLocatorData.Zero;
        return false;
    }
}
