using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// <para>
/// 1. GetImportedGeoData
///   If the model has changed, we want to see and use these values in the UI.
/// </para>
/// <para>
/// 2. GetCurrentGeoData
///   Used to show the current Geo data on the UI.
/// </para>
/// <para>
/// 3. Implement TranslationState and RotationState with initial values.
/// </para>
/// </summary>
public abstract class GeoLocator
{
    /// <summary>
    /// The model object whose transform is set through Apply.
    /// </summary>
    protected IProjectObject _behaviour;

    /// <summary>
    /// Subtracted from the geo data when placing the model, so changing it moves the model.
    /// </summary>
    protected Vector3 _gridOffset;

    // Object setup paramters.
    protected Transform _centredParent;
    protected Vector3 _centredOffset;
    protected GeoLocatorData _currentData;
    /// <summary>
    /// The values read from the model when it was imported; _currentData holds the values set
    /// later.
    /// </summary>
    protected GeoLocatorData _importedData;

    public GeoLocator(IProjectObject behaviour, Vector3 gridOffset)
    {
        _behaviour = behaviour;
        _gridOffset = gridOffset;
    }

    public abstract void Locate(bool isLocalEvent);

    /// <summary>
    /// If the easting, northing & elevation need to be relocated due to the grid changing,
    /// and a grid is active, then this is how we will do it, since the global transform will be skewed.
    /// </summary>
    public virtual void ReLocate(Vector3 gridOffset, bool isLocalEvent)
    {
        _gridOffset = gridOffset;
    }

    public virtual void SetGeoData(GeoLocatorData geoLocatorData, bool isLocalEvent)
    {
        _currentData = geoLocatorData;
    }

    /// <summary>
    /// If the geolocation has been changed, then invoke the Location as it is set. 
    /// </summary>
    protected virtual void Apply(Vector3 position, Quaternion rotation)
    {
        // The Begin and End calls bracket the change, and the Transformed event is raised only
        // after the transform has been applied.
        _behaviour.BeginTransforming();
        var transform = VbTransformExtensions.From(position, rotation);
        VbTransformExtensions.Apply(transform, _behaviour, true);
        _behaviour.EndTransforming(transform);
        TransformableUtils.InvokeTransformed(_behaviour);
    }

    public abstract bool GetImportedGeoData(out GeoLocatorData geoLocatorData);

    public abstract bool GetCurrentGeoData(out GeoLocatorData geoLocatorData);
}
