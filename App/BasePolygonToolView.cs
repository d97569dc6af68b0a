/*
 * Base view for polygon-style tools that turns shape data into a procedural polygon with face
 * colliders and adds face hits to raycasting. Rebuilding first runs the path view's rebuild and
 * clears the polygon when that fails. Raycasts try points and lines from the base view first, then
 * the nearest polygon face.
 */
using UnityEngine;
using WinDocky;

public interface IBasePolygonToolView : IBasePathToolView
{
    IProceduralPolygonShape ProceduralPolygonShape { get; }
}

public class BasePolygonToolView : BasePathToolView, IBasePolygonToolView
{
    [SerializeField] private ProceduralPolygonShape _proceduralPolygonShape;

    public IProceduralPolygonShape ProceduralPolygonShape => _proceduralPolygonShape;

    protected override bool RebuildShape(IShapeData shape)
    {
        if (!base.RebuildShape(shape))
        {
            // A failed base rebuild leaves no stale faces or colliders behind.
            ProceduralPolygonShape.Clear();
            return false;
        }

        // Faces are generated with face colliders, which are what TryGetTargetFace raycasts
        // against.
        ProceduralPolygonGenerator.Generate(ProceduralPolygonShape, shape, ProceduralPolygonGenerator.ColliderType.Faces);
        return true;
    }

    #region Raycasting
    public override ShapeToolRaycastHit Raycast(Ray ray, int ignoreLastPoints)
    {
        // Points and lines take priority: a face is only tested when the base raycast found
        // nothing.
        var lineOrPoint = base.Raycast(ray, ignoreLastPoints);
        if (lineOrPoint.type != ShapeToolRaycastHit.TargetType.None)
        {
            return lineOrPoint;
        }

        if (TryGetTargetFace(ray, ignoreLastPoints, out lineOrPoint))
        {
            return lineOrPoint;
        }

        return ShapeToolRaycastHit.Default;
    }

    private bool TryGetTargetFace(Ray ray, int ignoreLastPoints, out ShapeToolRaycastHit target)
    {
        // Index -1 marks "no face hit yet"; the return value tests for it. The up normal is only a
        // placeholder until a hit replaces it.
        target = new ShapeToolRaycastHit(
            ShapeToolRaycastHit.TargetType.Face,
            false,
            -1,
            default,
            Vector3.up,
            default);

        // Each hit passes the current nearest distance as the maximum, so later colliders only
        // register closer hits and the loop ends on the nearest face.
        var distance = float.MaxValue;

        var colliders = ProceduralPolygonShape.ActiveColliders;
        var count = colliders.Count;

        // If first part of closing loop is not present, don't target it
        if (ignoreLastPoints > 0)
        {
            // For example, with 5 colliders and ignoreLastPoints 2 the count becomes 4, so the
            // last collider is skipped; with ignoreLastPoints 1 nothing is skipped.
            count -= (ignoreLastPoints - 1);
        }

        for (int i = 0; i < count; i++)
        {
            if (colliders[i].Raycast(ray, out var hit, distance))
            {
                if (distance > hit.distance)
                {
                    distance = hit.distance;
                    target.index = i;
                    target.position = hit.point;
                    target.normal = hit.normal;
                }
            }
        }

        // True only if at least one collider was hit within range.
        return (target.index >= 0);
    }
    #endregion
}
