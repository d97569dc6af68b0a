/*
 * Geolocates a TrimBim model. The imported position is the negated model offset with a zero angle.
 * Locate, ReLocate and SetGeoData move the object only for local events, using DoIt to compose the
 * pose with temporary transforms. The getters return false and Zero when the object has no
 * TrimBimModel.
 */
using VALVIDEX.Utility;
using UnityEngine;

public class TrimBimGeoLocator : GeoLocator {
  TrimBimModel _trimBimModel;

  public TrimBimGeoLocator(IProjectObject behaviour, Vector3 gridOffset) : base(behaviour, gridOffset) {
    // Throws InvalidCastException if the behaviour is not a Component. The model is looked up once
    // here and stays null if it is absent.
    _trimBimModel = ((Component)behaviour).GetComponent<TrimBimModel>();
  }

  public override void Locate(bool isLocalEvent) {
    if (!_trimBimModel) return;
    var offset = _trimBimModel.OffsetVector;
    // For an offset of (100, 200, 5), this gives easting -100, northing -200 and elevation -5.
    _importedData._easting = -offset.X;
    _importedData._northing = -offset.Y;
    _importedData._elevation = -offset.Z;
    _importedData._angle = 0;

    _currentData = _importedData;
    // Non-local events only update the stored data and leave the transform unchanged.
    if (isLocalEvent) DoIt();
  }

  public override void ReLocate(Vector3 gridOffset, bool isLocalEvent) {
    base.ReLocate(gridOffset, isLocalEvent);
    if (!_trimBimModel) return;
    if (isLocalEvent) DoIt();
  }

  public override bool GetImportedGeoData(out GeoLocatorData geoLocatorData) {
    geoLocatorData = GeoLocatorData.Zero;
    if (!_trimBimModel) return false;
    geoLocatorData = _importedData;
    return true;
  }

  public override bool GetCurrentGeoData(out GeoLocatorData geoLocatorData) {
    geoLocatorData = GeoLocatorData.Zero;
    if (!_trimBimModel) return false;
    geoLocatorData = _currentData;
    return true;
  }

  public override void SetGeoData(GeoLocatorData geoLocatorData, bool isLocalEvent) {
    base.SetGeoData(geoLocatorData, isLocalEvent);
    if (isLocalEvent) DoIt();
  }

  void DoIt() {
    // A new GameObject always has a Transform, so this lookup cannot return null.
    var rotate = new GameObject("rotate").GetComponent<Transform>();
    rotate.SetHPParent(false);
    rotate.localPosition = Vector3.zero;
    rotate.localRotation = Quaternion.identity;

    var offset = new GameObject("offset").GetComponent<Transform>();
    offset.SetParent(rotate, false);

    // The rotation is applied before the world-space translation. The child then carries both the
    // rotated orientation and the translated position that Apply receives.
    rotate.Rotate(0, (float)_currentData._angle, 0, Space.Self);

    // Northing maps to Unity z and elevation to y, so the grid offset's y and z are swapped to
    // match. For example, easting 500, northing 300, elevation 10 and grid offset (400, 250, 0)
    // give (100, 10, 50).
    double x = _currentData._easting - _gridOffset.x;
    double y = _currentData._elevation - _gridOffset.z;
    double z = _currentData._northing - _gridOffset.y;
    var newTranslation = new Vector3((float)x, (float)y, (float)z);
    rotate.Translate(newTranslation, Space.World);

    Apply(offset.position, offset.rotation);
    // The helpers are destroyed only after their pose has been read. Object.Destroy is deferred
    // until the end of the frame.
    Object.Destroy(offset.gameObject);
    Object.Destroy(rotate.gameObject);
  }
}
