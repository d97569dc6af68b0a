/*
 * Draws a path shape as a LineRenderer with pooled point markers, and tests rays against its
 * vertices and segments. RebuildShape runs lines, points and colour in that order, each reading
 * the same local positions. When IsLastPointTemporary is set, the last position is treated as the
 * cursor: the line gets an extra fade vertex and the gradient dims toward it. Raycast moves the
 * ray into local space and tries vertices before segments. Both tests score a candidate by its
 * perpendicular distance divided by its depth along the ray. The score must fall below
 * TargetingDistance times ScreenProximityMultiplier, so the tolerance grows with depth.
 */
using System.Collections.Generic;
using UnityEngine;
using VALVIDEX.Utility;

public class BasePathToolView : ShapeToolView
{
    /// <summary>
    /// Places the fade vertex 75% of the way from the cursor back to the last real point, i.e. a
    /// quarter of that segment past the last point; RebuildColor uses the same factor for its
    /// gradient key.
    /// </summary>
    private const float GradientFadePointMultiplier = 0.75f;

    /// <summary>
    /// The key arrays and the gradient are static and shared by every instance; RebuildColor
    /// rewrites all the colours it needs before assigning them, so no instance can rely on values
    /// left by another.
    /// </summary>
    private static readonly GradientColorKey[] ColorKeys = new GradientColorKey[4];
    private static readonly GradientAlphaKey[] AlphaKeys = new GradientAlphaKey[4];
    private static readonly Gradient Gradient = new()
    {
        mode = GradientMode.Blend
    };

    [field: SerializeField]
    public LineRenderer LineRenderer { get; private set; }
    [field: SerializeField]
    public ShapeToolPointView PointViewTemplate { get; private set; }
    [field: SerializeField]
    public float TargetingDistance { get; private set; } = 0.1f;

    /// <summary>
    /// Pool slot i holds the marker for position i; RebuildPoints keeps that index match even for
    /// hidden markers.
    /// </summary>
    private readonly ActivePrefabPool<ShapeToolPointView> PointViews = new();

    public IList<ShapeToolPointView> ActivePointViews => PointViews.ActiveItems;

    protected override void Awake()
    {
        base.Awake();
        PointViews.Prefab = PointViewTemplate;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        PointViews.ReleaseAllAndClear();
    }

    protected override bool RebuildShape(IShapeData shape)
    {
        // An empty shape leaves the line and markers as they were and reports failure.
        if (shape.Positions.Count <= 0) return false;
        RebuildLines(shape.Positions);
        RebuildPoints(shape.Positions);
        RebuildColor(shape);
        return true;
    }

    private void RebuildLines(List<Vector3> localPositions)
    {
        // In drawing mode the line has one more vertex than there are positions. With A, B and
        // cursor C, the count is 4: vertices 0-2 are set to A, B, C, then vertex 2 becomes the
        // fade point and vertex 3 becomes C, giving A, B, F, C.
        int linePointCount = localPositions.Count;

        bool isDrawingMode = IsLastPointTemporary;
        if (isDrawingMode) linePointCount++;

        LineRenderer.positionCount = linePointCount;
        for (int i = 0; i < localPositions.Count; i++)
        {
            LineRenderer.SetPosition(i, localPositions[i]);
        }

        if (isDrawingMode)
        {
            // Reading [^2] needs at least two positions whenever the last point is temporary.
            Vector3 lastPoint = localPositions[^2];
            Vector3 cursorPoint = localPositions[^1];
            var fadePoint = Vector3.Lerp(cursorPoint, lastPoint, GradientFadePointMultiplier);
            LineRenderer.SetPosition(linePointCount - 2, fadePoint);
            LineRenderer.SetPosition(linePointCount - 1, cursorPoint);
        }
    }

    private void RebuildPoints(List<Vector3> localPositions)
    {
        if (PointViews.Prefab == null) return;
        Transform parent = transform;
        int pointCount = localPositions.Count;
        for (int i = 0; i < pointCount; i++)
        {
            ShapeToolPointView pointView = PointViews.GetOrAcquire(i, parent);
            Vector3 pointPosition = localPositions[i];
            // A NaN position hides its marker but still uses its slot, so later markers keep their
            // indices.
            if (pointPosition.IsNaN())
            {
                pointView.gameObject.SetActive(false);
            }
            else
            {
                pointView.gameObject.SetActive(true);
                pointView.transform.localPosition = pointPosition;
            }
        }
        // Returns markers left from a longer earlier shape, so ActiveItems has one entry per
        // position before the rotation pass indexes it.
        PointViews.ReleaseExcess(pointCount);

        // Each marker faces the next point. A repeated position keeps the previous rotation,
        // because SafeLookRotation would get a zero vector. The final marker reuses the last
        // segment's rotation, and a single point stays at identity.
        var rotation = Quaternion.identity;
        var previousPointPosition = localPositions[0];
        for (int i = 1; i < localPositions.Count; i++)
        {
            var pointPosition = localPositions[i];
            if (previousPointPosition != pointPosition)
            {
                rotation = MathUtilities.SafeLookRotation(pointPosition - previousPointPosition);
            }
            PointViews.ActiveItems[i - 1].transform.localRotation = rotation;
            previousPointPosition = pointPosition;
        }
        var activeItems = PointViews.ActiveItems;
        activeItems[^1].transform.localRotation = rotation;
    }

    static BasePathToolView()
    {
        for (int i = 0; i < ColorKeys.Length; i++)
        {
            // Spreads the four keys evenly at times 0, 1/3, 2/3 and 1 with full alpha;
            // RebuildColor moves keys 1 and 2 in drawing mode.
            ColorKeys[i].time = (float)i / (ColorKeys.Length - 1);
            AlphaKeys[i].time = (float)i / (AlphaKeys.Length - 1);
            AlphaKeys[i].alpha = 1f;
        }
        Gradient.mode = GradientMode.Blend;
    }

    private void RebuildColor(IShapeData shape)
    {
        Color baseColor = shape.Color.ToColor();
        ColorKeys[0].color = baseColor;
        ColorKeys[1].color = baseColor;
        ColorKeys[2].color = baseColor;
        // The last colour key is half the base colour, so the line darkens toward its end.
        ColorKeys[3].color = baseColor * 0.5f;

        if (IsLastPointTemporary)
        {
            // The cursor segment fades to alpha 0.15 unless the line loops, in which case it stays
            // opaque.
            float cursorPointAlpha = LineRenderer.loop ? 1f : 0.15f;
            AlphaKeys[2].alpha = cursorPointAlpha;
            AlphaKeys[3].alpha = cursorPointAlpha;

            float pathLengthSquared = PathData.CalculateStraightLength(shape.Positions);
            Vector3 last = shape.Positions[^1];
            Vector3 previous = shape.Positions[^2];
            // This is the cursor segment's share of the value returned by CalculateStraightLength.
            // If that value is 4 and the segment is 1, the share is 0.25: key 1 moves to 0.75 (the
            // last real point), and key 2 moves to 1 - 0.25 * 0.75 = 0.8125 (the fade vertex).
            float lastPointTimeMultiplier = Vector3.Distance(last, previous) / pathLengthSquared;
            ColorKeys[1].time = 1f - lastPointTimeMultiplier;
            AlphaKeys[1].time = 1f - lastPointTimeMultiplier;
            ColorKeys[2].time = 1f - lastPointTimeMultiplier * GradientFadePointMultiplier;
            AlphaKeys[2].time = 1f - lastPointTimeMultiplier * GradientFadePointMultiplier;
        }
        else
        {
            AlphaKeys[2].alpha = 1f;
            AlphaKeys[3].alpha = 1f;
        }

        Gradient.colorKeys = ColorKeys;
        Gradient.alphaKeys = AlphaKeys;
        LineRenderer.colorGradient = Gradient;
    }

    public override ShapeToolRaycastHit Raycast(Ray ray, int ignoreLastPoints)
    {
        // ignoreLastPoints drops trailing positions, such as the cursor, from both tests; if none
        // remain, the default hit is returned.
        if (Shape.Positions.SafeCount() - ignoreLastPoints <= 0)
            return ShapeToolRaycastHit.Default;

        Transform localSpace = transform;
        ray.origin = localSpace.InverseTransformPoint(ray.origin);
        ray.direction = localSpace.InverseTransformDirection(ray.direction);

        // Vertex hits win: segments are only tested when no vertex is close enough.
        if (TryGetTargetPoint(ray, ignoreLastPoints, out var target) ||
            TryGetTargetLine(ray, ignoreLastPoints, out target))
        {
            return target;
        }

        return ShapeToolRaycastHit.Default;
    }

    /// <summary>
    /// Dividing the distance by depth makes the test roughly angular. With a threshold of 0.1, a
    /// point 10 units along the ray qualifies within 1 unit of it. Points behind the origin are
    /// skipped. A strict comparison keeps the earlier index on ties. Returns a hit with an up
    /// normal and the vertex index.
    /// </summary>
    protected virtual bool TryGetTargetPoint(Ray localRay, int ignoreLastPoints, out ShapeToolRaycastHit target)
    {
        target = new ShapeToolRaycastHit(
            ShapeToolRaycastHit.TargetType.Point,
            false,
            -1,
            default,
            Vector3.up,
            default);

        var positions = Shape.Positions;
        int checkCount = positions.Count - ignoreLastPoints;

        if (checkCount <= 0) return false;

        float closestValue = TargetingDistance * ScreenProximityMultiplier;
        for (int i = 0; i < checkCount; i++)
        {
            Vector3 position = positions[i];
            float distanceAlongRay = Trigonometry.GetDistanceAlongRay(localRay, position);
            if (distanceAlongRay < 0) continue; // is behind the camera

            float rayRelativeDistance = Trigonometry.GetDistanceRayToPoint(localRay, position);
            rayRelativeDistance /= distanceAlongRay;

            if (closestValue <= rayRelativeDistance) continue;

            closestValue = rayRelativeDistance;
            target.index = i;
            target.position = position;
        }
        if (target.index < 0) return false;

        target.LocalToWorldSpace(transform);
        return true;
    }

    /// <summary>
    /// The hit index is the segment's start vertex, and the normal is the segment direction,
    /// normalised after the world-space conversion.
    /// </summary>
    protected virtual bool TryGetTargetLine(Ray localRay, int ignoreLastPoints, out ShapeToolRaycastHit target)
    {
        target = new ShapeToolRaycastHit(
            ShapeToolRaycastHit.TargetType.Line,
            false,
            -1,
            default,
            default,
            default);

        // For values above 1, one fewer point is dropped, so the segment ending at the first
        // ignored point can still be hit. With 1, only the segment into the last point is
        // excluded.
        if (ignoreLastPoints > 1) ignoreLastPoints--;

        var positions = Shape.Positions;
        int checkCount = positions.Count - ignoreLastPoints;

        if (checkCount < 2) return false;

        float closestValue = TargetingDistance * ScreenProximityMultiplier;
        Vector3 previousPosition = positions[0];
        for (int i = 1; i < checkCount; i++)
        {
            Vector3 position = positions[i];

            Trigonometry.ClosestPointsOnTwoLines(
                previousPosition, position - previousPosition,
                localRay.origin, localRay.direction, true, false,
                out Vector3 pathPoint, out Vector3 rayPoint);

            float distanceAlongRay = Trigonometry.GetDistanceAlongRay(localRay, pathPoint);
            if (distanceAlongRay >= 0) // not behind the camera
            {
                float rayRelativeDistance = Vector3.Distance(pathPoint, rayPoint);
                rayRelativeDistance /= distanceAlongRay;

                if (closestValue > rayRelativeDistance)
                {
                    closestValue = rayRelativeDistance;
                    target.index = i - 1;
                    target.position = pathPoint;
                    target.normal = position - previousPosition;
                }
            }
            previousPosition = position;
        }
        if (target.index < 0) return false;

        target.LocalToWorldSpace(transform);
        target.normal.Normalize();
        return true;
    }
}
