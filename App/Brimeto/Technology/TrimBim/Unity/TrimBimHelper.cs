/*
 * Turns a loaded geometry model into Unity mesh batches and ray picks. Faceted B-reps and swept
 * disk solids are triangulated on demand into TriangleMeshes and SweptDiskSolidMeshes. Each
 * instance's vertices are then placed in world space, offset by OffsetVector and cached in
 * TransformedVertices. The creation workers copy those cached vertices into per-material
 * CombinedMesh batches and add them to ReadyMeshes under Locker, checking Canceled first. Picking
 * reads the same cached vertices on a small thread pool and keeps the nearest triangle hit.
 * Positions are cached in model axis order and Y/Z are swapped only when buffers are filled, while
 * normals are swapped as they are computed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Algorithms;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Shapes.Tools;

namespace Brimeto.Technology.TrimBim.Unity
{
    /// <summary>
    /// Caches are indexed three ways: by instance index (TransformedVertices,
    /// SubObjectRenderFlags), by definition index (Boxes), and by the unified B-rep index from
    /// GetMeshIndex (TriangleMeshes, TriangleMeshUVs). Swept disk meshes use the definition's Index
    /// into SweptDiskSolidMeshes.
    /// </summary>
    public class TrimBimHelper
    {
        /// <summary>
        /// One vertex and index buffer set for a single material. Vertices, Normals and UV2s grow
        /// in step, while UVs grow only when the source has texture coordinates. Instances records
        /// which instance indices were appended.
        /// </summary>
        public class CombinedMesh
        {
            /// <summary>
            /// Static, so it is shared by every CombinedMesh in the process and names stay unique
            /// across helpers too; ModelNameToMappings relies on that uniqueness for its keys.
            /// </summary>
            private static long _nextName = 0;
            public string Name;
            public List<UnityEngine.Vector3> Vertices;
            public List<UnityEngine.Vector3> Normals;
            public List<int> Triangles;
            public List<UnityEngine.Vector2> UVs;
            public List<UnityEngine.Vector2> UV2s;
            public List<UnityEngine.Vector4> Tangents;
            public HashSet<int> Instances;

            public int Material;

            public CombinedMesh(int material, int size)
            {
                // Increment returns the new value, so subtracting one gives the number before the
                // increment: the first mesh is named "0" and the next "1", and no two threads get
                // the same value.
                Name = (Interlocked.Increment(ref _nextName) - 1).ToString();
                Material = material;
                Vertices = new List<UnityEngine.Vector3>(size);
                Normals = new List<UnityEngine.Vector3>(size);
                // Sized for one triangle per vertex, three indices each; the lists still grow past
                // these capacities when needed.
                Triangles = new List<int>(size * 3);
                UVs = new List<UnityEngine.Vector2>(size);
                UV2s = new List<UnityEngine.Vector2>(size);
                Tangents = new List<UnityEngine.Vector4>(size);
                Instances = new HashSet<int>();
            }
        }


        /// <summary>
        /// PickObjects waits until IsCompleted reports true, so anything else queued on this pool
        /// would also be waited for.
        /// </summary>
        private readonly SimpleThreadPool PickerPool = new SimpleThreadPool(4, 4);
        /// <summary>
        /// Hits from all picking workers land here; PickObjects drains it with TryTake after the
        /// pool is idle, so the bag is empty again between calls.
        /// </summary>
        private readonly ConcurrentBag<RaycastHit> PickerHits = new ConcurrentBag<RaycastHit>();


        /// <summary>
        /// Finds the nearest hit among the given instances by splitting them over the pool, waiting
        /// for every worker, and reducing the bag to the hit with the smallest Distance. With no
        /// hit, the returned value has id -1 and distance double.MaxValue rather than being null.
        /// </summary>
        internal RaycastHit PickObjects(List<int> items, Ray3 ray)
        {
            RaycastHit result = new RaycastHit(-1, double.MaxValue);

            Tuple<List<int>, Ray3> CurrentTest = null;
            // Fewer than 10 items are picked by a single worker that uses the caller's list
            // directly.
            if (items.Count < 10)
            {
                CurrentTest = Tuple.Create(items, ray);
                PickerPool.Execute(PickObjectWorker, CurrentTest);
            }
            else
            {
                // The chunk size rounds up, so at most four chunks are made. Example: 25 items
                // give Step 7, so chunks start at i = 0, 7, 14 and 21 and hold 7, 7, 7 and 4 ids.
                int Step = (int)Math.Ceiling(items.Count / 4.0);
                int i = 0;
                foreach (int id in items)
                {                    
                    // A new chunk starts every Step items, and the previous chunk is queued only
                    // at that point; this is why the last chunk is queued after the loop.
                    if(i % Step == 0)
                    {
                        if (CurrentTest != null)
                            PickerPool.Execute(PickObjectWorker, CurrentTest);
                        CurrentTest = Tuple.Create(new List<int>(Step), ray);
                    }
                    CurrentTest.Item1.Add(id);
                    ++i;
                }
                PickerPool.Execute(PickObjectWorker, CurrentTest);
            }

            // Busy-waits, yielding the time slice, until the pool has run all queued chunks. The
            // bag is read only after this, so no hit is missed.
            while (!PickerPool.IsCompleted())
            {
                Thread.Yield();
            }

            RaycastHit result2;
            while(PickerHits.TryTake(out result2))
            {
                // Strict less-than keeps the first-taken hit when two distances tie. Bag order is
                // unspecified, so which tied hit wins is not fixed.
                if(result2.Distance < result.Distance)
                {
                    result = result2;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs on a pool thread. Each instance with any hit adds exactly one RaycastHit, holding
        /// its nearest triangle, to the shared bag.
        /// </summary>
        void PickObjectWorker(object state)
        {
            var st = state as Tuple<List<int>, Ray3>;
            foreach(int item in st.Item1)
            {
                RaycastHit hit = PickObject(item, st.Item2);
                if(hit != null)
                {
                    PickerHits.Add(hit);
                }
            }
        }

        /// <summary>
        /// Tests one instance against the ray using its cached world vertices and returns its
        /// nearest hit. Returns null if the instance was never transformed, has an unsupported
        /// geometry type, or no triangle is hit.
        /// </summary>
        internal RaycastHit PickObject(int id, Ray3 ray)
        {
            // Starts at double.MaxValue so the first real hit always replaces it; PickTriangle
            // lowers Distance in place through the ref.
            RaycastHit result = new RaycastHit(id, double.MaxValue);
            GeometryInstance instance = Model.Geometry.Instances[id];
            GeometryDefinition definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

            // A negative SurfaceMaterialId means no material and is treated as single-sided, so
            // back faces are culled.
            bool doubleSide = (int)instance.SurfaceMaterialId >= 0 && Model.Geometry.SurfaceMaterials.Materials[(int)instance.SurfaceMaterialId].Sidedness == Sidedness.DoubleSided;

            // The cache is filled only by TransformationWorker. Picking never transforms on its
            // own, so instances not yet transformed can't be hit.
            if (TransformedVertices[id] == null)
            {
                return null;
            }

            if (IsFacetedBrep(definition.Type))
            {
                int triangleMeshIndex = GetMeshIndex(definition.Type, definition.Index);
                TriangleMeshContainer mesh = TriangleMeshes[triangleMeshIndex];
                PickMesh(id, ray, 0, mesh, doubleSide, ref result);
            }
            else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
            {
                // TransformationWorker appended each solid's vertices one after another into one
                // list, so i is the start of this solid's block. Example: with solids of 40 and 30
                // vertices, the second is read from index 40 onward.
                int i = 0;
                foreach (TriangleMeshContainer mesh in SweptDiskSolidMeshes[(int)definition.Index])
                {
                    PickMesh(id, ray, i, mesh, doubleSide, ref result);
                    i += mesh.Vertices.Count;
                }
            }
            else if (definition.Type == GeometryType.TRIANGLEMESH || definition.Type == GeometryType.TEXTUREDTRIANGLEMESH)
            {
                PickTriangleMesh(id, ray, definition.Type, definition.Index, doubleSide, ref result);
            }

            if (result.Distance < double.MaxValue)
                return result;

            return null;
        }

        /// <summary>
        /// Triangle and textured meshes index their transformed vertices directly, because
        /// TransformMesh transformed Positions in order: position i maps to
        /// TransformedVertices[id][i].
        /// </summary>
        private void PickTriangleMesh(int id, Ray3 ray, GeometryType type, uint meshindex, bool doubleSided, ref RaycastHit result)
        {
            // Unity's Ray constructor normalizes the direction, so the t values from
            // IntersectionWith are world distances along the ray. The double coordinates are
            // narrowed to float here.
            UnityEngine.Ray r = new UnityEngine.Ray(new UnityEngine.Vector3((float)ray.Origin.X, (float)ray.Origin.Y, (float)ray.Origin.Z),
                                                        new UnityEngine.Vector3((float)ray.Direction.X, (float)ray.Direction.Y, (float)ray.Direction.Z));

            if (type == GeometryType.TRIANGLEMESH)
            {
                TriangleMesh mesh = Model.Geometry.TriangleMeshes[(int)meshindex];
                var indices = mesh.Indices;
                var vertices = mesh.Vertices;
                for (int i = 0; i < indices.Length; i += 3)
                {
                    UnityEngine.Vector3 v0 = TransformedVertices[id][vertices[indices[i]].PositionIndex];
                    UnityEngine.Vector3 v1 = TransformedVertices[id][vertices[indices[i + 1]].PositionIndex];
                    UnityEngine.Vector3 v2 = TransformedVertices[id][vertices[indices[i + 2]].PositionIndex];
                    PickTriangle(ref v0, ref v1, ref v2, ref r, doubleSided, ref result);
                }
            }
            else
            {
                TexturedTriangleMesh mesh = Model.Geometry.TexturedTriangleMeshes[(int)meshindex];
                var indices = mesh.Indices;
                var vertices = mesh.Vertices;
                for (int i = 0; i < indices.Length; i += 3)
                {
                    // In textured meshes one index selects both position and UV, so
                    // PositionUvIndex is also the slot in the transformed position list.
                    UnityEngine.Vector3 v0 = TransformedVertices[id][vertices[indices[i]].PositionUvIndex];
                    UnityEngine.Vector3 v1 = TransformedVertices[id][vertices[indices[i + 1]].PositionUvIndex];
                    UnityEngine.Vector3 v2 = TransformedVertices[id][vertices[indices[i + 2]].PositionUvIndex];
                    PickTriangle(ref v0, ref v1, ref v2, ref r, doubleSided, ref result);
                }
            }
        }

        /// <summary>
        /// vertexIndex shifts corner indices into this solid's block of the instance's concatenated
        /// vertices; faceted B-reps pass 0.
        /// </summary>
        private void PickMesh(int id, Ray3 ray, int vertexIndex, TriangleMeshContainer triangleMesh, bool doubleSided, ref RaycastHit result)
        {
            UnityEngine.Ray r = new UnityEngine.Ray(new UnityEngine.Vector3((float)ray.Origin.X, (float)ray.Origin.Y, (float)ray.Origin.Z),
                                                        new UnityEngine.Vector3((float)ray.Direction.X, (float)ray.Direction.Y, (float)ray.Direction.Z));
            foreach (var tri in triangleMesh.Triangles)
            {
                var c0 = triangleMesh.Corners[tri.V0];
                var c1 = triangleMesh.Corners[tri.V1];
                var c2 = triangleMesh.Corners[tri.V2];

                UnityEngine.Vector3 v0 = TransformedVertices[id][c0.VertexIndex + vertexIndex];
                UnityEngine.Vector3 v1 = TransformedVertices[id][c1.VertexIndex + vertexIndex];
                UnityEngine.Vector3 v2 = TransformedVertices[id][c2.VertexIndex + vertexIndex];

                PickTriangle(ref v0, ref v1, ref v2, ref r, doubleSided, ref result);
            }
        }

        /// <summary>
        /// Tests one triangle and overwrites result only on a strictly closer hit. After a mesh
        /// loop, result therefore holds the nearest triangle and its hit point.
        /// </summary>
        private void PickTriangle(ref UnityEngine.Vector3 V0, ref UnityEngine.Vector3 V1, ref UnityEngine.Vector3 V2, ref UnityEngine.Ray ray, bool doubleSided, ref RaycastHit result)
        {
            // Back-face culling: (V2-V1) x (V0-V1) equals the (V1-V0) x (V2-V0) face normal, and a
            // positive dot with the ray direction means the ray meets the back. Example:
            // V0=(0,0,0), V1=(1,0,0) and V2=(0,1,0) give normal (0,0,1); a ray along (0,0,-1)
            // gives -1, so the triangle is tested.
            if(!doubleSided)
            {
                var a = V0 - V1;
                if (UnityEngine.Vector3.Dot(UnityEngine.Vector3.Cross(V2 - V1, a), ray.direction) > 0)
                    return;
            }

            UnityEngine.Vector3 hitpoint = new UnityEngine.Vector3();
            float distance = float.MaxValue;
            if(IntersectionWith(ref ray, ref V0, ref V1, ref V2, ref hitpoint, ref distance))
            {
                // Widened to double so it can be compared with RaycastHit.Distance; the hit still
                // has float precision.
                double ddistance = distance;

                if (ddistance < result.Distance)
                {
                    result.Distance = ddistance;
                    // The triangle is stored in model axis order, the same space as the cached
                    // vertices, not the Y/Z-swapped space of the Unity buffers.
                    result.Triangle = new Triangle3(new Vector3(V0.x, V0.y, V0.z), new Vector3(V1.x, V1.y, V1.z), new Vector3(V2.x, V2.y, V2.z));
                    result.HitPoint = new Vector3(hitpoint.x, hitpoint.y, hitpoint.z);
                }
            }
        }

        //Möller-Trumbore
        private bool IntersectionWith(ref UnityEngine.Ray ray, ref UnityEngine.Vector3 V0, ref UnityEngine.Vector3 V1, ref UnityEngine.Vector3 V2, ref UnityEngine.Vector3 result, ref float distance)
        {
            // Returns true with the hit point and ray parameter t when the ray meets the triangle
            // in front of its origin. Example: V0=(0,0,0), V1=(1,0,0), V2=(0,1,0), origin
            // (0.25,0.25,1), direction (0,0,-1) give h=(1,0,0), a=1, u=0.25, q=(0,1,-0.25), v=0.25
            // and t=1, hitting (0.25,0.25,0).
            UnityEngine.Vector3 E1 = V1 - V0;
            UnityEngine.Vector3 E2 = V2 - V0;

            var h = UnityEngine.Vector3.Cross(ray.direction, E2);
            var a = UnityEngine.Vector3.Dot(E1, h);
            // a is the determinant. Near zero, the ray runs parallel to the triangle's plane and
            // 1/a would blow up, so no hit is reported.
            if (a > -1e-07f && a < 1e-07f)
                return false;

            var f = (1.0f / a);
            var s = ray.origin - V0;
            var u = f * UnityEngine.Vector3.Dot(s, h);

            // u and v are the barycentric weights of V1 and V2. The point is inside only when both
            // are non-negative and their sum is at most 1, so points on the edges count as hits.
            if (u < 0.0 || u > 1.0)
                return false;

            var q = UnityEngine.Vector3.Cross(s, E1);
            var _v = f * UnityEngine.Vector3.Dot(ray.direction, q);
            if (_v < 0.0 || u + _v > 1.0)
                return false;

            var t = f * UnityEngine.Vector3.Dot(E2, q);
            // Only hits strictly in front of the origin count. A triangle behind the origin, or
            // touching it, gives t at or below the epsilon and is rejected.
            if (t > 1e-07f)
            {
                var resultPosition = ray.origin + ray.direction * t;
                result.x = resultPosition.x;
                result.y = resultPosition.y;
                result.z = resultPosition.z;
                distance = t;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Keyed by CombinedMesh.Name. Each list holds, in order, the triangle index range each
        /// instance took inside that mesh, and is filled only by ObjectCreationWorker. It is
        /// concurrent because several creation workers add lists at once.
        /// </summary>
        public readonly ConcurrentDictionary<string, List<ModelMappingData>> ModelNameToMappings = new ConcurrentDictionary<string, List<ModelMappingData>>();
        public IModel Model;
        /// <summary>
        /// Compared in IsSmallInstance against the squared length of a definition's box extents, so
        /// it is a squared size. It must be set before the first IsSmallInstance call, which builds
        /// SmallObjects once.
        /// </summary>
        public double BoundingBoxLimit;
        /// <summary>
        /// Built lazily by IsSmallInstance and kept for the helper's life; Destroy clears it.
        /// </summary>
        public Dictionary<int, bool> SmallObjects = null;
        public AffineTransform3[] LocalPlacements;
        public AxisAlignedBox3[] Boxes;
        /// <summary>
        /// Indexed by the unified B-rep index from GetMeshIndex. An entry stays null until
        /// TriangulationWorker fills it, and stays null if triangulation threw.
        /// </summary>
        public TriangleMeshContainer[] TriangleMeshes = null;
        /// <summary>
        /// Indexed by swept disk container index. An entry is null until triangulated and becomes
        /// an empty list after a failure.
        /// </summary>
        public List<TriangleMeshContainer>[] SweptDiskSolidMeshes = null;
        /// <summary>
        /// Parallel to TriangleMeshes. It is set only for textured B-reps and null otherwise, which
        /// is how ObjectCreationWorker decides whether to fill UVs.
        /// </summary>
        public List<UnityEngine.Vector2>[] TriangleMeshUVs = null;
        /// <summary>
        /// Holds per-instance world positions in model axis order with OffsetVector added; an entry
        /// is null until TransformationWorker runs for that instance.
        /// </summary>
        public List<UnityEngine.Vector3>[] TransformedVertices = null;
        /// <summary>
        /// Added to every transformed position. Cached vertices are never recomputed, so this must
        /// be set before any instance is transformed.
        /// </summary>
        public Vector3 OffsetVector;
        /// <summary>
        /// Finished batches from all creation workers, appended only while Locker is held.
        /// </summary>
        public List<CombinedMesh> ReadyMeshes = new List<CombinedMesh>();
        /// <summary>
        /// Volatile, so a flag set on another thread is seen; workers also read it under Locker
        /// before adding to ReadyMeshes.
        /// </summary>
        public volatile bool Canceled = false;
        public readonly object Locker = new object();

        /// <summary>
        /// Instance indices left out of sorting and triangle counts, filled once by the
        /// constructor.
        /// </summary>
        private Dictionary<int, bool> IgnoredIds = new Dictionary<int, bool>();
        /// <summary>
        /// Entity class names whose instances count as small regardless of box size.
        /// </summary>
        public Dictionary<string, bool> SmallTypes = new Dictionary<string, bool>{
            {"IFCREINFORCINGBAR", true}
        };

        /// <summary>
        /// The same angle is passed both to swept disk triangulation and to its fast triangle
        /// count.
        /// </summary>
        private Angle TessAngle = Angle.FromDegrees(20);

        public readonly SubObjectRenderFlags SubObjectRenderFlags;

        /// <summary>
        /// Copies placements and box data, sizes every cache from the model's counts, marks ignored
        /// instances, and starts the GUID mapping in the background. GetIfcGuidInstanceList returns
        /// null until that mapping finishes.
        /// </summary>
        internal TrimBimHelper(IModel model)
        {
            this.Model = model;
            LocalPlacements = new AffineTransform3[Model.Geometry.LocalPlacements.Count];
            for (int i = 0; i < Model.Geometry.LocalPlacements.Count; i++)
            {
                var mat = Model.Geometry.LocalPlacements[i];
                LocalPlacements[i] = mat;
            }

            Boxes = new AxisAlignedBox3[Model.Geometry.Definitions.Count];
            for (int i = 0; i < Model.Geometry.Definitions.Count; i++)
            {
                Boxes[i] = Model.Geometry.Definitions[i].BoundingBox;
            }
            // The three B-rep lists share one index space in this order: plain, with normals, with
            // texture. Example: counts of 10, 5 and 3 give 18 slots, with textured B-rep 0 at slot
            // 15.
            int tricount = Model.Geometry.FacetedBReps.Count +
                           Model.Geometry.FacetedBRepsWithNormal.Count +
                           Model.Geometry.FacetedBRepsWithTexture.Count;
            TriangleMeshes = new TriangleMeshContainer[tricount];
            TriangleMeshUVs = new List<UnityEngine.Vector2>[tricount];
            TransformedVertices = new List<UnityEngine.Vector3>[Model.Geometry.Instances.Count];
            SweptDiskSolidMeshes = new List<TriangleMeshContainer>[Model.Geometry.SweptDiskSolidContainers.Count];

            ReadyMeshes = new List<CombinedMesh>();

            Canceled = false;

            var ignoredTypes = new Dictionary<string, bool>();
            // Instances of IFCSPACE are never sorted into creation lists or counted.
            ignoredTypes.Add("IFCSPACE", true);
            FillIgnoredList(ignoredTypes);
            // Sized per instance, so instance indices double as flag slots.
            SubObjectRenderFlags = new SubObjectRenderFlags(model.Geometry.Instances.Count);
            MapIfcGuids();
        }

        /// <summary>
        /// Called without waiting, so _instanceIfcGuids is assigned once the background pass
        /// completes, after the constructor has returned. The list is indexed by instance and holds
        /// null where the entity's identifier isn't a GuidIdentifier.
        /// </summary>
        private async void MapIfcGuids()
        {
            // The model is read on the worker through a local: Destroy clears the field while a closed viewer's mapping may run.
            var model = Model;
            // The field is assigned only after the whole list is built, so readers see either null
            // or the full list.
            _instanceIfcGuids = await Task.Run(() =>
            {
                var ifcGuids = new List<string>(model.Geometry.Instances.Count);
                for (int instanceIdx = 0; instanceIdx < model.Geometry.Instances.Count; instanceIdx++)
                {
                    var instance = model.Geometry.Instances[instanceIdx];
                    var entityInfo = model.Entities.EntityInformations[(int)instance.EntityId];
                    if (entityInfo.Identifier is GuidIdentifier guidIdentifier)
                    {
                        ifcGuids.Add(guidIdentifier.Guid.ToString());
                    }
                    else
                    {
                        ifcGuids.Add(null);
                    }
                }
                return ifcGuids;
            });
        }

        /// <summary>
        /// Returns the instance indices whose entity GUID string is in the set, in ascending order.
        /// Returns null if the mapping hasn't finished or the model has no instances. Set entries
        /// must match Guid.ToString() output: lowercase with hyphens.
        /// </summary>
        public List<int> GetIfcGuidInstanceList(HashSet<string> ifcGuidSet)
        {
            if (_instanceIfcGuids == null || _instanceIfcGuids.Count <= 0) return null;

            List<int> results = new List<int>(ifcGuidSet.Count);
            for(int i = 0; i < _instanceIfcGuids.Count; i++)
            {
                if(ifcGuidSet.Contains(_instanceIfcGuids[i]))
                {
                    results.Add(i);
                }
            }
            return results;
        }

        /// <summary>
        /// Resets dither first, then sets the Dither flag on the given instances and updates their
        /// pick mask.
        /// </summary>
        public void DitherInstances(IReadOnlyList<int> instances)
        {
            SubObjectRenderFlags.DisableDither();
            SubObjectRenderFlags.SetFlag(instances, SubObjectRenderFlags.Dither, true);
            SubObjectRenderFlags.UpdateInstancePickMask(instances, true);
        }

        /// <summary>
        /// Calls Hide first, then adds the Visible flag to the given instances and updates their
        /// pick mask.
        /// </summary>
        public void ShowInstances(IReadOnlyList<int> instances)
        {
             SubObjectRenderFlags.Hide();
             SubObjectRenderFlags.AddFlag(instances, SubObjectRenderFlags.Visible);
             SubObjectRenderFlags.UpdateInstancePickMask(instances, true);
        }

        /// <summary>
        /// Instance-indexed GUID strings set by MapIfcGuids; null until it completes.
        /// </summary>
        List<string> _instanceIfcGuids;

        /// <summary>
        /// Normals come back already Y/Z-swapped for Unity, unlike the cached positions, and are
        /// computed fresh on each call.
        /// </summary>
        public List<UnityEngine.Vector3> GetNormals(int instanceId)
        {
            return TransformNormals(instanceId);
        }

        /// <summary>
        /// Merges the boxes of the listed instances, where boxes is indexed by instance index, and
        /// converts the result to Unity bounds. Returns false with default bounds on an empty list.
        /// </summary>
        public bool TryGetInstanceBounds(IReadOnlyList<int> instances, List<InputBox> boxes, out UnityEngine.Bounds bounds)
        {
            bounds = new UnityEngine.Bounds();
            Aabb mergedBoxes = new Aabb();
            bool mergedBoxesInitialized = false;

            for (int i = 0; i < instances.Count; i++)
            {
                int instanceIdx = instances[i];
                var instanceBox = boxes[instanceIdx].Aabb;
                if (!mergedBoxesInitialized)
                {
                    mergedBoxes = instanceBox;
                    mergedBoxesInitialized = true;
                }
                else
                {
                    mergedBoxes = mergedBoxes.CreateMergedWith(instanceBox);
                }
            }
            if (mergedBoxesInitialized)
            {
                // Y and Z are swapped to match the vertex buffers, which also store (x, z, y).
                UnityEngine.Vector3 min = new UnityEngine.Vector3((float)mergedBoxes.Min.X, (float)mergedBoxes.Min.Z, (float)mergedBoxes.Min.Y);
                UnityEngine.Vector3 max = new UnityEngine.Vector3((float)mergedBoxes.Max.X, (float)mergedBoxes.Max.Z, (float)mergedBoxes.Max.Y);
                bounds.SetMinMax(min, max);
            }

            return mergedBoxesInitialized;
        }

        /// <summary>
        /// An instance is ignored if its entity class is in ignoredTypes or it lies on the layer
        /// named "Ifc cut errors". The continue keeps the same index from being added twice, which
        /// Dictionary.Add would reject.
        /// </summary>
        private void FillIgnoredList(Dictionary<string, bool> ignoredTypes)
        {
            for (int i = 0; i < Model.Geometry.Instances.Count; i++)
            {
                var instance = Model.Geometry.Instances[i];
                string type = Model.Entities.EntityInformations[(int)instance.EntityId].ClassName;
                string layerName = Model.Geometry.Layers[(int)instance.LayerId];
                if (ignoredTypes.ContainsKey(type))
                {
                    IgnoredIds.Add(i, true);
                    continue;
                }

                if (layerName == "Ifc cut errors")
                {
                    IgnoredIds.Add(i, true);
                }
            }
        }
             
        /// <summary>
        /// Drops the caches and the model so they can be collected, disposes the picking pool and
        /// releases the render flags. The helper can't pick or build meshes afterwards.
        /// </summary>
        internal void Destroy()
        {
            SmallObjects?.Clear();
            TriangleMeshes = null;
            TriangleMeshUVs = null;
            TransformedVertices = null;
            LocalPlacements = null;
            SweptDiskSolidMeshes = null;
            Model = null;
            ReadyMeshes = null;
            PickerPool.Dispose();
            SubObjectRenderFlags.Destroy();
        }

        /// <summary>
        /// Triangulates each unified B-rep index in the list on the calling thread. Each index is
        /// decoded back to its source list by subtracting the counts of the preceding lists, the
        /// inverse of GetMeshIndex.
        /// </summary>
        internal void TriangulationWorker(object state)
        {
            var data = (List<int>)state;
            for (int c = 0; c < data.Count; c++)
            {
                int i = data[c];
                try
                {
                    FacetedBRep brep;
                    List<Vector2> uvs = null;
                    if (i < Model.Geometry.FacetedBReps.Count)
                    {
                        brep = Model.Geometry.FacetedBReps[i];
                    }
                    else if (i < Model.Geometry.FacetedBReps.Count + Model.Geometry.FacetedBRepsWithNormal.Count)
                    {
                        brep = Model.Geometry.FacetedBRepsWithNormal[i - Model.Geometry.FacetedBReps.Count].FacetedBRep;
                    }
                    else
                    {
                        brep = Model.Geometry.FacetedBRepsWithTexture[i - Model.Geometry.FacetedBReps.Count - Model.Geometry.FacetedBRepsWithNormal.Count].FacetedBRep;
                        // Only textured B-reps get UVs; they are copied into a new list before
                        // being passed to triangulation.
                        uvs = new List<Vector2>(Model.Geometry.FacetedBRepsWithTexture[i - Model.Geometry.FacetedBReps.Count - Model.Geometry.FacetedBRepsWithNormal.Count].TextureCoordinates);
                    }

                    // A null B-rep leaves its slot null, so instances using it are skipped later.
                    if (brep == null)
                        continue;
                        
                    var container = new TriangleMeshContainer(brep.CreateTriangleMeshFast(uvs), uvs, false);

                    //convert UVs Tecla Vector2 ->  Unity Vector2
                    if (uvs != null)
                    {
                        // ObjectCreationWorker reads this converted list by each corner's
                        // VertexIndex.
                        var unityUvs = new List<UnityEngine.Vector2>(container.UVs.Count);
                        foreach (var uv in container.UVs)
                        {
                            unityUvs.Add(new UnityEngine.Vector2((float)uv.X, (float)uv.Y));
                        }
                        TriangleMeshUVs[i] = unityUvs;
                    }
                    // Written last and with Volatile.Write, so another thread that sees the
                    // non-null container also sees the UV list stored just before it.
                    Volatile.Write(ref TriangleMeshes[i], container);
                }
                catch (Exception)
                {
                    // A failure leaves the slot null; later transform and creation steps skip such
                    // instances.
                    TriangleMeshes[i] = null;
                }
            }
        }

        /// <summary>
        /// Swept disks are converted to faceted B-reps and then smooth-triangulated. A failure in
        /// any one solid leaves the whole container with an empty mesh list.
        /// </summary>
        internal void TriangulationWorkerSweptDisk(object state)
        {
            var data = (List<int>)state;
            for (int e = 0; e < data.Count; e++)
            {
                int i = data[e];
                try
                {
                    var meshes = new List<TriangleMeshContainer>();
                    foreach (var sweptDiskSolid in Model.Geometry.SweptDiskSolidContainers[i].SweptDiskSolids)
                    {
                        // Each solid is tessellated with TessAngle, the same angle
                        // GetSweptDiskTriangleCountFast uses for its estimate.
                        var brep = sweptDiskSolid.ConvertToFacetedBRep(TessAngle, 0.1);
                        meshes.Add(new TriangleMeshContainer(
                                                    brep.CreateTriangleMeshSmooth(null), null, false));
                    }                    
                    // Published with Volatile.Write only after every solid succeeded, so readers
                    // never see a partly filled list.
                    Volatile.Write(ref SweptDiskSolidMeshes[i], meshes);
                }
                catch (Exception)
                {
                    SweptDiskSolidMeshes[i] = new List<TriangleMeshContainer>();
                }
            }
        }

        /// <summary>
        /// Decodes the unified index the same way TriangulationWorker does and asks the B-rep for
        /// its fast count, without triangulating it.
        /// </summary>
        private int GetBRepTriangleCountFast(int triangleMeshIndex)
        {
            FacetedBRep brep;
            if (triangleMeshIndex < Model.Geometry.FacetedBReps.Count)
                brep = Model.Geometry.FacetedBReps[triangleMeshIndex];
            else if (triangleMeshIndex < Model.Geometry.FacetedBReps.Count + Model.Geometry.FacetedBRepsWithNormal.Count)
                brep = Model.Geometry.FacetedBRepsWithNormal[triangleMeshIndex - Model.Geometry.FacetedBReps.Count].FacetedBRep;
            else
                brep = Model.Geometry.FacetedBRepsWithTexture[triangleMeshIndex - Model.Geometry.FacetedBReps.Count - Model.Geometry.FacetedBRepsWithNormal.Count].FacetedBRep;

            return brep.GetTriangleCountFast();
        }

        /// <summary>
        /// Sums the fast counts of every solid in the container.
        /// </summary>
        private int GetSweptDiskTriangleCountFast(int sweptDiskIndex)
        {
            int result = 0;
            var sweptDiskSolid = Model.Geometry.SweptDiskSolidContainers[sweptDiskIndex];

            foreach (var item in sweptDiskSolid.SweptDiskSolids)
            {
                result += item.GetTriangleCountFast(TessAngle);
            }

            return result;
        }

        //triangulate if it was needed
        private void TriangulateNeeded(List<int> breps, List<int> sweptDisks)
        {
            // Runs both workers synchronously on the current thread; empty lists are skipped.
            if (breps.Count > 0)
                TriangulationWorker(breps);
            if (sweptDisks.Count > 0)
                TriangulationWorkerSweptDisk(sweptDisks);
        }

        //transform vertices to world space, vertexdata
        private void TransformationWorker(List<int> data)
        {
            // Collects the distinct mesh indices that are still untriangulated, so a mesh shared
            // by many instances is triangulated once per call.
            GetBrepIndices(data, out var breps, out var brepsSwept);
            //triangulate if needed
            TriangulateNeeded(breps, brepsSwept);
            for (int currIndex = 0; currIndex < data.Count; currIndex++)
            {
                int i = data[currIndex];
                var instance = Model.Geometry.Instances[i];
                var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];
                var globalPlace = Model.Entities.EntityInformations[(int)instance.EntityId].GlobalPlacement;
                var localPlace = LocalPlacements[(int)instance.LocalPlacementId];
                // The local placement is applied inside the entity's global placement, giving the
                // instance's model-to-world transform.
                var place = globalPlace.Transform(localPlace);

                if (IsFacetedBrep(definition.Type))
                {
                    int triangleMeshIndex = GetMeshIndex(definition.Type, definition.Index);
                    TriangleMeshContainer mesh = TriangleMeshes[triangleMeshIndex];
                    // A failed or missing triangulation leaves this instance's entry null in
                    // TransformedVertices.
                    if (mesh == null)
                        continue;
                    TransformMesh(mesh, place, out List<UnityEngine.Vector3> vertices);
                    TransformedVertices[i] = vertices;
                }
                else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
                {
                    // Solid meshes are concatenated in list order; PickObject and the swept disk
                    // creation worker rebuild the same offsets from each mesh's vertex count. An
                    // empty list after a failed triangulation leaves the entry null.
                    foreach (TriangleMeshContainer mesh in SweptDiskSolidMeshes[(int)definition.Index])
                    {
                        TransformMesh(mesh, place, out List<UnityEngine.Vector3> vertices);
                        if (TransformedVertices[i] == null)
                            TransformedVertices[i] = vertices;
                        else
                            TransformedVertices[i].AddRange(vertices);
                    }
                }
                else if (definition.Type == GeometryType.TRIANGLEMESH)
                {
                    TriangleMesh triangleMesh = Model.Geometry.TriangleMeshes[(int)definition.Index];
                    TransformMesh(triangleMesh, place, out List<UnityEngine.Vector3> vertices);
                    TransformedVertices[i] = vertices;
                }
                else if (definition.Type == GeometryType.TEXTUREDTRIANGLEMESH)
                {
                    TexturedTriangleMesh triangleMesh = Model.Geometry.TexturedTriangleMeshes[(int)definition.Index];
                    TransformMesh(triangleMesh, place, out List<UnityEngine.Vector3> vertices);
                    TransformedVertices[i] = vertices;
                }
            }
        }

        /// <summary>
        /// Builds world normals in Unity axis order for one instance. Swept disk normals are
        /// concatenated per solid in the same order as their vertices. Returns null for a failed
        /// B-rep or an unsupported type.
        /// </summary>
        private List<UnityEngine.Vector3> TransformNormals(int obj)
        {
            GeometryInstance instance = Model.Geometry.Instances[obj];
            GeometryDefinition definition = Model.Geometry.Definitions[(int)instance.DefinitionId];
            AffineTransform3 globalPlace = Model.Entities.EntityInformations[(int)instance.EntityId].GlobalPlacement;
            AffineTransform3 localPlace = LocalPlacements[(int)instance.LocalPlacementId];
            AffineTransform3 place = globalPlace.Transform(localPlace);
            // Built from the axes only, so the translation is dropped and normals are rotated
            // without being moved.
            AffineTransform3 rotation = new AffineTransform3(place.AxisX, place.AxisY, place.AxisZ);

            if (IsFacetedBrep(definition.Type))
            {
                int triangleMeshIndex = GetMeshIndex(definition.Type, definition.Index);
                TriangleMeshContainer mesh = TriangleMeshes[triangleMeshIndex];
                if (mesh == null)
                    return null;
                TransformNormals(mesh, rotation, out List<UnityEngine.Vector3> res);
                return res;
            }
            else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
            {
                List<UnityEngine.Vector3> res = null;
                foreach (var mesh in SweptDiskSolidMeshes[(int)definition.Index])
                {
                    TransformNormals(mesh, rotation, out List<UnityEngine.Vector3> vec);
                    if (res == null)
                        res = vec;
                    else
                        res.AddRange(vec);
                }
                return res;
            }
            else if (definition.Type == GeometryType.TRIANGLEMESH)
            {
                TriangleMesh mesh = Model.Geometry.TriangleMeshes[(int)definition.Index];
                TransformNormals(mesh, rotation, out List<UnityEngine.Vector3> vec);
                return vec;
            }
            else if (definition.Type == GeometryType.TEXTUREDTRIANGLEMESH)
            {
                TexturedTriangleMesh mesh = Model.Geometry.TexturedTriangleMeshes[(int)definition.Index];
                TransformNormals(mesh, rotation, out List<UnityEngine.Vector3> vec);
                return vec;
            }
            return null;
        }

        /// <summary>
        /// Container vertices are stored relative to the container's Origin, so the origin is added
        /// back before placement.
        /// </summary>
        private void TransformMesh(TriangleMeshContainer triangleMesh, AffineTransform3 placement, out List<UnityEngine.Vector3> vertices)
        {
            vertices = new List<UnityEngine.Vector3>(triangleMesh.Vertices.Count);
            foreach (var vertex in triangleMesh.Vertices)
            {
                var vert = new Tekla.Common.Geometry.Vector3(vertex.X, vertex.Y, vertex.Z) + triangleMesh.Origin;
                var world = placement.Transform(vert) + OffsetVector;
                vertices.Add(new UnityEngine.Vector3((float)world.X, (float)world.Y, (float)world.Z));
            }
        }

        /// <summary>
        /// Transforms Positions in order, so each output index equals the position index the mesh's
        /// vertices refer to.
        /// </summary>
        private void TransformMesh(TriangleMesh triangleMesh, AffineTransform3 placement, out List<UnityEngine.Vector3> vertices)
        {
            vertices = new List<UnityEngine.Vector3>(triangleMesh.Positions.Length);
            foreach (var position in triangleMesh.Positions)
            {
                var world = placement.Transform(position) + OffsetVector;
                vertices.Add(new UnityEngine.Vector3((float)world.X, (float)world.Y, (float)world.Z));
            }
        }

        private void TransformMesh(TexturedTriangleMesh triangleMesh, AffineTransform3 placement, out List<UnityEngine.Vector3> vertices)
        {
            vertices = new List<UnityEngine.Vector3>(triangleMesh.Positions.Length);
            foreach (var position in triangleMesh.Positions)
            {
                var world = placement.Transform(position) + OffsetVector;
                vertices.Add(new UnityEngine.Vector3((float)world.X, (float)world.Y, (float)world.Z));
            }
        }

        /// <summary>
        /// Normalizes each normal before rotating it, and stores the result Y/Z-swapped to match
        /// the vertex buffers.
        /// </summary>
        private void TransformNormals(TriangleMeshContainer triangleMesh, AffineTransform3 rotation, out List<UnityEngine.Vector3> normals)
        {
            normals = new List<UnityEngine.Vector3>(triangleMesh.Normals.Count);

            foreach (var normal in triangleMesh.Normals)
            {
                Vector3 vec = new Vector3(normal.X, normal.Y, normal.Z);
                if (!vec.TryGetNormalized(out UnitVector3 unitvec))
                    unitvec = UnitVector3.UnitX;                //if the normal cannot be normalized, stick to the +x unit vector

                Vector3 world = rotation.Transform(unitvec);
                normals.Add(new UnityEngine.Vector3((float)world.X, (float)world.Z, (float)world.Y));
            }
        }

        /// <summary>
        /// Triangle mesh normals are rotated as stored, without normalizing.
        /// </summary>
        private void TransformNormals(TriangleMesh triangleMesh, AffineTransform3 rotation, out List<UnityEngine.Vector3> normals)
        {
            normals = new List<UnityEngine.Vector3>(triangleMesh.Normals.Length);

            foreach (var normal in triangleMesh.Normals)
            {
                Vector3 world = rotation.Transform(normal);
                normals.Add(new UnityEngine.Vector3((float)world.X, (float)world.Z, (float)world.Y));
            }
        }

        private void TransformNormals(TexturedTriangleMesh triangleMesh, AffineTransform3 rotation, out List<UnityEngine.Vector3> normals)
        {
            normals = new List<UnityEngine.Vector3>(triangleMesh.Normals.Length);

            foreach (var normal in triangleMesh.Normals)
            {
                Vector3 world = rotation.Transform(normal);
                normals.Add(new UnityEngine.Vector3((float)world.X, (float)world.Z, (float)world.Y));
            }
        }

        /// <summary>
        /// Transforms only instances not yet cached; TransformationWorker also triangulates
        /// whatever those instances still need.
        /// </summary>
        private void TransformNeeded(List<int> ids)
        {
            var BrepIds = new List<int>();
            for(int i = 0; i < ids.Count; ++i)
            {
                if(TransformedVertices[ids[i]] == null)
                {
                    BrepIds.Add(ids[i]);
                }
            }
            if (BrepIds.Count > 0)
            {
                TransformationWorker(BrepIds);
            }
        }
        //create unity object with mesh
        internal void ObjectCreationWorker(object state)
        {
            // Builds per-material batches for a list of B-rep instance indices. Vertices are
            // duplicated per corner so each corner carries its own normal and UV. Batches are
            // closed before reaching 65000 vertices, and every instance's triangle range is
            // recorded in ModelNameToMappings for picking.
            List<int> items = state as List<int>;

            // Must run before TransformedVertices is read below; it also triangulates the meshes
            // these instances use.
            TransformNeeded(items);

            lock (Locker)
            {
                // Checked after the possibly long transform step, so a canceled build adds nothing
                // to ReadyMeshes.
                if (Canceled)
                    return;
            }

            // Local to this call, so batches are never shared between workers; each worker
            // publishes its own.
            Dictionary<int, CombinedMesh> MatToMesh = new Dictionary<int, CombinedMesh>();
            for (int c = 0; c < items.Count; c++)
            {
                int i = items[c];
                var instance = Model.Geometry.Instances[i];
                var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

                // Items are expected to be faceted B-reps, the list that SortInstancesBasedOnType
                // puts in breps.
                int meshIndex = GetMeshIndex(definition.Type, definition.Index);
                TriangleMeshContainer mesh = TriangleMeshes[meshIndex];
                if (mesh == null)
                    continue;
                var meshuvs = TriangleMeshUVs[meshIndex];
                int curmaterial = GetRenderMaterialId(instance.EntityId, instance.SurfaceMaterialId);
                var normals = TransformNormals(i);

                CombinedMesh combined;
                int offset = 0;
                if (MatToMesh.ContainsKey(curmaterial))
                {
                    // Keeps batch indices below the 65535 limit of 16-bit Unity index buffers.
                    // Example: a batch at 64000 vertices plus a mesh with 1200 corners gives
                    // 65200, so the batch is published and a new one begun; with 900 corners it
                    // gives 64900 and the mesh is appended at offset 64000.
                    if ((MatToMesh[curmaterial].Vertices.Count + mesh.Corners.Count) < 65000)
                    {
                        combined = MatToMesh[curmaterial];
                        offset = MatToMesh[curmaterial].Vertices.Count;
                    }
                    else
                    {                        
                       // Publishing under Locker keeps two workers from changing ReadyMeshes at
                       // once, and a cancel stops this worker before more batches are added.
                       lock (Locker)
                        {
                            if (Canceled)
                                return;
                            ReadyMeshes.Add(MatToMesh[curmaterial]);
                        }
                       combined = new CombinedMesh(curmaterial, mesh.Corners.Count);
                       MatToMesh[curmaterial] = combined;
                    }
                }
                else
                {
                    
                    combined = new CombinedMesh(curmaterial, mesh.Corners.Count);
                    MatToMesh[curmaterial] = combined;
                }

                //mapping data for picking
                List<ModelMappingData> subMeshToModelMapping;
                // Every CombinedMesh has a unique name, so this list belongs to one batch and is
                // touched only by the worker that owns that batch.
                if (!ModelNameToMappings.TryGetValue(combined.Name, out subMeshToModelMapping))
                {
                    subMeshToModelMapping = new List<ModelMappingData>();
                    ModelNameToMappings.TryAdd(combined.Name, subMeshToModelMapping);
                }
                // firstIndex and EndIndex bound this instance's slice of combined.Triangles,
                // counted in indices. Example: 10 triangles appended at firstIndex 300 give an
                // EndIndex of 330.
                var modelMappingData = new ModelMappingData()
                {
                    entityId = (int)instance.EntityId,
                    instanceId = i,
                    firstIndex = combined.Triangles.Count,
                    indexInSubMesh = subMeshToModelMapping.Count
                };

                combined.Instances.Add(i);
                // The same value goes into UV2s for every vertex of the instance, tying each
                // vertex to its instance index.
                UnityEngine.Vector2 dataPos = SubObjectRenderFlags.InstanceIdToUv(i);

                // Starts the bounds at the first corner so Encapsulate grows from a real point;
                // positions are Y/Z-swapped like the vertex buffer.
                var vertex = TransformedVertices[i][mesh.Corners[0].VertexIndex];
                modelMappingData.bounds.Center = new VbVector3(vertex.x, vertex.z, vertex.y);

                //filling up the vertexbuffers
                foreach (var edge in mesh.Corners)
                {
                    vertex = TransformedVertices[i][edge.VertexIndex];
                    combined.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                    combined.Normals.Add(normals[edge.NormalIndex]);
                    combined.UV2s.Add(dataPos);
                    
                    // UVs exist only for textured B-reps and are looked up by the corner's
                    // VertexIndex.
                    if (meshuvs != null)
                        combined.UVs.Add(meshuvs[edge.VertexIndex]);
                    
                    modelMappingData.bounds.Encapsulate(new VbVector3(vertex.x, vertex.z, vertex.y));
                }

                //inverting the triangles, otherwise they would be inverted due to the axis transform
                foreach (var tri in mesh.Triangles)
                {
                    // Corner indices are offset by the vertex count the batch had before this
                    // mesh.
                    combined.Triangles.Add(offset + tri.V0);
                    combined.Triangles.Add(offset + tri.V2);
                    combined.Triangles.Add(offset + tri.V1);
                }

                // The mapping is added after the triangles, so EndIndex covers exactly this
                // instance's indices.
                modelMappingData.EndIndex = combined.Triangles.Count;
                subMeshToModelMapping.Add(modelMappingData);

            }
            // The batches still open, at most one per material, are published together at the end.
            lock (Locker)
            {
                foreach (var curbatch in MatToMesh)
                {
                    ReadyMeshes.Add(curbatch.Value);
                }
            }
        }
           
    internal void ObjectCreationWorkerTriMesh(object state)
        {
            // Uses the same batching as ObjectCreationWorker but for triangle and textured
            // triangle meshes, which keep their own vertex lists; no picking mapping data is
            // recorded here.
            List<int> items = state as List<int>;

            TransformNeeded(items);

            lock (Locker)
            {
                if (Canceled)
                    return;
            }
                
            Dictionary<int, CombinedMesh> MatToMesh = new Dictionary<int, CombinedMesh>();
            for (int c = 0; c < items.Count; c++)
            {
                int i = items[c];
                var instance = Model.Geometry.Instances[i];
                var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

                // For these types the definition's Index points straight into the model's mesh
                // list, with no unified index involved.
                int meshIndex = (int)definition.Index;
                TriangleMesh mesh = null;
                TexturedTriangleMesh uvmesh = null;
                int verticescount;
                var normals = TransformNormals(i);
                if (definition.Type == GeometryType.TRIANGLEMESH)
                {
                    mesh = Model.Geometry.TriangleMeshes[meshIndex];
                    // Capacity and the batch limit use the mesh's vertex count, which is the
                    // number of vertices appended below.
                    verticescount = mesh.Vertices.Length;
                }
                else
                {
                    uvmesh = Model.Geometry.TexturedTriangleMeshes[meshIndex];
                    verticescount = uvmesh.Vertices.Length;
                }

                CombinedMesh combined;
                int offset = 0;
                int curmaterial = GetRenderMaterialId(instance.EntityId, instance.SurfaceMaterialId);
                if (MatToMesh.ContainsKey(curmaterial))
                {
                    if ((MatToMesh[curmaterial].Vertices.Count + verticescount) < 65000)
                    {
                        combined = MatToMesh[curmaterial];
                        offset = MatToMesh[curmaterial].Vertices.Count;
                    }
                    else
                    {
                       lock (Locker)
                        {
                            if (Canceled)
                                return;
                            ReadyMeshes.Add(MatToMesh[curmaterial]);
                        }
                       combined = new CombinedMesh(curmaterial, verticescount);
                       MatToMesh[curmaterial] = combined;
                    }
                }
                else
                {
                    combined = new CombinedMesh(curmaterial, verticescount);
                    MatToMesh[curmaterial] = combined;
                }
                
                combined.Instances.Add(i);
                UnityEngine.Vector2 dataPos = SubObjectRenderFlags.InstanceIdToUv(i);

                if (mesh != null)
                {
                    //filling up the vertexbuffers
                    foreach (var vert in mesh.Vertices)
                    {
                        // PositionIndex selects the transformed position, and NormalIndex selects
                        // from the normals computed for this instance.
                        var vertex = TransformedVertices[i][vert.PositionIndex];
                        combined.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                        combined.Normals.Add(normals[vert.NormalIndex]);
                        combined.UV2s.Add(dataPos);
                    }

                    //inverting the triangles, otherwise they would be inverted due to the axis transform
                    for (int j = 0; j < mesh.Indices.Length; j += 3)
                    {
                        combined.Triangles.Add(offset + mesh.Indices[j]);
                        combined.Triangles.Add(offset + mesh.Indices[j + 2]);
                        combined.Triangles.Add(offset + mesh.Indices[j + 1]);
                    }
                }
                else
                {                    
                    //filling up the vertexbuffers
                    foreach (var vert in uvmesh.Vertices)
                    {
                        var vertex = TransformedVertices[i][vert.PositionUvIndex];
                        combined.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                        combined.Normals.Add(normals[vert.NormalIndex]);
                        combined.UV2s.Add(dataPos);
                        // One index selects both position and UV, so textured triangle meshes
                        // always fill UVs.
                        var uv = uvmesh.UVs[vert.PositionUvIndex];
                        combined.UVs.Add(new UnityEngine.Vector2((float)uv.X, (float)uv.Y));
                    }

                    //inverting the triangles, otherwise they would be inverted due to the axis transform
                    for (int j = 0; j < uvmesh.Indices.Length; j += 3)
                    {
                        combined.Triangles.Add(offset + uvmesh.Indices[j]);
                        combined.Triangles.Add(offset + uvmesh.Indices[j + 2]);
                        combined.Triangles.Add(offset + uvmesh.Indices[j + 1]);
                    }
                }
            }
            lock (Locker)
            {
                foreach (var curbatch in MatToMesh)
                {
                    ReadyMeshes.Add(curbatch.Value);
                }
            }
        }

        internal void ObjectCreationWorkerSweptDisk(object state)
        {
            // A swept disk instance contributes one sub-mesh per solid, and each sub-mesh is
            // batched separately, so one instance may span several batches.
            List<int> items = state as List<int>;

            TransformNeeded(items);

            lock (Locker)
            {
                if (Canceled)
                    return;
            }

            Dictionary<int, CombinedMesh> MatToMesh = new Dictionary<int, CombinedMesh>();
            for (int c = 0; c < items.Count; c++)
            {
                int i = items[c];
                var instance = Model.Geometry.Instances[i];
                var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

                // Running offsets into the instance's concatenated vertex and normal lists.
                // Example: after a first solid of 40 vertices and 40 normals, a corner with
                // VertexIndex 3 in the second solid reads entry 43.
                int curvert = 0;
                int curnorm = 0;
                int curmaterial = GetRenderMaterialId(instance.EntityId, instance.SurfaceMaterialId);
                var normals = TransformNormals(i);
                foreach (var mesh in SweptDiskSolidMeshes[(int)definition.Index])
                {
                    CombinedMesh combined;
                    int offset = 0;
                    if (MatToMesh.ContainsKey(curmaterial))
                    {
                        if ((MatToMesh[curmaterial].Vertices.Count + mesh.Corners.Count) < 65000)
                        {
                            combined = MatToMesh[curmaterial];
                            offset = MatToMesh[curmaterial].Vertices.Count;
                        }
                        else
                        {
                            lock (Locker)
                            {
                                if (Canceled)
                                    return;
                                ReadyMeshes.Add(MatToMesh[curmaterial]);
                            }
                            combined = new CombinedMesh(curmaterial, mesh.Corners.Count);
                            MatToMesh[curmaterial] = combined;
                        }
                    }
                    else
                    {
                        combined = new CombinedMesh(curmaterial, mesh.Corners.Count);
                        MatToMesh[curmaterial] = combined;
                    }

                    combined.Instances.Add(i);
                    UnityEngine.Vector2 dataPos = SubObjectRenderFlags.InstanceIdToUv(i);
                    //filling up the vertexbuffers
                    foreach (var vert in mesh.Corners)
                    {
                        var vertex = TransformedVertices[i][vert.VertexIndex + curvert];
                        combined.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                        combined.Normals.Add(normals[vert.NormalIndex + curnorm]);
                        combined.UV2s.Add(dataPos);
                    }
                    //inverting the triangles, otherwise they would be inverted due to the axis transform
                    foreach (var tri in mesh.Triangles)
                    {
                        combined.Triangles.Add(offset + tri.V0);
                        combined.Triangles.Add(offset + tri.V2);
                        combined.Triangles.Add(offset + tri.V1);
                    }

                    // Advanced by each solid's own counts, matching how TransformationWorker and
                    // TransformNormals concatenated them.
                    curvert += mesh.Vertices.Count;
                    curnorm += mesh.Normals.Count;
                }
            }
            lock (Locker)
            {
                foreach (var curbatch in MatToMesh)
                {
                    ReadyMeshes.Add(curbatch.Value);
                }
            }
        }

        //create unity object
        internal CombinedMesh CreateObject(int i)
        {
            // Builds one standalone mesh for a single instance, transforming it first if needed.
            // Unlike the workers, it has no 65000-vertex split, no UV or UV2 data, and uses the
            // raw SurfaceMaterialId. Returns null for a failed B-rep or an unsupported type.
            var instance = Model.Geometry.Instances[i];
            var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

            CombinedMesh result = null;
            if (IsFacetedBrep(definition.Type))
            {
                if (TransformedVertices[i] == null)
                {
                    List<int> items = new List<int>();
                    items.Add(i);
                    TransformationWorker(items);
                }
                int triangleMeshIndex = GetMeshIndex(definition.Type, definition.Index);
                TriangleMeshContainer mesh = TriangleMeshes[triangleMeshIndex];
                if (mesh == null)
                    return result;
                // Sized by corner count, since one vertex is emitted per corner.
                result = new CombinedMesh((int)instance.SurfaceMaterialId, mesh.Corners.Count);
                var normals = TransformNormals(i);
                foreach (var edge in mesh.Corners)
                {
                    var vertex = TransformedVertices[i][edge.VertexIndex];
                    result.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                    result.Normals.Add(normals[edge.NormalIndex]);
                }

                foreach (var tri in mesh.Triangles)
                {
                    result.Triangles.Add((int)tri.V0);
                    result.Triangles.Add((int)tri.V2);
                    result.Triangles.Add((int)tri.V1);
                }
            }
            else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
            {
                if (TransformedVertices[i] == null)
                {
                    List<int> items = new List<int>();
                    items.Add(i);
                    TransformationWorker(items);
                }
                // 1000 is only an initial capacity; the lists grow with the solids.
                result = new CombinedMesh((int)instance.SurfaceMaterialId, 1000);
                int curvert = 0;
                int curindex = 0;
                int curnorm = 0;
                var normals = TransformNormals(i);
                foreach (var mesh in SweptDiskSolidMeshes[(int)definition.Index])
                {
                    foreach (var edge in mesh.Corners)
                    {
                        var vertex = TransformedVertices[i][edge.VertexIndex + curvert];
                        result.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                        result.Normals.Add(normals[edge.NormalIndex + curnorm]);
                    }
                    foreach (var tri in mesh.Triangles)
                    {
                        // curindex is the vertex count already in result, so each solid's
                        // triangles point at that solid's own vertices.
                        result.Triangles.Add(curindex + tri.V0);
                        result.Triangles.Add(curindex + tri.V2);
                        result.Triangles.Add(curindex + tri.V1);
                    }
                    curindex = result.Vertices.Count;
                    curvert += mesh.Vertices.Count;
                    curnorm += mesh.Normals.Count;
                }
            }
            else if (definition.Type == GeometryType.TRIANGLEMESH)
            {
                if (TransformedVertices[i] == null)
                {
                    List<int> items = new List<int>();
                    items.Add(i);
                    TransformationWorker(items);
                }
                var mesh = Model.Geometry.TriangleMeshes[(int)definition.Index];
                int verticescount = mesh.Vertices.Length;
                result = new CombinedMesh((int)instance.SurfaceMaterialId, verticescount);
                var normals = TransformNormals(i);
                foreach (var vert in mesh.Vertices)
                {
                    var vertex = TransformedVertices[i][vert.PositionIndex];
                    result.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                    result.Normals.Add(normals[vert.NormalIndex]);
                }

                for (int j = 0; j < mesh.Indices.Length; j += 3)
                {
                    result.Triangles.Add((int)mesh.Indices[j]);
                    result.Triangles.Add((int)mesh.Indices[j + 2]);
                    result.Triangles.Add((int)mesh.Indices[j + 1]);
                }
            }
            else if (definition.Type == GeometryType.TEXTUREDTRIANGLEMESH)
            {
                if (TransformedVertices[i] == null)
                {
                    List<int> items = new List<int>();
                    items.Add(i);
                    TransformationWorker(items);
                }
                var mesh = Model.Geometry.TexturedTriangleMeshes[(int)definition.Index];
                int verticescount = mesh.Vertices.Length;
                result = new CombinedMesh((int)instance.SurfaceMaterialId, verticescount);
                var normals = TransformNormals(i);
                foreach (var vert in mesh.Vertices)
                {
                    var vertex = TransformedVertices[i][vert.PositionUvIndex];
                    result.Vertices.Add(new UnityEngine.Vector3(vertex.x, vertex.z, vertex.y));
                    result.Normals.Add(normals[vert.NormalIndex]);
                }

                for (int j = 0; j < mesh.Indices.Length; j += 3)
                {
                    result.Triangles.Add((int)mesh.Indices[j]);
                    result.Triangles.Add((int)mesh.Indices[j + 2]);
                    result.Triangles.Add((int)mesh.Indices[j + 1]);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps instances to the distinct mesh indices that still need triangulation: unified
        /// indices for B-reps and container indices for swept disks. Indices already triangulated
        /// or already listed are skipped.
        /// </summary>
        internal void GetBrepIndices(IList<int> instances, out List<int> breps, out List<int> sweptDiskSolids)
        {
            breps = new List<int>();
            sweptDiskSolids = new List<int>();
            var BrepDict = new Dictionary<int, bool>();
            var SweptDiskDict = new Dictionary<int, bool>();
            foreach (int i in instances)
            {
                var instance = Model.Geometry.Instances[i];
                var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];
                if (IsFacetedBrep(definition.Type))
                {
                    int triangleMeshIndex = GetMeshIndex(definition.Type, definition.Index);
                    if (!BrepDict.ContainsKey(triangleMeshIndex) && TriangleMeshes[triangleMeshIndex] == null)
                    {
                        breps.Add(triangleMeshIndex);
                        BrepDict.Add(triangleMeshIndex, true);
                    }
                }
                else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
                {
                    int sweptIndex = (int)definition.Index;
                    if (!SweptDiskDict.ContainsKey(sweptIndex) && SweptDiskSolidMeshes[sweptIndex] == null)
                    {
                        sweptDiskSolids.Add(sweptIndex);
                        SweptDiskDict.Add(sweptIndex, true);
                    }
                }
            }
        }

        /// <summary>
        /// Routes instances to the three creation workers by geometry type, dropping ignored
        /// instances and any other type.
        /// </summary>
        internal void SortInstancesBasedOnType(IList<int> instances, out List<int> breps, out List<int> sweptDiskSolids, out List<int> triangleMeshes)
        {
            breps = new List<int>();
            sweptDiskSolids = new List<int>();
            triangleMeshes = new List<int>();
            foreach (int i in instances)
            {
                if (IsIgnoredInstance(i))
                    continue;
                var instance = Model.Geometry.Instances[i];
                var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

                if (IsFacetedBrep(definition.Type))
                {
                    breps.Add(i);
                }
                else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
                {
                    sweptDiskSolids.Add(i);
                }
                else if (definition.Type == GeometryType.TRIANGLEMESH || definition.Type == GeometryType.TEXTUREDTRIANGLEMESH)
                {
                    triangleMeshes.Add(i);
                }
            }
        }

        /// <summary>
        /// Estimates the triangle count without triangulating; ignored instances count as 0.
        /// Double-sided materials count twice when supportdouble is set, so 120 triangles become
        /// 240.
        /// </summary>
        internal int GetTriangleCount(int id, bool supportdouble)
        {
            if (IsIgnoredInstance(id))
                return 0;

            var instance = Model.Geometry.Instances[id];
            var definition = Model.Geometry.Definitions[(int)instance.DefinitionId];

            int triangleCount = 0;
            if (IsFacetedBrep(definition.Type))
            {
                int triangleMeshIndex = GetMeshIndex(definition.Type, definition.Index);
                triangleCount = GetBRepTriangleCountFast(triangleMeshIndex);
            }
            else if (definition.Type == GeometryType.SWEPTDISKSOLIDS)
            {
                triangleCount = GetSweptDiskTriangleCountFast((int)definition.Index);
            }
            else if (definition.Type == GeometryType.TRIANGLEMESH)
            {
                triangleCount = Model.Geometry.TriangleMeshes[(int)definition.Index].Indices.Length / 3;
            }
            else if (definition.Type == GeometryType.TEXTUREDTRIANGLEMESH)
            {
                triangleCount = Model.Geometry.TexturedTriangleMeshes[(int)definition.Index].Indices.Length / 3;
            }
            if ((int)instance.SurfaceMaterialId >= 0 && Model.Geometry.SurfaceMaterials.Materials[(int)instance.SurfaceMaterialId].Sidedness == Sidedness.DoubleSided && supportdouble)
                return triangleCount * 2;
            return triangleCount;
        }

        internal int GetRenderMaterialId(uint entityId, uint materialId)
        {
            // Batches are keyed by the surface material id alone; the entity id plays no part.
            return (int)materialId;
        }

        /// <summary>
        /// Orders instances by squared distance from point to their first cached vertex, leaving
        /// out instances not yet transformed. DoubleComparer lets equal distances coexist as keys.
        /// </summary>
        internal void Sort(ICollection<int> items, Vector3 point, out SortedList<double, int> sorted)
        {
            sorted = new SortedList<double, int>(items.Count, new DoubleComparer());
            foreach (int i in items)
            {
                if (TransformedVertices[i] == null)
                    continue;
                // The cached vertex is in model axis order with OffsetVector included, so point
                // must be given in that same space.
                Vector3 v = new Vector3(TransformedVertices[i][0].x, TransformedVertices[i][0].y, TransformedVertices[i][0].z);
                var d = (point - v).SquaredLength;
                sorted.Add(d, i);
            }
        }

        internal bool IsSmallInstance(int id)
        {
            // Built on the first call from BoundingBoxLimit and SmallTypes; later changes to
            // either are not picked up.
            if (SmallObjects == null)
            {
                SmallObjects = new Dictionary<int, bool>();
                for (int i = 0; i < Model.Geometry.Instances.Count; i++)
                {
                    string typename = Model.Entities.EntityInformations[(int)Model.Geometry.Instances[i].EntityId].ClassName;
                    // Uses the definition's box, so every instance of one definition gets the same
                    // size result unless its class is in SmallTypes.
                    if (Model.Geometry.Definitions[(int)Model.Geometry.Instances[i].DefinitionId].BoundingBox.Extents.SquaredLength < BoundingBoxLimit || SmallTypes.ContainsKey(typename))
                        SmallObjects.Add(i, true);
                }
            }
            return SmallObjects.ContainsKey(id);
        }

        internal bool IsIgnoredInstance(int id)
        {            
            if (IgnoredIds.ContainsKey(id))
                return true;
            return false;
        }

        /// <summary>
        /// Maps a B-rep type and its per-list index to the unified index. Example: with 10 plain
        /// and 5 with-normals B-reps, with-normals index 2 maps to 12 and textured index 0 maps to
        /// 15.
        /// </summary>
        private int GetMeshIndex(GeometryType type, uint index)
        {
            switch (type)
            {
                case GeometryType.FACETEDBREPWITHNORMALS://FacetedBrepWithNormals

                    return (int)index + Model.Geometry.FacetedBReps.Count;

                case GeometryType.FACETEDBREP://FacetedBrep

                    return (int)index;
                    
                // Any other type, textured B-reps included, is placed after the two preceding
                // lists.
                default:

                    return (int)index + Model.Geometry.FacetedBReps.Count + Model.Geometry.FacetedBRepsWithNormal.Count;
            }
        }

        /// <summary>
        /// All three B-rep variants share TriangleMeshes and the same triangulation path.
        /// </summary>
        internal bool IsFacetedBrep(GeometryType type)
        {
            switch (type)
            {
                case GeometryType.FACETEDBREP:
                case GeometryType.FACETEDBREPWITHNORMALS:
                case GeometryType.FACETEDBREPWITHTEXTURE:

                    return true;

                default:

                    return false;
            }
        }

        /// <summary>
        /// Never returns 0, so SortedList never treats two keys as equal and Add accepts duplicate
        /// distances; as a result, ContainsKey and IndexOfKey can't find a key either.
        /// </summary>
        internal class DoubleComparer : IComparer<double>
        {
            public int Compare(double x, double y)
            {
                if (x < y)
                    return -1;
                return 1;
            }
        }
    }
}
