/*
 * Works out which parts of 3D objects fall inside a 2D screen rectangle. It either applies a
 * per-target sub-selection of instance ids or answers whether anything visible is inside. Every
 * entry point first calls SetRect, which caches the rectangle, its corners, and the main camera's
 * clip planes, size and matrices. Each renderer then sets the renderer-to-camera matrix that all
 * projections use. Tests go from coarse to fine: renderer mesh bounds, then mapping bounds, then
 * triangles from mesh data held in static buffers. Bounds wholly inside the rectangle skip the
 * finer tests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Zenject;
using VALVIDEX;

public sealed class SubSelectionMarquee : MarqueeSelector.Mode, ISubSelectionMarquee
{
    public readonly ISubSelection SubSelection;
    public readonly IFrustumQueryController FrustumQueryController;
    public readonly IApplicationPreferences ApplicationPreferences;

    private SelectionType _selectionType;
    private Rect _rect;
    /// <summary>
    /// Clip distances compared by FrustumRectCheck against the signed camera-local depth of
    /// projected points.
    /// </summary>
    private float _near;
    private float _far;
    /// <summary>
    /// Camera size divided by GUI scaling, e.g. 1920 pixels at scaling 2 gives 960, so projected
    /// positions are scaled the same way.
    /// </summary>
    private float _pixelWidth;
    private float _pixelHeight;

    /// <summary>
    /// Rectangle corners, used as the ends of its two diagonals and as the point tested against
    /// triangles.
    /// </summary>
    private Vector2 _rectBottomLeft;
    private Vector2 _rectBottomRight;
    private Vector2 _rectTopLeft;
    private Vector2 _rectTopRight;
    private Matrix4x4 _worldToCameraLocalMatrix;
    private Matrix4x4 _cameraLocalToClipMatrix;
    /// <summary>
    /// Set per renderer in TryGetRendererDetails; LocalToScreenSpace uses whichever renderer was
    /// checked last.
    /// </summary>
    private Matrix4x4 _rendererToCameraLocalMatrix;

    public SubSelectionMarquee(ISubSelection subSelection, IFrustumQueryController frustumQueryController, IApplicationPreferences applicationPreferences)
    {
        SubSelection = subSelection;
        FrustumQueryController = frustumQueryController;
        ApplicationPreferences = applicationPreferences;
    }

    public override void OnRelease(SelectionType selectionType, Rect screenRect)
    {
        _selectionType = selectionType;
        // SetRect must run before Select because all projection state comes from it.
        SetRect(screenRect);
        Select();
    }

    private void SetRect(Rect screenRect)
    {
        _rect = screenRect;
        _rectBottomLeft = _rect.min;
        _rectBottomRight = _rectBottomLeft;
        _rectBottomRight.x += _rect.width;
        _rectTopLeft = _rectBottomLeft;
        _rectTopLeft.y += _rect.height;
        _rectTopRight = _rectBottomRight;
        _rectTopRight.y += _rect.height;

        var cam = Camera.main!;
        _near = cam.nearClipPlane;
        _far = cam.farClipPlane;

        var pixelScale = 1f / ApplicationPreferences.GUIScaling.Value;
        _pixelWidth = cam.pixelWidth * pixelScale;
        _pixelHeight = cam.pixelHeight * pixelScale;
        var camTransform = cam.transform;
        _worldToCameraLocalMatrix = camTransform.worldToLocalMatrix;
        // Maps camera-transform local space through world space into clip space, for points
        // already made camera-local in LocalToScreenSpace.
        _cameraLocalToClipMatrix = cam.projectionMatrix * cam.worldToCameraMatrix * camTransform.localToWorldMatrix;
    }

    private void Select()
    {
        var selection = SubSelection.Targets;

        var selectableObjects = ObjectPool.AcquireSet<IProjectObject>();

        var selectedInstanceIds = ObjectPool.AcquireSet<int>();
        foreach (var target in selection)
        {
            // One id set is reused for every target, so it is cleared before each gather.
            selectedInstanceIds.Clear();
            Select(target, selectedInstanceIds);
            var targetSelection = SubSelection.GetOrCreate(target);
            targetSelection.SelectedIds.ApplySelection(_selectionType, selectedInstanceIds);

            // A target is kept only if ids remain selected after applying the selection type.
            if (targetSelection.SelectedIds.Count > 0)
            {
                selectableObjects.Add(target);
            }
        }

        // With Replace, targets left with no selected ids drop out of the target set; other types
        // leave the targets as they are.
        if (_selectionType == SelectionType.Replace)
        {
            SubSelection.Targets.SetContents(selectableObjects, false);
        }

        ObjectPool.Release(selectableObjects);
        ObjectPool.Release(selectedInstanceIds);
    }

    /// <summary>
    /// Static, so shared by every instance: the vertices and per-submesh index lists of the last
    /// gathered mesh, which the triangle tests read.
    /// </summary>
    private static readonly List<PooledList<int>> Indices = new();
    private static PooledList<Vector3>? _vertices = null;

    private static void GatherMeshData(Mesh mesh)
    {
        // Earlier buffers return to the pool first, so Indices holds exactly one list per submesh
        // of this mesh, indexed by submesh number.
        ReleaseMeshData();

        _vertices = PooledList<Vector3>.Acquire();
        mesh.GetVertices(_vertices);

        var subMeshCount = mesh.subMeshCount;
        for (var subMesh = 0; subMesh < subMeshCount; subMesh++)
        {
            var indices = PooledList<int>.Acquire();
            Indices.Add(indices);
            mesh.GetIndices(indices, subMesh);
        }
    }

    private static void ReleaseMeshData()
    {
        if (_vertices != null)
        {
            _vertices.Dispose();
            _vertices = null;
        }

        for (var i = 0; i < Indices.Count; i++)
        {
            Indices[i].Dispose();
        }

        Indices.Clear();
    }

    private void Select(IProjectObject projectObject, HashSet<int> selectedInstanceIds)
    {
        // Without model mapping there are no instance ids to select, so the target gets none.
        if (projectObject.Data.ModelMapping == null)
        {
            return;
        }

        var renderers = projectObject.Renderers;
        var modelMapping = projectObject.Data.ModelMapping;
        var modelMappings = modelMapping.Mapping;
        var modelLinker = projectObject.ModelLinker!;
        for (var iRenderer = 0; iRenderer < renderers.Length; iRenderer++)
        {
            if (!TryGetMapping(modelMappings, iRenderer, out var rendererMappings))
            {
                continue;
            }

            if (!TryGetRendererDetails(renderers, iRenderer, out var mesh, out var containsEntireBounds))
            {
                continue;
            }

            var mappingCount = rendererMappings.Length;
            // The whole renderer lies inside the rectangle, so every visible mapped instance is
            // taken without bounds or triangle tests.
            if (containsEntireBounds)
            {
                for (var iMapping = 0; iMapping < mappingCount; iMapping++)
                {
                    var mapping = rendererMappings[iMapping];

                    if (!modelLinker.IsInstanceVisible(mapping.instanceId))
                    {
                        continue;
                    }

                    // Ids already in the set are skipped so their tests aren't repeated.
                    if (selectedInstanceIds.Contains(mapping.instanceId))
                    {
                        continue;
                    }

                    modelLinker.GatherEntityInstances(mapping.instanceId, selectedInstanceIds);
                }

                continue;
            }

            // Mesh data is loaded only for renderers partly inside the rectangle, the only case
            // that needs triangle tests.
            GatherMeshData(mesh);
            for (var iMapping = 0; iMapping < mappingCount; iMapping++)
            {
                var mapping = rendererMappings[iMapping];

                if (!modelLinker.IsInstanceVisible(mapping.instanceId))
                {
                    continue;
                }

                if (selectedInstanceIds.Contains(mapping.instanceId))
                {
                    continue;
                }

                var bounds = mapping.bounds.ToUnityBounds();
                if (!IsBoundsInSelection(bounds, out containsEntireBounds))
                {
                    continue;
                }

                // Triangles are tested only within the index range this mapping covers in its
                // submesh.
                if (containsEntireBounds || IsAnyTriangleInSelection(mapping.subMesh, mapping.firstIndex, mapping.EndIndex))
                {
                    modelLinker.GatherEntityInstances(mapping.instanceId, selectedInstanceIds);
                }
            }
        }
    }

    public bool IsAnyVisibleSubObjectWithinRect(IProjectObject projectObject, Rect screenRect)
    {
        var renderers = projectObject.Renderers;
        // A non-rendering object returns false before SetRect, leaving the cached rectangle
        // unchanged.
        if (!renderers.AreAnyRendering())
        {
            return false;
        }

        SetRect(screenRect);

        // Unmapped objects are tested over whole meshes; mapped ones are tested per visible
        // mapping.
        return projectObject.Data.ModelMapping switch
        {
            null => IsAnyVisibleSubObjectWithinRectUnMapped(projectObject),
            _ => IsAnyVisibleSubObjectWithinRectMapped(projectObject),
        };
    }

    private bool IsAnyVisibleSubObjectWithinRectMapped(IProjectObject projectObject)
    {
        var renderers = projectObject.Renderers;
        var modelMapping = projectObject.Data.ModelMapping!;
        var modelMappings = modelMapping.Mapping;
        var modelLinker = projectObject.ModelLinker!;

        for (var iRenderer = 0; iRenderer < renderers.Length; iRenderer++)
        {
            if (!TryGetMapping(modelMappings, iRenderer, out var rendererMappings))
            {
                continue;
            }

            if (!TryGetRendererDetails(renderers, iRenderer, out var mesh, out var containsEntireBounds))
            {
                continue;
            }

            // Unlike Select, a renderer fully inside returns true at once, without checking
            // instance visibility.
            if (containsEntireBounds)
            {
                return true;
            }

            GatherMeshData(mesh);
            var mappingCount = rendererMappings.Length;
            for (var iMapping = 0; iMapping < mappingCount; iMapping++)
            {
                var mapping = rendererMappings[iMapping];

                if (!modelLinker.IsInstanceVisible(mapping.instanceId))
                {
                    continue;
                }

                var bounds = mapping.bounds.ToUnityBounds();
                if (!IsBoundsInSelection(bounds, out containsEntireBounds))
                {
                    continue;
                }

                if (containsEntireBounds)
                {
                    return true;
                }

                if (IsAnyTriangleInSelection(mapping.subMesh, mapping.firstIndex, mapping.EndIndex))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsAnyVisibleSubObjectWithinRect(IHasMesh hasMesh, Rect screenRect)
    {
        var renderers = hasMesh.Renderers;
        if (!renderers.AreAnyRendering())
        {
            return false;
        }

        SetRect(screenRect);
        return IsAnyVisibleSubObjectWithinRectUnMapped(hasMesh);
    }

    private bool IsAnyVisibleSubObjectWithinRectUnMapped(IHasMesh hasMesh)
    {
        return IsAnyVisibleSubObjectWithinRectUnMapped(hasMesh.Renderers);
    }

    private bool IsAnyVisibleSubObjectWithinRectUnMapped(Renderer[] renderers)
    {
        for (var iRenderer = 0; iRenderer < renderers.Length; iRenderer++)
        {
            if (!TryGetRendererDetails(renderers, iRenderer, out var mesh, out var containsEntireBounds))
            {
                continue;
            }

            if (containsEntireBounds)
            {
                return true;
            }

            GatherMeshData(mesh);
            // With no mapping, each submesh is tested over its whole index list.
            for (var subMesh = 0; subMesh < Indices.Count; subMesh++)
            {
                if (IsAnyTriangleInSelection(subMesh, 0, Indices[subMesh].Count))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool TryGetMapping(ModelMappingData[][] modelMappings, int iRenderer, out ModelMappingData[] rendererMappings)
    {
        // A null entry means this renderer has no mappings and is skipped.
        rendererMappings = modelMappings[iRenderer];
        return rendererMappings != null;
    }

    private bool TryGetRendererDetails(Renderer[] renderers, int iRenderer, out Mesh mesh, out bool containsEntireBounds)
    {
        mesh = null!;
        containsEntireBounds = false;

        var renderer = renderers[iRenderer];
        // Inactive or non-rendering renderers are skipped before any matrix or mesh work.
        if (!renderer.gameObject.activeSelf || !renderer.IsRendering())
        {
            return false;
        }

        // Stored for LocalToScreenSpace, so it must be set before any bounds or triangle test for
        // this renderer.
        _rendererToCameraLocalMatrix = _worldToCameraLocalMatrix * renderer.transform.localToWorldMatrix;

        // Mesh bounds are in mesh-local space, which the new matrix projects. A renderer is
        // skipped if its mesh isn't obtained or lies outside the rectangle.
        if (!renderer.TryGetSharedMesh(out mesh) || !IsBoundsInSelection(mesh.bounds, out containsEntireBounds))
        {
            return false;
        }

        // Only submesh 0 is checked for topology; the triangle tests read indices three at a time.
        if (mesh.GetTopology(submesh: 0) != MeshTopology.Triangles)
        {
            Debug.LogError($"Can't marquee '{renderer.name}' because it's mesh topology is not Triangles.", renderer);
            return false;
        }
        return true;
    }

    private bool TryGetMappingDetails(ModelMappingData[] rendererMappings, ModelLinker modelLinker, int iMapping, out ModelMappingData mapping, out bool containsEntireBounds)
    {
        containsEntireBounds = false;

        mapping = rendererMappings[iMapping];
        if (!modelLinker.IsInstanceVisible(mapping.instanceId))
        {
            return false;
        }

        var bounds = mapping.bounds.ToUnityBounds();
        return IsBoundsInSelection(bounds, out containsEntireBounds);
    }

    /// <summary>
    /// Index values come from the lists in Indices, which describe the same mesh as _vertices.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Vector3 GetScreenSpaceVertex(int index)
    {
        return LocalToScreenSpace(_vertices![index]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Vector3 LocalToScreenSpace(Vector3 point)
    {
        // Depth is made positive before projection, so a point behind the camera projects as its
        // mirror in front. The returned z keeps the signed camera-local depth for the near and far
        // checks.
        var cameraLocalPoint = _rendererToCameraLocalMatrix.MultiplyPoint(point);
        var pos = (Vector4)cameraLocalPoint;
        pos.z = Math.Abs(pos.z);
        pos.w = 1f;
        var clip = _cameraLocalToClipMatrix * pos;

        // Clip to screen: x/w values of -1, 0 and 1 map to 0, half and all of _pixelWidth. A w of
        // zero gives the origin instead.
        if (clip.w != 0)
        {
            return new Vector3(
                ((clip.x / clip.w + 1f) * 0.5f) * _pixelWidth,
                ((clip.y / clip.w + 1f) * 0.5f) * _pixelHeight,
                cameraLocalPoint.z
            );
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Takes points one by one and reports whether they all lie beyond the same edge of the
    /// rectangle, or all before the near or beyond the far distance. If so, the shape can't reach
    /// the selection.
    /// </summary>
    private struct FrustumRectCheck
    {
        private readonly float Near;
        private readonly float Far;
        private readonly float XMin;
        private readonly float XMax;
        private readonly float YMin;
        private readonly float YMax;

        private bool _left;
        private bool _right;
        private bool _above;
        private bool _below;
        private bool _before;
        private bool _after;

        public readonly bool Discard => _left || _right || _above || _below || _before || _after;
        public readonly bool Keep => !Discard;

        public FrustumRectCheck(float near, float far, Rect rect)
        {
            Near = near;
            Far = far;
            XMin = rect.xMin;
            XMax = rect.xMax;
            YMin = rect.yMin;
            YMax = rect.yMax;

            // Flags start true and are ANDed per point, so a flag survives only if every point is
            // on that side. E.g. corners at x 10 and 20 against XMin 50 keep _left set, so Discard
            // is true.
            _left = _right = _above = _below = _before = _after = true;
        }

        public void Check(Vector3 screenPos)
        {
            _left &= (screenPos.x < XMin);
            _right &= (screenPos.x > XMax);
            _below &= (screenPos.y < YMin);
            _above &= (screenPos.y > YMax);
            _before &= (screenPos.z < Near);
            _after &= (screenPos.z > Far);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Rect BoundsToScreenRect(Bounds bounds, ref FrustumRectCheck frustumCheck)
    {
        var min = bounds.min;
        // This is the full size, so min plus this value reaches the far corners.
        var extents = bounds.size;

        // Projects the eight box corners, the lower four then the upper four, into one screen rect
        // and feeds each corner to the frustum check.
        var point = min;
        var screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        // Starts as a zero-size rect at the first corner and grows through Expand.
        var screenRect = new Rect(screenPos, default);

        point.x += extents.x;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);
        point.z += extents.z;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);
        point.x -= extents.x;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);

        point = min;
        point.y += extents.y;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);
        point.x += extents.x;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);
        point.z += extents.z;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);
        point.x -= extents.x;
        screenPos = LocalToScreenSpace(point);
        frustumCheck.Check(screenPos);
        Expand(ref screenRect, screenPos);

        return screenRect;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Expand(ref Rect rect, Vector2 point)
    {
        // Else-if is enough because a point below xMin can't also be above xMax.
        if (rect.xMin > point.x)
        {
            rect.xMin = point.x;
        }
        else if (rect.xMax < point.x)
        {
            rect.xMax = point.x;
        }

        if (rect.yMin > point.y)
        {
            rect.yMin = point.y;
        }
        else if (rect.yMax < point.y)
        {
            rect.yMax = point.y;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool FullyContains(Rect outer, Rect inner)
    {
        // Strict comparisons, so a box touching the selection edge counts as only partly inside
        // and gets the finer tests.
        return
            (inner.xMin > outer.xMin) &&
            (inner.xMax < outer.xMax) &&
            (inner.yMin > outer.yMin) &&
            (inner.yMax < outer.yMax);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsBoundsInSelection(Bounds bounds, out bool containsEntireBounds)
    {
        var frustumCheck = new FrustumRectCheck(_near, _far, _rect);
        var screenBounds = BoundsToScreenRect(bounds, ref frustumCheck);

        // The frustum check also rejects boxes wholly nearer than the near distance or beyond the
        // far one, which the 2D overlap can't see.
        if (frustumCheck.Keep && _rect.Overlaps(screenBounds))
        {
            containsEntireBounds = FullyContains(_rect, screenBounds);
            return true;
        }

        containsEntireBounds = false;
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsAnyTriangleInSelection(int subMesh, int firstIndex, int endIndex)
    {
        var indices = Indices[subMesh];
        // Steps three indices per triangle; endIndex is exclusive.
        for (var iIndex = firstIndex; iIndex < endIndex; iIndex += 3)
        {
            if (IsTriangleInSelection(indices, iIndex))
            {
                return true;
            }
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsTriangleInSelection(List<int> indices, int iFirstIndex)
    {
        var iA = indices[iFirstIndex];
        var iB = indices[iFirstIndex + 1];
        var iC = indices[iFirstIndex + 2];
        return IsTriangleInSelection(iA, iB, iC);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsTriangleInSelection(int iA, int iB, int iC)
    {
        var a = GetScreenSpaceVertex(iA);
        var b = GetScreenSpaceVertex(iB);
        var c = GetScreenSpaceVertex(iC);

        var frustumCheck = new FrustumRectCheck(_near, _far, _rect);
        frustumCheck.Check(a);
        frustumCheck.Check(b);
        frustumCheck.Check(c);
        // All three vertices beyond one edge or depth limit means the triangle can't reach the
        // rectangle.
        if (frustumCheck.Discard)
        {
            return false;
        }

        // Any vertex inside?
        if (_rect.Contains(a) || _rect.Contains(b) || _rect.Contains(c))
        {
            return true;
        }

        // Does any side of the triangle cross a diagonal of the Rect?
        if (DoLinesIntersect(a, b, _rectBottomLeft, _rectTopRight) ||
            DoLinesIntersect(a, b, _rectTopLeft, _rectBottomRight))
        {
            return true;
        }

        // Testing the diagonals is enough. A side that passes through the rectangle with both ends
        // outside cuts off at least one corner from its opposite corner, so it crosses that
        // diagonal.
        if (DoLinesIntersect(a, c, _rectBottomLeft, _rectTopRight) ||
            DoLinesIntersect(a, c, _rectTopLeft, _rectBottomRight) ||
            DoLinesIntersect(b, c, _rectBottomLeft, _rectTopRight) ||
            DoLinesIntersect(b, c, _rectTopLeft, _rectBottomRight))
        {
            return true;
        }

        // Reached with no vertex inside and no side crossing. The rectangle can then only touch
        // the triangle by lying wholly inside it, so testing one corner suffices.
        return IsPointInsideTriangle(a, b, c, _rectBottomLeft);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool DoLinesIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        // E.g. a from (0,0) to (2,0) and b from (1,-1) to (1,1): dirB is (0,-2), the cross product
        // is 4, and offset (-1,1) gives u 2 and v 2. Both lie within 0 to 4, so the segments meet
        // halfway along each.
        var dirA = a2 - a1;
        var dirB = b1 - b2;
        var crossA = dirA.y * dirB.x - dirA.x * dirB.y;
        var crossB = dirA.y * dirB.x - dirA.x * dirB.y;
        // A zero cross product means the segments are parallel, which is treated as no
        // intersection.
        if (crossA == 0 || crossB == 0)
        {
            return false;
        }
        var offset = a1 - b1;
        var u = dirB.y * offset.x - dirB.x * offset.y;
        // u and v are compared with the range from zero to the cross product instead of being
        // divided by it. The sign branches handle a negative cross product.
        if (crossA > 0)
        {
            if (u < 0 || u > crossA)
            {
                return false;
            }
        }
        else
        {
            if (u > 0 || u < crossA)
            {
                return false;
            }
        }
        var v = dirA.x * offset.y - dirA.y * offset.x;
        if (crossB > 0)
        {
            if (v < 0 || v > crossB)
            {
                return false;
            }
        }
        else
        {
            if (v > 0 || v < crossB)
            {
                return false;
            }
        }
        return true;
    }

    public static bool IsPointInsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
    {
        // Barycentric test: u runs along c minus a and v along b minus a. E.g. a (0,0), b (0,2), c
        // (2,0) and p (0.5,0.5) give dot00 4, dot11 4, dot01 0, dot02 1 and dot12 1. That makes u
        // and v 0.25 each, summing to 0.5, so p is inside.
        var v0 = c - a;
        var v1 = b - a;
        var v2 = p - a;

        var dot00 = Vector2.Dot(v0, v0);
        var dot01 = Vector2.Dot(v0, v1);
        var dot02 = Vector2.Dot(v0, v2);
        var dot11 = Vector2.Dot(v1, v1);
        var dot12 = Vector2.Dot(v1, v2);

        var invDenom = 1 / (dot00 * dot11 - dot01 * dot01);
        var u = (dot11 * dot02 - dot01 * dot12) * invDenom;
        var v = (dot00 * dot12 - dot01 * dot02) * invDenom;
        return u >= 0 && v >= 0 && u + v < 1;
    }
}
