/*
 * Coordinate converter for ArcGIS scenes. It translates between Unity world space, high-precision
 * universe space under the HP root, and geographic Vb positions and rotations. World and universe
 * coordinates convert through the HP root's transform, while universe and geographic ones go
 * through the ArcGIS map view. The Apply overloads write onto an ArcGISLocationComponent if the
 * target has one, otherwise onto an HPTransform, and otherwise defer to the base converter. With
 * immediate set, they push the change to the Unity transform at once. Most calls need
 * GisExtensions to have a ready HP root and map component.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using System;
using Unity.Mathematics;
using UnityEngine;

public class GisCoordinateConverter : CoordinateConverter
{
    public override Transform RootTransform => GisExtensions.HPRootContainerTransform;

    /// <summary>
    /// Reparents under the HP root container and ensures a location component exists, so later
    /// Apply calls on this transform take the ArcGIS branch.
    /// </summary>
    public override void SetHPParent(Transform transform, bool worldPositionStays)
    {
        transform.SetParent(GisExtensions.HPRootContainerTransform, worldPositionStays);

        if (!transform.TryGetComponent(out ArcGISLocationComponent _))
            transform.gameObject.AddComponent<ArcGISLocationComponent>();
    }

    public override double3 ToUniversePosition(Vector3 worldPosition)
    {
        return GisExtensions.HPRoot.InverseTransformPoint(HPMath.ToDouble3(worldPosition));
    }

    public override Vector3 ToWorldPosition(double3 universePosition)
    {
        return GisExtensions.HPRoot.TransformPoint(universePosition).ToVector3();
    }

    public override VbPosition ToVbPosition(Vector3 worldPosition)
    {
        // The world position is first taken into universe space through the inverse of the HP
        // root, then turned into a geographic position.
        return GisExtensions.HPRoot.InverseTransformPoint(worldPosition.ToDouble3()).ToVbPosition();
    }

    public override VbPosition ToVbPosition(double3 universePosition)
    {
        return GisExtensions.ArcGISMapComponent.View.WorldToGeographic(universePosition).ToVbPosition();
    }

    public override Vector3 ToWorldPosition(VbPosition position)
    {
        // Goes from geographic to universe space first, then through the HP root into world space.
        return GisExtensions.HPRoot.TransformPoint(position.ToUniversePosition()).ToVector3();
    }

    public override double3 ToUniversePosition(VbPosition position)
    {
        return GisExtensions.ArcGISMapComponent.View.GeographicToWorld(position.ToArcGISPoint());
    }

    /// <summary>
    /// The rotation is resolved in universe space at the given position, then carried into world
    /// space by the HP root.
    /// </summary>
    public override quaternion ToWorldRotation(VbRotation rotation, double3 position)
    {
        return GisExtensions.HPRoot.TransformRotation(rotation.ToUniverseRotation(position));
    }

    public override quaternion ToUniverseRotation(VbRotation rotation, double3 position)
    {
        // Turns heading, pitch and roll into a Cartesian orientation using the view's spatial
        // reference and map type, so the result depends on the position passed in.
        return GeoUtils.ToCartesianRotation(position, rotation.ToArcGISRotation(), GisExtensions.ArcGISMapComponent.View.SpatialReference, GisExtensions.ArcGISMapComponent.View.Map.MapType).ToQuaternion();
    }

    public override VbRotation ToVbRotation(quaternion rotation, double3 cartesianPosition)
    {
        // A failed conversion is logged and the default rotation is returned, so callers never see
        // the exception.
        try
        {
            // The incoming world rotation is taken back into universe space through the inverse of
            // the HP root before conversion.
            return GeoUtils.FromCartesianRotation(cartesianPosition, GisExtensions.HPRoot.InverseTransformRotation(rotation).ToQuaterniond(), GisExtensions.ArcGISMapComponent.View.SpatialReference, GisExtensions.ArcGISMapComponent.View.Map.MapType).ToVbRotation();
        }
        catch (Exception e)
        {
            Debug.LogError($"Error converting quaternion: {rotation} to VbRotation at position {cartesianPosition}. Falling back to default rotation.");
            Debug.LogException(e);
            return VbRotation.Default;
        }
    }

    public override VbTransform WorldToVb(Transform transform)
    {
        // A location component already holds geographic values, so they are read directly instead
        // of converting the Unity transform.
        if (transform.TryGetComponent(out ArcGISLocationComponent locationComponent))
            return locationComponent.ToVbTransform();

        return base.WorldToVb(transform);
    }

    public override void Apply(VbPosition position, Transform to, bool immediate = true)
    {
        if (to.TryGetComponent(out ArcGISLocationComponent locationComponent))
        {
            locationComponent.Position = position.ToArcGISPoint();

            // Without immediate, only the stored geographic position changes and the Unity
            // transform is not updated here.
            if (immediate)
            {
                locationComponent.StartSync();
                locationComponent.HpTransform.UpdateUnityTransformWorldSpace();
            }
        }
        else if (to.TryGetComponent(out HPTransform hpTransform))
        {
            hpTransform.UniversePosition = position.ToUniversePosition();

            if (immediate)
                hpTransform.UpdateUnityTransformWorldSpace();
        }
        else
        {
            base.Apply(position, to, immediate);
        }
    }

    public override void Apply(VbRotation rotation, Transform to, bool immediate = true)
    {
        if (to.TryGetComponent(out ArcGISLocationComponent locationComponent))
        {
            locationComponent.Rotation = rotation.ToArcGISRotation();

            if (immediate)
            {
                locationComponent.StartSync();
                locationComponent.HpTransform.UpdateUnityTransformWorldSpace();
            }
        }
        else if (to.TryGetComponent(out HPTransform hpTransform))
        {
            // The rotation is computed at the transform's current universe position, so when both
            // change the position should be set first.
            hpTransform.UniverseRotation = rotation.ToUniverseRotation(hpTransform.UniversePosition);

            if (immediate)
                hpTransform.UpdateUnityTransformWorldSpace();
        }
        else
        {
            base.Apply(rotation, to, immediate);
        }
    }

    public override void Apply(VbTransform transform, Transform to, bool immediate = true)
    {
        // Only update if necessary to limit unnecessary clean up
        if (to.TryGetComponent(out ArcGISLocationComponent locationComponent))
        {
            var position = transform.Position.ToArcGISPoint();
            var rotation = transform.Rotation.ToArcGISRotation();

            // Skipping near-equal values avoids a resync and a Unity transform update when nothing
            // has changed.
            if (Approximately(locationComponent.Position, position) && Approximately(locationComponent.Rotation, rotation))
                return;

            locationComponent.Position = position;
            locationComponent.Rotation = rotation;

            if (immediate)
            {
                locationComponent.StartSync();

                // Unlike the single-value overloads, this branch checks for a missing HP transform
                // before updating.
                if (locationComponent.HpTransform != null)
                    locationComponent.HpTransform.UpdateUnityTransformWorldSpace();
            }
        }
        else if (to.TryGetComponent(out HPTransform hpTransform))
        {
            var position = transform.Position.ToUniversePosition();
            // Rotation is computed at the new universe position so it is relative to the surface
            // at the destination.
            var rotation = transform.Rotation.ToUniverseRotation(position);

            if (Approximately(hpTransform.UniversePosition, position) && Approximately(hpTransform.UniverseRotation, rotation))
                return;

            hpTransform.UniversePosition = position;
            hpTransform.UniverseRotation = rotation;

            if (immediate)
                hpTransform.UpdateUnityTransformWorldSpace();
        }
        else
        {
            base.Apply(transform, to, immediate);
        }
    }

    public override void SetLocalScale(Transform transform, Vector3 localScale)
    {
        // Scale is set on the HP transform, and the base converter is not called in that case.
        if (transform.TryGetComponent(out HPTransform hpTransform))
        {
            hpTransform.LocalScale = localScale;
            return;
        }

        base.SetLocalScale(transform, localScale);
    }

    /// <summary>
    /// A null point on either side counts as not equal, so a component with no position always gets
    /// written.
    /// </summary>
    public static bool Approximately(ArcGISPoint a, ArcGISPoint b)
    {
        return a != null && b != null && (Mathd.Approximately(a.X, b.X) && Mathd.Approximately(a.Y, b.Y) && Mathd.Approximately(a.Z, b.Z));
    }

    /// <summary>
    /// Angles are compared as plain numbers, so 0 and 360 degrees count as different and trigger a
    /// write.
    /// </summary>
    public static bool Approximately(ArcGISRotation a, ArcGISRotation b)
    {
        return Mathd.Approximately(a.Heading, b.Heading) && Mathd.Approximately(a.Pitch, b.Pitch) && Mathd.Approximately(a.Roll, b.Roll);
    }

    public static bool Approximately(double3 a, double3 b)
    {
        return Mathd.Approximately(a.x, b.x) && Mathd.Approximately(a.y, b.y) && Mathd.Approximately(a.z, b.z);
    }
}
