/*
 * Finds the vertex or triangle edge of a mesh nearest to a pointer position in pixels and returns
 * it in the mesh's local space. GetClosestWireframePoint first caches submesh 0's vertices and
 * indices in static native buffers. It then projects every vertex to pixels in a parallel job, and
 * schedules vertex-distance and per-triangle edge-distance jobs that depend on that projection,
 * each followed by a MinValueQuery reduction. After completing all jobs on the calling thread, it
 * filters both minima by the pixel limit and weighs vertex against edge. For an edge, it uses a
 * camera ray to pick the point on that edge.
 */
using System.Runtime.CompilerServices;
using VALVIDEX.Utility;
using Lorsania.Unity;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using float2 = Unity.Mathematics.float2;
using float3 = Unity.Mathematics.float3;

/// <summary>
/// The query result: type is None, the default value, when nothing is in range, and localEdgePointA
/// and localEdgePointB are set only for Edge results.
/// </summary>
public struct MeshWireframeQuery
{
    /// <summary>
    /// Vertex and Edge are tested as bits, so a value of 3 (Vertex | Edge) runs both searches.
    /// </summary>
    public enum QueryType
    {
        None,
        Vertex,
        Edge,
    }

    public QueryType type;
    public Vector3 localClosestPoint;
    public Vector3 localEdgePointA;
    public Vector3 localEdgePointB;
    public float actualPixelDistance;

    /// <summary>
    /// Passed as the minimum size to EnsureCapacity, and also used as the divisor and upper clamp
    /// for job batch sizes.
    /// </summary>
    public const int MinimumCapacity = 1024;

    /// <summary>
    /// Projects each local-space vertex to pixel coordinates, writing into the shared
    /// _screenVertices buffer at the same index.
    /// </summary>
    [BurstCompile]
    public struct VertexModelToScreenJob : IJobParallelFor
    {
        [ReadOnly] public float2 screenResolution;
        [ReadOnly] public float4x4 localToClipMatrix;
        [ReadOnly] public NativeArray<float3> localVertices;
        [WriteOnly] public NativeArray<float2> screenVertices;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static JobHandle Schedule(Camera camera, Transform modelTransform, NativeArray<float3> localVertices, int vertexCount, int vertexBatchCount)
        {
            // Matrices compose right to left, so model-to-world is applied first, then
            // world-to-camera, then projection.
            float4x4 localToClipMatrix = camera.projectionMatrix * camera.worldToCameraMatrix * modelTransform.localToWorldMatrix;
            // _screenVertices must already hold vertexCount elements; GatherMeshData sizes it,
            // because this method does not grow it.
            var job = new VertexModelToScreenJob
            {
                screenResolution = new float2(Screen.width, Screen.height),
                localToClipMatrix = localToClipMatrix,
                localVertices = localVertices,
                screenVertices = _screenVertices,
            };
            return job.Schedule(vertexCount, vertexBatchCount);
        }

        public void Execute(int iVertex)
        {
            float3 localVertex = localVertices[iVertex];
            // Yields normalized device coordinates in -1..1 for visible points, or NaN for points
            // whose w is zero or negative.
            localVertex = MultiplyPoint(localToClipMatrix, localVertex);
            // https://docs.unity3d.com/ScriptReference/Camera.WorldToScreenPoint.html
            localVertex.x = (localVertex.x + 1.0f) * 0.5f * screenResolution.x;
            localVertex.y = (localVertex.y + 1.0f) * 0.5f * screenResolution.y;

            // Depth is dropped; a NaN from a vertex behind the camera carries through to the
            // distance jobs.
            screenVertices[iVertex] = localVertex.xy;
        }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 MultiplyPoint(float4x4 matrix, float3 point)
        {
            // w is the fourth row of the matrix times (x, y, z, 1), the homogeneous divisor of the
            // clip position.
            var w = matrix.c0.w * point.x + matrix.c1.w * point.y + matrix.c2.w * point.z + matrix.c3.w;
            // With w at zero or below, the perspective divide is skipped and NaN is returned; the
            // minimum searches never pick NaN because min > NaN is false.
            if (w > 0.0f)
            {
                return math.transform(matrix, point) / w;
            }
            else
            {
                return new float3(float.NaN, float.NaN, float.NaN);
            }
	    }
    }

    /// <summary>
    /// Writes the squared pixel distance from the target to each projected vertex; squared values
    /// keep the order of true distances without a square root.
    /// </summary>
    [BurstCompile]
    public struct VertexProximityJob : IJobParallelFor
    {
        [ReadOnly] public float2 target;
        [ReadOnly] public NativeArray<float2> vertices;
        [WriteOnly] public NativeArray<float> squaredDistances;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static JobHandle Schedule(float2 target, int vertexCount, int vertexBatchCount, JobHandle dependsOn = default)
        {
            // Grows the distances buffer to at least vertexCount; the job reads _screenVertices,
            // so dependsOn must be the projection handle.
            JobUtilities.EnsureCapacity(ref _vertexSquaredDistances, vertexCount, MinimumCapacity);

            var job = new VertexProximityJob
            {
                target = target,
                vertices = _screenVertices,
                squaredDistances = _vertexSquaredDistances
            };
            return job.Schedule(vertexCount, vertexBatchCount, dependsOn);
        }

        public void Execute(int iVertex)
        {
            squaredDistances[iVertex] = math.distancesq(target, vertices[iVertex]);
        }
    }

    /// <summary>
    /// For each triangle, finds the nearest of its three edges and stores that edge's number (0 =
    /// a→b, 1 = b→c, 2 = c→a, matching GetEdgeIndices) and its squared distance at the triangle's
    /// index.
    /// </summary>
    [BurstCompile]
    public struct TriangleEdgeProximityJob : IJobParallelFor
    {
        [ReadOnly] public float2 target;
        [ReadOnly] public NativeArray<float2> vertices;
        [ReadOnly] public NativeArray<int> indices;
        [WriteOnly] public NativeArray<byte> edgeIndices;
        [WriteOnly] public NativeArray<float> squaredDistances;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static JobHandle Schedule(float2 target, int triangleCount, int triangleBatchCount, JobHandle dependsOn = default)
        {
            // Both outputs are indexed by triangle, so they need triangleCount slots, not
            // indexCount.
            JobUtilities.EnsureCapacity(ref _edgeIndices, triangleCount, MinimumCapacity);
            JobUtilities.EnsureCapacity(ref _edgeSquaredDistances, triangleCount, MinimumCapacity);

            var job = new TriangleEdgeProximityJob
            {
                target = target,
                vertices = _screenVertices,
                indices = _indices,
                edgeIndices = _edgeIndices,
                squaredDistances = _edgeSquaredDistances,
            };

            return job.Schedule(triangleCount, triangleBatchCount, dependsOn);
        }

        public void Execute(int iTriangle)
        {
            // Indices are read three per triangle, so an edge shared by two triangles is tested
            // once for each of them.
            float2 va = vertices[indices[iTriangle * 3 + 0]];
            float2 vb = vertices[indices[iTriangle * 3 + 1]];
            float2 vc = vertices[indices[iTriangle * 3 + 2]];

            float2 ab = ClosestPointOnLine(target, va, vb);
            float2 bc = ClosestPointOnLine(target, vb, vc);
            float2 ca = ClosestPointOnLine(target, vc, va);

            var dAb = math.distancesq(target, ab);
            var dBc = math.distancesq(target, bc);
            var dCa = math.distancesq(target, ca);

            // Picks the smallest of the three: a tie between ab and bc takes bc, and any tie with
            // ca takes ca. Example: dAb 4, dBc 9, dCa 1 gives edge 2.
            if (dAb < dBc)
                if (dAb < dCa)
                    TrySetResults(iTriangle, dAb, 0);
                else
                    TrySetResults(iTriangle, dCa, 2);
            else
                if (dBc < dCa)
                    TrySetResults(iTriangle, dBc, 1);
                else
                    TrySetResults(iTriangle, dCa, 2);
        }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void TrySetResults(int iTriangle, float distanceSquared, byte edgeIndex)
        {
            edgeIndices[iTriangle] = edgeIndex;
            squaredDistances[iTriangle] = distanceSquared;
        }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float2 ClosestPointOnLine(float2 p, float2 a, float2 b)
        {
            // A zero-length edge would make the division below 0/0, so its single point is
            // returned.
            if (a.Equals(b))
            {
                return a;
            }

            var ab = b - a;
            // t is the projection of p onto ab as a fraction of the edge length. Example: a (0,0),
            // b (10,0), p (4,3) gives t = 40 / 100 = 0.4 and the point (4,0).
            var t = math.dot(p - a, ab) / math.dot(ab, ab);

            // Clamping to the end points keeps the result on the segment rather than on the
            // infinite line through it.
            if (t <= 0)
            {
                return a;
            }
            else if (t >= 1)
            {
                return b;
            }
            else
            {
                // math.mad computes ab * t + a.
                return math.mad(ab, t, a);
            }
	    }

	    /// <summary>
	    /// Returns the same t as ClosestPointOnLine but unclamped, so it can fall below 0 or above
	    /// 1; PointOnLine clamps it when mapping onto a 3D segment.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ClosestTOnLine(float2 p, float2 a, float2 b)
        {
            if (a.Equals(b))
            {
                return 0f;
            }

            var ab = b - a;
            return math.dot(p - a, ab) / math.dot(ab, ab);
	    }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 PointOnLine(float t, float3 a, float3 b)
        {
            if (t <= 0)
            {
                return a;
            }
            else if (t >= 1)
            {
                return b;
            }
            else
            {
                return math.lerp(a, b, t);
            }
	    }

	    /// <summary>
	    /// Maps an edge number to the two corner offsets within a triangle; any value outside 0..2
	    /// throws.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void GetEdgeIndices(int edge, out int a, out int b)
        {
            switch (edge)
            {
                case 0: a = 0; b = 1; break;
                case 1: a = 1; b = 2; break;
                case 2: a = 2; b = 0; break;
                default: throw Unhandled.GetUnhandledException(edge);
            }
	    }
    }

    /// <summary>
    /// The mesh whose data currently fills _vertices and _indices, compared by reference in
    /// GatherMeshData.
    /// </summary>
    private static Mesh _lastMesh;
    /// <summary>
    /// Static native buffers shared by all calls; the counts from GatherMeshData, not the buffer
    /// lengths, bound every job and read.
    /// </summary>
    private static NativeArray<int> _indices;
    private static NativeArray<Vector3> _vertices;
    private static NativeArray<float2> _screenVertices;
    private static NativeArray<float> _vertexSquaredDistances;
    private static NativeArray<float> _edgeSquaredDistances;
    private static NativeArray<byte> _edgeIndices;
    /// <summary>
    /// Reductions that pick the smallest squared distance among vertices and among triangles
    /// respectively.
    /// </summary>
    private readonly static MinValueQuery MinVertexDistance = new MinValueQuery();
    private readonly static MinValueQuery MinEdgeDistance = new MinValueQuery();

    static MeshWireframeQuery()
    {
        // Native buffers are freed only when the application quits, so they persist across all
        // queries.
        Application.quitting += CleanUp;
    }

    private static void CleanUp()
    {
        JobUtilities.TryDispose(ref _indices);
        JobUtilities.TryDispose(ref _vertices);
        JobUtilities.TryDispose(ref _screenVertices);
        JobUtilities.TryDispose(ref _vertexSquaredDistances);
        JobUtilities.TryDispose(ref _edgeSquaredDistances);
        JobUtilities.TryDispose(ref _edgeIndices);
        MinVertexDistance.Dispose();
        MinEdgeDistance.Dispose();
    }

    /// <summary>
    /// Gets the closest point on a wireframe, in the mesh's local space
    /// </summary>
    public static MeshWireframeQuery GetClosestWireframePoint(
        Vector2 targetScreenPosition,
        Camera camera,
        Mesh mesh,
        Transform meshTransform,
        QueryType queryType,
        float maximumPixelDistance)
    {
        if (queryType == QueryType.None)
        {
            return default;
        }

        // Only submesh 0 is checked and queried; any other submeshes are ignored.
        if (mesh.GetTopology(0) != MeshTopology.Triangles)
        {
            Debug.LogError("GetClosestWireframePoint only supports Triangles", meshTransform);
            return default;
        }

        // Distances are measured from this converted position, while the raw targetScreenPosition
        // is still used for the camera ray further down.
        var targetSceneViewPosition = SceneViewArea.ScreenToSceneViewPosition(targetScreenPosition);
        var isVertexMode = (queryType & QueryType.Vertex) == QueryType.Vertex;
        var isEdgeMode = (queryType & QueryType.Edge) == QueryType.Edge;

        // Must run before any scheduling: it fills _vertices and _indices and sizes
        // _screenVertices.
        GatherMeshData(mesh,
            out var vertexCount,
            out var indexCount);

        // Swap batch count based on number of elements
        var vertexBatchCount = Mathf.CeilToInt(vertexCount / (float)MinimumCapacity);
        // Example: 50,000 vertices gives ceil(48.8) = 49 per batch, while 5,000 gives 5, which is
        // raised to the floor of 16.
        vertexBatchCount = Mathf.Clamp(vertexBatchCount, 16, MinimumCapacity);
        var triangleCount = indexCount / 3;
        var triangleBatchCount = Mathf.CeilToInt(triangleCount / (float)MinimumCapacity);
        triangleBatchCount = Mathf.Clamp(triangleBatchCount, 16, MinimumCapacity);

        // Vector3 and float3 are both three packed floats, so the buffer is viewed in place as
        // float3.
        JobHandle projectHandle = VertexModelToScreenJob.Schedule(
            camera,
            meshTransform,
            _vertices.Reinterpret<float3>(),
            vertexCount,
            vertexBatchCount);

        JobHandle vertexProximityHandle;
        if (isVertexMode)
        {
            vertexProximityHandle = VertexProximityJob.Schedule(
                targetSceneViewPosition,
                vertexCount,
                vertexBatchCount,
                projectHandle);
            // The reduction is chained after the distance job through its handle, so it sees the
            // finished distances.
            vertexProximityHandle = MinVertexDistance.Schedule(
                _vertexSquaredDistances,
                vertexCount,
                vertexProximityHandle);
        }
        else
        {
            vertexProximityHandle = default;
            // Clearing makes IndexOfMin return -1 with an infinite minimum, so a mode that was not
            // searched cannot win with a stale result.
            MinVertexDistance.Clear();
        }

        JobHandle edgeProximityHandle;
        if (isEdgeMode)
        {
            edgeProximityHandle = TriangleEdgeProximityJob.Schedule(
                targetSceneViewPosition,
                triangleCount,
                triangleBatchCount,
                projectHandle);
            edgeProximityHandle = MinEdgeDistance.Schedule(
                _edgeSquaredDistances,
                triangleCount,
                edgeProximityHandle);
        }
        else
        {
            edgeProximityHandle = default;
            MinEdgeDistance.Clear();
        }

        JobHandle allJobs = JobHandle.CombineDependencies(vertexProximityHandle, edgeProximityHandle);
        // Completes on the calling thread, so every static buffer below holds this call's finished
        // results.
        allJobs.Complete();

        var vMin = MinVertexDistance.IndexOfMin(out var vDmin2);
        var eMin = MinEdgeDistance.IndexOfMin(out var eDmin2);

        var maxCanSelectDistance2 = maximumPixelDistance * maximumPixelDistance;
        // The limit is squared so it can be compared without roots: a limit of 10 pixels becomes
        // 100.
        if (vDmin2 > maxCanSelectDistance2) vMin = -1;
        if (eDmin2 > maxCanSelectDistance2) eMin = -1;
        if (vMin < 0 && eMin < 0) return default;
        // When both qualify, both distances become pixels and the vertex distance is quartered, so
        // a vertex wins unless the edge is more than four times closer. Example: vertex 8 px and
        // edge 3 px give 2 < 3, so the vertex is chosen.
        if (vMin >= 0 && eMin >= 0)
        {
            vDmin2 = math.sqrt(vDmin2);
            eDmin2 = math.sqrt(eDmin2);
            vDmin2 /= 4;
        }

        if (vMin >= 0 && (eMin < 0 || vDmin2 < eDmin2))
        {
            // actualPixelDistance undoes the quartering when both were found; otherwise it takes
            // the root of the still-squared value.
            return new MeshWireframeQuery
            {
                type = QueryType.Vertex,
                localClosestPoint = _vertices[vMin],
                actualPixelDistance = eMin >= 0 ? vDmin2 * 4 : math.sqrt(vDmin2),
            };
        }

        // Turns the edge number into corner offsets, then adds triangle × 3 to index into
        // _indices. Example: triangle 5, edge 1 reads _indices[16] and _indices[17].
        TriangleEdgeProximityJob.GetEdgeIndices(_edgeIndices[eMin], out var iaA, out var iaB);
        var eMin3 = eMin * 3;
        iaA += eMin3;
        iaB += eMin3;
        iaA = _indices[iaA];
        iaB = _indices[iaB];
        float3 vaA = _vertices[iaA];
        float3 vaB = _vertices[iaB];

        // The ray is moved into mesh local space so the closest point shares a space with vaA and
        // vaB.
        var ray = camera.ScreenPointToRay(targetScreenPosition);
        ray.origin = meshTransform.InverseTransformPoint(ray.origin);
        ray.direction = meshTransform.InverseTransformDirection(ray.direction);

        if (!Trigonometry.ClosestPointsOnTwoLines(
            ray.origin,
            ray.direction,
            vaA,
            vaB - vaA,
            false,
            true,
            out _,
            out var localClosestPoint))
        {
            // Falls back to the edge midpoint when the closest-point search reports failure.
            localClosestPoint = (vaA + vaB) * 0.5f;
        }

        // As in the vertex branch, eDmin2 is already in pixels when both minima qualified.
        return new MeshWireframeQuery
        {
            type = QueryType.Edge,
            localClosestPoint = localClosestPoint,
            localEdgePointA = vaA,
            localEdgePointB = vaB,
            actualPixelDistance = vMin >= 0 ? eDmin2 : math.sqrt(eDmin2),
        };
    }

    /// <summary>
    /// Counts are read on every call, but the buffers are refilled only when a different Mesh
    /// instance arrives than the one last read.
    /// </summary>
    private static void GatherMeshData(Mesh mesh, out int vertexCount, out int indexCount)
    {
        vertexCount = mesh.vertexCount;
        indexCount = (int)mesh.GetIndexCount(0);

        if (_lastMesh == mesh)
        {
            return;
        }
        _lastMesh = mesh;

        // The read-only snapshot is disposed at the end of the using block, after its data has
        // been copied out.
        using (Mesh.MeshDataArray meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh))
        {
            Mesh.MeshData meshData = meshDataArray[0];

            JobUtilities.EnsureCapacity(ref _vertices, vertexCount, MinimumCapacity);
            JobUtilities.EnsureCapacity(ref _screenVertices, vertexCount, MinimumCapacity);
            JobUtilities.EnsureCapacity(ref _indices, indexCount, MinimumCapacity);

            meshData.GetVertices(_vertices);
            // Reads the indices of submesh 0 with the base vertex applied, so they index _vertices
            // directly.
            meshData.GetIndices(_indices, 0, true);
        }
    }

    /// <summary>
    /// On release of the V key, places a small sphere at each cached vertex whose projection falls
    /// inside the screen rectangle, then logs how many were placed.
    /// </summary>
    private static void TryVisualiseVertices(Transform meshTransform, Camera camera, int vertexCount)
    {
        if (!Input.GetKeyUp(KeyCode.V)) return;
        var activeVertices = 0;

        for (var i = 0; i < vertexCount; i++)
        {
            // Reads _vertices, so GatherMeshData must already have filled it for this mesh.
            float3 localVertex = _vertices[i];
            var globalVertex = meshTransform.TransformPoint(localVertex);
            var screenPoint = camera.WorldToScreenPoint(globalVertex);
            if (screenPoint.x < 0 || screenPoint.x > Screen.width || screenPoint.y < 0 || screenPoint.y > Screen.height) continue;

            CreateLocalSphere(meshTransform, localVertex).name = "Vertex " + i;
            activeVertices++;
        }

        Debug.Log($"{meshTransform.name} Showing {activeVertices} Vertices", meshTransform);
    }

    private static Transform CreateLocalSphere(Transform parent, Vector3 position)
    {
        var child = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
        // Passing false for worldPositionStays makes the position and the 0.01 scale apply in the
        // parent's local space.
        child.SetParent(parent, false);
        child.localPosition = position;
        child.localScale = Vector3.one * 0.01f;
        return child;
    }
}
