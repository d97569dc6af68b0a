/*
 * Adjusts a placement point for the shape tool. It can pull the point onto the nearest mesh vertex
 * or edge under the mouse, and it can round the direction of a new segment to multiples of the
 * rotation preference. Both do nothing while snapping is disabled. They report through ref
 * parameters, which are left unchanged when no snap applies.
 */
using VALVIDEX.Placement;
using VALVIDEX.Utility;
using UnityEngine;

public class ShapeToolSnapping : IShapeToolSnapping
{
    public readonly ISceneRaycaster SceneRaycaster;
    public readonly ISnapSettings SnapSettings;
    public readonly IPreferences Preferences;

    public IEventfulValue<bool> ShowView => SnapSettings.ShowView;

    /// <summary>
    /// Multiplied by ScreenDPI.Value to give the snap threshold in the same units as
    /// actualPixelDistance.
    /// </summary>
    private const float QueryRadius = 0.2f;

    public ShapeToolSnapping(ISceneRaycaster sceneRaycaster, ISnapSettings snapSettings, IPreferences preferences)
    {
        SceneRaycaster = sceneRaycaster;
        SnapSettings = snapSettings;
        Preferences = preferences;
    }

    public void SnapToWireframe(Vector2 mousePosition, VBRaycastHit raycastHit, ref Vector3 position, ref Vector3 nearestPosition, ref bool snapped)
    {
        if (!SnapSettings.Enabled.Value)
            return;

        var types = MeshWireframeQuery.QueryType.None;

        if (SnapSettings.Vertex.Value)
        {
            types |= MeshWireframeQuery.QueryType.Vertex;
        }
        if (SnapSettings.Edge.Value)
        {
            types |= MeshWireframeQuery.QueryType.Edge;
        }
        if(types == MeshWireframeQuery.QueryType.None)
        {
            return;
        }

        if(!raycastHit.Collider.TryGetSharedMesh(out var mesh))
        {
            return;
        }

        var transform = raycastHit.Collider.transform;

        // Candidates are searched within twice the snap radius. With ScreenDPI 100, a point found
        // 30 away only becomes nearestPosition, while one within 20 becomes position and sets
        // snapped.
        var closest = MeshWireframeQuery.GetClosestWireframePoint(mousePosition, Camera.main, mesh, transform, types, 0.4f * ScreenDPI.Value);

        if (closest.type == MeshWireframeQuery.QueryType.None)
            return;

        var localPoint = transform.TransformPoint(closest.localClosestPoint);

        snapped = closest.actualPixelDistance <= QueryRadius * ScreenDPI.Value;

        if (snapped)
        {
            position = localPoint;
        }
        else
        {
            nearestPosition = localPoint;
        }
    }

    public void SnapToAngle(Vector3 a, Vector3 b, ref Vector3 position)
    {
        if (!SnapSettings.Enabled.Value || !SnapSettings.Angle.Value)
            return;

        // The Rotate preference is in degrees.
        var gridSnapping = Preferences.Rotate.Value * Mathf.Deg2Rad;

        // Everything is flattened to b's height, so snapping only turns the segment in the
        // horizontal plane and the result keeps b's y.
        a.y = b.y;
        position.y = b.y;

        var baseDirection = b - a;
        var placeDirection = position - b;

        float baseAngle = Mathf.Atan2(baseDirection.z, baseDirection.x);
        float placeAngle = Mathf.Atan2(placeDirection.z, placeDirection.x);

        // With a 45-degree step, a base direction at 0 and a new direction at 50 degrees, the
        // ratio rounds to 1, so the segment is turned to 45 degrees and keeps its horizontal
        // length.
        float angleDifference = Mathf.Round((placeAngle - baseAngle) / gridSnapping);
        placeAngle = baseAngle + angleDifference * gridSnapping;

        float placeDistance = placeDirection.magnitude;
        placeDirection = new Vector3(Mathf.Cos(placeAngle) * placeDistance, 0, Mathf.Sin(placeAngle) * placeDistance);
        position = b + placeDirection;
    }
}
