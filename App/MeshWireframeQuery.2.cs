using Tekla.Common.Geometry.Algorithms;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/*
 * MeshWireframeQuery.cs
 * Unity utility class, performs screen coordinate queries against mesh wireframe
 * to determine whether the pointer is over an edge or vertex.
 * 
 * Depends on:
 * MeshCalculations.cs
 * MeshProximityQuery.cs
 */

[BurstCompile(CompileSynchronously = true)]
public static class MeshWireframeQuery
{
    // Job which calculates the screen coordinates for model space vertex positions.
    [BurstCompile(CompileSynchronously = true)]
    public struct VertexModelToScreenJob : IJobParallelFor
    {
        [ReadOnly] public ProjectionData ProjectionData;
        [ReadOnly] public ExtractedMeshData MeshData;

        [WriteOnly] public NativeArray<float3> Vertices;


        public void Execute(int i)
            => Vertices[i] = ProjectionData.ModelToScreenPointProjection(MeshData.ModelFromMeshProjectionMatrix.MultiplyPoint3x4(MeshData.Model.vertices[i]));
    }

    // Job which calculates whether the specified screen space coordinate is within the maximum distance of model space vertices.
    [BurstCompile(CompileSynchronously = true)]
    public struct VertexProximityJob : IJobParallelFor
    {
        [WriteOnly] public NativeArray<bool> Intersections;

        [ReadOnly] public Vector2 ScreenCoordinate;
        [ReadOnly] public float MaxDistanceSq;
        [ReadOnly] public NativeArray<float3> ProjectedVertices;


        public void Execute(int i)
            => Intersections[i] = math.lengthsq(ProjectedVertices[i].xy - (float2)ScreenCoordinate) < MaxDistanceSq;
    }

    // Job which calculates whether the specified screen space coordinate is within the maximum distance of model space triangles when projected to screen space.
    [BurstCompile(CompileSynchronously = true)]
    public struct TriangleEdgeProximityJob : IJobParallelFor
    {
        [WriteOnly] public NativeArray<int> Collisions;

        [ReadOnly] public Vector3 ScreenCoordinate;
        [ReadOnly] public float ThicknessSq;
        [ReadOnly] public NativeArray<float3> ProjectedVertices;
        [ReadOnly] public NativeArray<int3> Triangles;


        public void Execute(int i)
        {
            Collisions[i] = MeshProximityQuery.TestTriangleEdgeProximity(ProjectedVertices[Triangles[i].x].xyz, 
                                                                         ProjectedVertices[Triangles[i].y].xyz, 
                                                                         ProjectedVertices[Triangles[i].z].xyz,
                                                                         ScreenCoordinate, 
                                                                         ThicknessSq);
        }
    }


    /// <summary>
    /// Tests the specified screen coordinate against the full detail mesh to find an intersecting vertex. 
    /// The maximum distance between the coordinate and a vertex is controlled by the thickness property.
    /// </summary>
    public static bool VertexIntersection(Vector2 screenCoordinate, float thickness, NativeArray<float3> projectedVertices)
    {
        CalculateMinMaxVertexIndices(screenCoordinate, thickness, projectedVertices, out uint minIndex, out uint maxIndex);

        var intersections = new NativeArray<bool>((int)(maxIndex - minIndex) + 1, Allocator.Persistent);

        var job = new VertexProximityJob()
        {
            Intersections = intersections,

            ScreenCoordinate = screenCoordinate,
            MaxDistanceSq = thickness * thickness,
            ProjectedVertices = projectedVertices.GetSubArray((int)minIndex, (int)(maxIndex - minIndex) + 1)
                // A deep copy avoids thread safety issues reading and writing into the same collection.
                .CopyToNativeArray(Allocator.Persistent)
        };

        JobHandle jobHandle = job.Schedule(intersections.Length, k_MinProximityJobSliceCount);

        jobHandle.Complete();

        for (int i = 0; i < intersections.Length; ++i)
        {
            if (intersections[i])
            {
                job.ProjectedVertices.Dispose();
                intersections.Dispose();

                return true;
            }
        }

        job.ProjectedVertices.Dispose();
        intersections.Dispose();

        return false;
    }

    /// <summary>
    /// Tests the specified screen coordinate against the simplified mesh to find an intersecting triangle.
    /// The maximum distance between the coordinate and a triangle is controlled by the thickness property.
    /// </summary>
    /// <remarks>
    /// An optional minimum vertical offset is added to the projected vertices during preframe query operations.
    /// See the Cursor class for further explanation.
    /// </remarks>
    public static bool TriangleEdgeIntersection(Vector2 screenCoordinate, float thickness, NativeArray<float3> projectedVertices, NativeArray<int3> triangles, float minVerticalOffsetPx = 0)
    {
        if (minVerticalOffsetPx != 0)
        {
            for (int i = 0; i < projectedVertices.Length; ++i)
                projectedVertices[i] += (float3)(Vector3.down * minVerticalOffsetPx);
        }

        var collisions = new NativeArray<int>(triangles.Length, Allocator.Persistent);

        var job = new TriangleEdgeProximityJob()
        {
            Collisions = collisions,

            ScreenCoordinate = screenCoordinate,
            ThicknessSq = thickness * thickness,
            // A deep copy is required to avoid thread safety issues reading and writing into the same collection.
            ProjectedVertices = projectedVertices.CopyToNativeArray(Allocator.Persistent),
            Triangles = triangles,
        };

        JobHandle jobHandle = job.Schedule(triangles.Length, k_MinProximityJobSliceCount);

        jobHandle.Complete();

        for (int i = 0; i < triangles.Length; ++i)
        {
            if (collisions[i] != k_TestUndeterminedCollision)
            {
                var isCollision = collisions[i] == k_TestCollision;

                job.ProjectedVertices.Dispose();
                collisions.Dispose();

                return isCollision;
            }
        }

        job.ProjectedVertices.Dispose();
        collisions.Dispose();

        return false;
    }


    /// <summary>
    /// Calculates screen coordinates for the specified mesh vertices in model space and results are stored in the supplied array.
    /// </summary>
    public static void ModelToScreenPositions(ProjectionData data, ExtractedMeshData meshData, NativeArray<float3> vertices)
    {
        var job = new VertexModelToScreenJob()
        {
            ProjectionData = data,
            MeshData = meshData,
            Vertices = vertices,
        };

        JobHandle jobHandle = job.Schedule(vertices.Length, k_MinProjectionJobSliceCount);

        jobHandle.Complete();
    }


    private static void CalculateMinMaxVertexIndices(Vector2 screenCoordinate, float thickness, NativeArray<float3> projectedVertices, out uint minIndex, out uint maxIndex)
    {
        var min = new Vector2(screenCoordinate.x - thickness, screenCoordinate.y - thickness);
        var max = new Vector2(screenCoordinate.x + thickness, screenCoordinate.y + thickness);

        // Estimate the indices of vertices which are within the maximum distance from the specified screen coordinate.
        minIndex = 0;
        maxIndex = (uint)projectedVertices.Length - 1;

        var isMinIndexSet = false;

        for (int i = 0; i < projectedVertices.Length; ++i)
        {
            Vector3 p = projectedVertices[i];

            if (!isMinIndexSet)
            {
                var isLesserX = p.x <= max.x;
                var isGreaterX = p.x >= min.x;
                var isLesserY = p.y <= max.y;
                var isGreaterY = p.y >= min.y;

                if (isGreaterX && isGreaterY)
                {
                    minIndex = (uint)i;

                    isMinIndexSet = true;
                }
                else
                {
                    var isOutsideScreenBounds = !isLesserX || !isGreaterX || !isLesserY || !isGreaterY;

                    // Discard vertices outside screen bounds.
                    if (isOutsideScreenBounds)
                        minIndex = (uint)i;
                }
            }
            else if (p.x < min.x)
            {
                maxIndex = (uint)i - 1;

                break;
            }
        }
    }


    private const int k_MinProjectionJobSliceCount = 100;
    private const int k_MinProximityJobSliceCount = 1000;

    private const int k_TestNoCollision = 0;
    private const int k_TestCollision = 1;
    private const int k_TestUndeterminedCollision = 2;

#if UNITY_EDITOR
    [UnityEditor.InitializeOnLoadMethod]
#endif
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeJobs()
    {
        IJobParallelForExtensions.EarlyJobInit<VertexModelToScreenJob>();
        IJobParallelForExtensions.EarlyJobInit<VertexProximityJob>();
        IJobParallelForExtensions.EarlyJobInit<TriangleEdgeProximityJob>();
    }
}
