/*
 * Converts rotations and positions between the SDK's universe space, the local east-north-up
 * tangent frame at a point, and Unity world space. These conversions read static references to the
 * map component and the HP root. Other code must assign them through the setters before
 * ToWorldRotation or ToArcGISPoint is called.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.View;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class GisExtensions
{
    private static ArcGISMapComponent _arcGISMapComponent;

    private static HPRoot _hpRoot;

    private static Transform _hpRootContainerTransform;

    public static bool HasArcGISMapViewComponent => _arcGISMapComponent != null;
    public static ArcGISMapComponent ArcGISMapComponent { get { return _arcGISMapComponent; } set { _arcGISMapComponent = value; } }
    public static bool HasHPRoot => _hpRoot != null;
    public static HPRoot HPRoot { get { return _hpRoot; } set { _hpRoot = value; } }
    public static bool HasHPRootContainerTransform => _hpRootContainerTransform != null;
    public static Transform HPRootContainerTransform { get { return _hpRootContainerTransform; } set { _hpRootContainerTransform = value; } }

    /// <summary>
    /// Calls to this method are removed at compile time unless UNITY_ASSERTIONS is defined, so it
    /// logs only in builds with assertions enabled. The caller's member name fills the message.
    /// </summary>
    [Conditional("UNITY_ASSERTIONS")]
    private static void Assert(Component component, [CallerMemberName] string name = null)
    {
        if (component == null)
        {
            Debug.LogError($"{nameof(GisExtensions)}.{name} is null. If this is within a Unit Test, try putting it in a using (new TestCoordinateConverter(...)) and/or using (new GisExtensionsTestContext(...)) block.");
        }
    }

    /// <summary>
    /// Multiplies by the inverse of the tangent frame's rotation at the position. For example, a
    /// universe rotation equal to that frame's rotation gives the identity.
    /// </summary>
    public static quaternion ToTangentRotation(this quaternion universeRotation, double3 universePosition, ArcGISView arcGISView)
    {
        return math.mul(math.inverse(HPMath.GetRotation(arcGISView.GetENUReference(universePosition))), universeRotation);
    }

    /// <summary>
    /// Reverses ToTangentRotation by applying the tangent frame's rotation at the same position.
    /// </summary>
    public static quaternion ToUniverseRotation(this quaternion tangentRot, double3 universePosition, ArcGISView arcGISView)
    {
        return math.mul(HPMath.GetRotation(arcGISView.GetENUReference(universePosition)), tangentRot);
    }

    public static quaternion ToWorldRotation(this quaternion universeRotation)
    {
        return HPRoot.TransformRotation(universeRotation);
    }

    public static ArcGISPoint ToArcGISPoint(this double3 universePosition)
    {
        return ArcGISMapComponent.View.WorldToGeographic(universePosition);
    }
}
