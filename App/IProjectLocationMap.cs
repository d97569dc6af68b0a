/*
 * Reads and sets the project's location on a map, either as a world position or as latitude and
 * longitude, and exposes the map camera and its altitude.
 */
using UnityEngine;

public interface IProjectLocationMap
{
    Camera Camera { get; }

    void SetCameraAltitude(double altitude);
    void GetProjectLocation(out Vector3 worldPosition);
    void GetProjectLocation(out double latitude, out double longitude);
    void SetProjectLocation(double latitude, double longitude, bool moveCamera = true);
    /// <summary>
    /// Unlike the latitude and longitude overload, this one returns a bool about the outcome of the
    /// ray.
    /// </summary>
    bool SetProjectLocation(Ray ray);
}
