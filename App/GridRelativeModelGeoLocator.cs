using System;
using Unity.Mathematics;
using UnityEngine;

public class GridRelativeModelGeoLocator : GeoLocator
{
    public GridRelativeModelGeoLocator(IProjectObject behaviour, Vector3 gridOffset) : base(behaviour, gridOffset) { }

    public override void Locate(bool isLocalEvent)
    {
        var location = _behaviour.Data.ModelMapping.Offset;
        // Easting is negated and elevation and northing are taken from the second and third offset
        // components, so an offset of (10, 2, 5) gives easting -10, elevation 2 and northing 5.
        _importedData._easting = -location[0];
        _importedData._elevation = location[1];
        _importedData._northing = location[2];
        _importedData._angle = 0;

        // Locating resets any current edits to the imported values.
        _currentData = _importedData;

        // Only local events move the model; remote events just update the stored data.
        if (isLocalEvent)
        {
            DoIt();
        }
    }

    public override void ReLocate(Vector3 gridOffset, bool isLocalEvent)
    {
        base.ReLocate(gridOffset, isLocalEvent);

        if (isLocalEvent)
        {
            DoIt();
        }
    }

    public override void SetGeoData(GeoLocatorData geoLocatorData, bool isLocalEvent)
    {
        base.SetGeoData(geoLocatorData, isLocalEvent);

        if (isLocalEvent)
        {
            DoIt();
        }
    }

    public override bool GetImportedGeoData(out GeoLocatorData geoLocatorData)
    {
        geoLocatorData = _importedData;
        return true;
    }

    public override bool GetCurrentGeoData(out GeoLocatorData geoLocatorData)
    {
        geoLocatorData = _currentData;
        return true;
    }

    private void DoIt()
    {
        // Need different transforms as the movement for easting/northing
        // and the rotation around a rotation point do not share the same center points.
        var rotator = new GameObject("rotate").GetComponent<Transform>();
        // The rotator is parented under the high-precision parent so that its world translation is
        // taken in that space.
        CoordinateConversionExtensions.SetHPParent(rotator, false);
        rotator.localPosition = Vector3.zero;
        rotator.localRotation = Quaternion.identity;

        var offset = new GameObject("offset").GetComponent<Transform>();
        offset.SetParent(rotator, false);

        // This is temporarily needed to make the models appear forward facing in the same orientation in the browser.
        // At the moment we do not know why this is needed however feel certain it will improve in the future as browser implementation improves.
        offset.Rotate(0, 180f, 0, Space.Self);

        // Decompose the data to separate X,Y,Z points.
        double x = _currentData._easting - _gridOffset.x;
        double z = _currentData._elevation - _gridOffset.z;
        // Grid y is subtracted from northing and grid z from elevation, because the grid offset
        // keeps northing in y.
        double y = _currentData._northing - _gridOffset.y;

        // Recompose the decomposed data for easting, elevation and northing.
        Vector3 offsetPosition = new Vector3((float)x, (float)z, (float)y);

        rotator.Translate(offsetPosition, Space.World);
        // The rotation turns about the rotator after it is translated, so the child offset ends up
        // rotated around the translated point.
        rotator.Rotate(0, (float)_currentData._angle, 0, Space.Self);

        // Apply the captured data to the transform of the model after the transforms have been performed.
        Apply(offset.position, offset.rotation);

        // Destroy the transforms
        UnityEngine.Object.Destroy(offset.gameObject);
        UnityEngine.Object.Destroy(rotator.gameObject);
    }
}
