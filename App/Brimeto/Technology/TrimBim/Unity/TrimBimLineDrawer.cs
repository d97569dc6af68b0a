/*
 * Turns a model's line geometry into Unity line meshes and picks line instances along a ray; the
 * line geometry is graphics-container segments and arcs plus tessellated alignment curves. The
 * constructor tessellates each alignment curve once, decides whether there is anything to draw,
 * and builds the ignore list. Drawing runs in two phases. BeginLinesToUnityObjects queues a worker
 * that batches vertices per surface material and passes finished batches through ReadyMeshes under
 * Locker. The caller then calls ContinueLinesToUnityObjects repeatedly on Unity's main thread
 * until it returns false. Pick splits ids into at most four jobs on PickerPool, whose results come
 * back through PickerHits.
 */
using Tekla.Common.Geometry;
using System.Collections.Generic;
using System;
using Brimeto.Technology.TrimBim.Alignment;
using Brimeto.Technology.TrimBim.Tools;
using System.Collections.Concurrent;

using System.Threading;
using Vector3 = Tekla.Common.Geometry.Vector3;
using Quaternion = Tekla.Common.Geometry.Quaternion;
using Vector2 = Tekla.Common.Geometry.Vector2;

namespace Brimeto.Technology.TrimBim.Unity
{
    public class TrimBimLineDrawer
    {
        /// <summary>
        /// Source of instances, definitions, placements, layers and surface materials; every
        /// instance id used below is an index into Model.Geometry.Instances.
        /// </summary>
        private IModel Model;

        /// <summary>
        /// Added in double precision to each transformed point before the cast to float; workers
        /// read it while they run, so set it before Begin or Pick.
        /// </summary>
        private Vector3 OffsetVector;



        /// <summary>
        /// Created anew by each BeginLinesToUnityObjects call and disposed by
        /// ContinueLinesToUnityObjects once its work completes.
        /// </summary>
        SimpleThreadPool Pool = null;
        /// <summary>
        /// Lives as long as the drawer and is disposed only by Destroy(), after which Pick cannot
        /// be used.
        /// </summary>
        private readonly SimpleThreadPool PickerPool;
        /// <summary>
        /// Guards ReadyMeshes while the worker thread fills it and the main thread drains it.
        /// </summary>
        private readonly object Locker = new object();
        /// <summary>
        /// Shared by all pick workers; Pick empties it after each call, so Pick calls must not
        /// overlap.
        /// </summary>
        private ConcurrentBag<RaycastHit> PickerHits;

        /// <summary>
        /// One entry per alignment curve, in the order of Model.Geometry.AlignmentCurves, so an SD
        /// definition's Index selects its tessellation.
        /// </summary>
        private readonly AlignmentTessellator[] Tessellator;
        /// <summary>
        /// Instance indices to skip when drawing or reporting drawable instances; only the keys are
        /// used.
        /// </summary>
        private readonly Dictionary<int, bool> IgnoredIds = new Dictionary<int, bool>();
        /// <summary>
        /// Largest angle one chord may span when TesselateArc approximates an arc.
        /// </summary>
        private Angle TessAngle = Angle.FromDegrees(20);
        /// <summary>
        /// Batches the worker has finished, waiting to become GameObjects on the main thread.
        /// </summary>
        private List<CombinedMesh> ReadyMeshes;
        

        private LoadStage Stage;
        private readonly bool HasData;
        /// <summary>
        /// One slot per surface material; CreateUnityMaterial fills each slot the first time it is
        /// needed, and an unused slot stays null.
        /// </summary>
        private UnityEngine.Material[] Materials;
        private UnityEngine.Material BaseMaterial;
        private UnityEngine.Material TransparentBaseMaterial;

        public TrimBimLineDrawer(IModel model)
        {
            Model = model;
            HasData = false;
            ReadyMeshes = new List<CombinedMesh>();
            Materials = new UnityEngine.Material[model.Geometry.SurfaceMaterials.Materials.Count];


            // Counts segments, arcs and alignment line segments rather than real vertices; the
            // total only decides HasData.
            int VertexCount = 0;

            PickerPool = new SimpleThreadPool(4, 4);
            PickerHits = new ConcurrentBag<RaycastHit>();


            foreach (GraphicsContainer gc in Model.Geometry.GraphicsContainers)
            {
                VertexCount += (gc.Segments.Count + gc.Arcs.Count);
            }

            Tessellator = new AlignmentTessellator[Model.Geometry.AlignmentCurves.Count];

            int i = 0;
            foreach (AlignmentCurve crv in Model.Geometry.AlignmentCurves)
            {
                // The tessellations are built once here and reused by every drawing, Create and
                // Pick call.
                Tessellator[i] = new AlignmentTessellator(0.1);
                Tessellator[i].Build(Model.Geometry.AlignmentCurves[i]);
                VertexCount += Tessellator[i].LineSegments.Count;
                i++;
            }

            // With no line data HasData stays false and the ignore list stays empty;
            // IsInstanceDrawn then returns false for every id.
            if (VertexCount > 0)
            {
                HasData = true;

                Dictionary<string, bool> ignoredTypes = new Dictionary<string, bool>() { { "IFCSPACE", true } };
                FillIgnoredList(ignoredTypes);
            }
        }


        /// <summary>
        /// Marks an instance as ignored when its entity class name is a key in ignoredTypes or its
        /// layer is named "Ifc cut errors". Keys are instance indices; Dictionary.Add throws on a
        /// repeated key, so this runs once, from the constructor.
        /// </summary>
        void FillIgnoredList(Dictionary<string, bool> ignoredTypes)
        {
            for (int i = 0; i < Model.Geometry.Instances.Count; i++)
            {
                GeometryInstance GInstance = Model.Geometry.Instances[i];
                string className = Model.Entities.EntityInformations[(int)GInstance.EntityId].ClassName;
                string layer = Model.Geometry.Layers[(int)GInstance.LayerId];
                if (ignoredTypes.ContainsKey(className))
                    IgnoredIds.Add(i, true);
                else if (layer == "Ifc cut errors")
                    IgnoredIds.Add(i,true);
            }

        }

        bool IsIgnoredInstance(int id)
        {
            if (IgnoredIds.ContainsKey(id))
                return true;
            return false;
        }


        /// <summary>
        /// Releases each created material and its main texture and disposes the picker pool.
        /// GameObjects made earlier are not touched; release them with the other Destroy overloads.
        /// </summary>
        public void Destroy()
        {
            ReadyMeshes = null;
            
            foreach (UnityEngine.Material mat in Materials)
            {
                if (mat != null)
                {
                    if (mat.mainTexture != null) UnityEngine.GameObject.Destroy(mat.mainTexture);
                    UnityEngine.GameObject.Destroy(mat);
                }
            }
            Materials = null;

            PickerPool.Dispose();
        }

        public void SetModelOffset(Vector3 offset)
        {
            OffsetVector = offset;
        }

        public bool CanRender()
        {
            return HasData;
        }

        /// <summary>
        /// Destroys each object's shared mesh before the object itself, because the mesh created
        /// for it is a separate asset and destroying the GameObject does not free it. Every object
        /// must carry a MeshFilter.
        /// </summary>
        public void Destroy(IList<UnityEngine.GameObject> objects)
        {
            foreach (UnityEngine.GameObject go in objects)
            {
                UnityEngine.GameObject.Destroy(go.GetComponent<UnityEngine.MeshFilter>().sharedMesh);
                UnityEngine.GameObject.Destroy(go);
            }
        }

        public void Destroy(UnityEngine.GameObject o)
        {
            UnityEngine.GameObject.Destroy(o.GetComponent<UnityEngine.MeshFilter>().sharedMesh);
            UnityEngine.GameObject.Destroy(o);
        }

        /// <summary>
        /// Both materials must be set before drawing, because CreateUnityMaterial clones them and
        /// instances without a surface material use basematerial directly. With null ids every
        /// supported instance is drawn. Otherwise only the given ids of GC or SD type that are not
        /// ignored are drawn. The whole list goes to the worker as one work item.
        /// </summary>
        public void BeginLinesToUnityObjects(List<int> ids, UnityEngine.Material basematerial, UnityEngine.Material transparentMaterial)
        {
            BaseMaterial = basematerial;
            TransparentBaseMaterial = transparentMaterial;
            Pool = new SimpleThreadPool(0, 1);
            Action<object> streamWorker = LineDrawerWorker;
            List<int> InstancesToProcess = new List<int>();

            if (ids != null)
            {
                foreach (int id in ids)
                {
                    GeometryInstance GInstance = Model.Geometry.Instances[id];
                    GeometryDefinition GDefinition = Model.Geometry.Definitions[(int)GInstance.DefinitionId];
                    if (GDefinition.Type == GeometryType.GC || GDefinition.Type == GeometryType.SD)
                    {
                        if (!IsIgnoredInstance(id))
                            InstancesToProcess.Add(id);
                    }
                }
            }
            else
            {
                InstancesToProcess = GetSupportedInstaces();
            }
            Pool.Execute(streamWorker, InstancesToProcess);
            Stage = LoadStage.STAGE_1;
        }

        /// <summary>
        /// Call once per frame until it returns false. While the worker runs, each call turns the
        /// batches ready so far into objects and reports 50. The first call after completion
        /// disposes the pool and moves to STAGE_2 without drawing. The next call draws the last
        /// batches and reports 75, and the call after that returns false with 100. A load therefore
        /// yields at least three true results before false.
        /// </summary>
        public bool ContinueLinesToUnityObjects(ICollection<UnityEngine.GameObject> objects, ref int progress)
        {
            if (Stage == LoadStage.STAGE_1)
            {
                // Acts as an if: the body always returns, so one call flushes at most once.
                while (!Pool.IsCompleted())
                {

                    lock (Locker)
                    {
                        foreach (CombinedMesh mesh in ReadyMeshes)
                        {
                            CreateUnityMaterial(mesh.Material);
                            // A negative material index means the instance has no surface
                            // material, so the base material is used as is.
                            CreateObject(mesh, objects, mesh.Material < 0 ? BaseMaterial : Materials[mesh.Material]);
                        }
                        ReadyMeshes.Clear();
                        progress = 50;
                    }
                    return true;
                }
                Pool.Dispose();

                Stage = LoadStage.STAGE_2;
                return true;
            }
            else if (Stage == LoadStage.STAGE_2)
            {
                // Reads ReadyMeshes without the lock, relying on the worker having finished and
                // appended its final batches before the pool reported completion.
                foreach (CombinedMesh mesh in ReadyMeshes)
                {
                    CreateUnityMaterial(mesh.Material);
                    CreateObject(mesh, objects, mesh.Material < 0 ? BaseMaterial : Materials[mesh.Material]);
                }
                Stage = LoadStage.STAGE_3;
                progress = 75;
                ReadyMeshes.Clear();
                return true;
            }
            progress = 100;
            return false;
        }

        /// <summary>
        /// Uses the same test as GetSupportedInstaces, but answers false for every id when the
        /// model has no line data.
        /// </summary>
        public bool IsInstanceDrawn(int id)
        {
            if (!HasData) return false;
            GeometryInstance GInstance = Model.Geometry.Instances[id];
            GeometryDefinition GDefinition = Model.Geometry.Definitions[(int)GInstance.DefinitionId];

            if (GDefinition.Type == GeometryType.GC || GDefinition.Type == GeometryType.SD)
            {
                if (!IsIgnoredInstance(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns, in ascending order, the indices of all instances whose definition is a graphics
        /// container or an alignment (SD) and that are not ignored.
        /// </summary>
        public List<int> GetSupportedInstaces()
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < Model.Geometry.Instances.Count; i++)
            {
                GeometryInstance GInstance = Model.Geometry.Instances[i];
                GeometryDefinition GDefinition = Model.Geometry.Definitions[(int)GInstance.DefinitionId];
                if (GDefinition.Type == GeometryType.GC || GDefinition.Type == GeometryType.SD)
                {
                    if (!IsIgnoredInstance(i))
                        ids.Add(i);
                }
            }
            return ids;
        }

        /// <summary>
        /// Builds a separate, inactive, unbatched object for one instance with the caller's
        /// material, for example to highlight a selection. It is not added to any collection; the
        /// caller owns it and should free it with Destroy(o). The id must name a GC or SD instance.
        /// </summary>
        public UnityEngine.GameObject Create(int id, UnityEngine.Material mat)
        {

            CombinedMesh mesh = CreateObject(id);

            UnityEngine.GameObject nObject = new UnityEngine.GameObject("Selection line object");
            nObject.SetActive(false);
            UnityEngine.MeshFilter filter = nObject.AddComponent<UnityEngine.MeshFilter>();
            UnityEngine.MeshRenderer renderer = nObject.AddComponent<UnityEngine.MeshRenderer>();
            renderer.sharedMaterial = mat;
            UnityEngine.Mesh unityMesh = new UnityEngine.Mesh();
            unityMesh.vertices = mesh.Vertices.ToArray();
            unityMesh.SetIndices(mesh.Lines.ToArray(), UnityEngine.MeshTopology.Lines, 0);
            nObject.GetComponent<UnityEngine.MeshFilter>().sharedMesh = unityMesh;
            return nObject;
        }

        public RaycastHit Pick(List<int> items, Ray3 ray, double tolerance)
        {
            // Starts with id -1 and the largest distance, so a result with InstanceID -1 means
            // nothing came within tolerance; an empty list returns this result.
            RaycastHit nearestHit = new RaycastHit(-1, double.MaxValue);
            Tuple<List<int>, Ray3, double> pickJob = null;
            // Small lists go to the pool as one job, using the caller's list itself.
            if (items.Count < 10)
            {
                pickJob = Tuple.Create(items, ray, tolerance);
                PickerPool.Execute(PickObjectWorker, pickJob);
            }
            else
            {
                // Splits into chunks of ceil(n/4) ids, which gives at most four jobs. For n = 10
                // the bucket is 3, so the chunks hold 3, 3, 3 and 1 ids.
                int bucket = (int)Math.Ceiling(items.Count / 4.0);
                int cnt = 0;
                foreach (int id in items)
                {
                    if (cnt % bucket == 0)
                    {
                        if (pickJob != null)
                            PickerPool.Execute(PickObjectWorker, pickJob);
                        pickJob = Tuple.Create(new List<int>(bucket), ray, tolerance);
                    }
                    pickJob.Item1.Add(id);
                    cnt++;
                }
                PickerPool.Execute(PickObjectWorker, pickJob);
            }
            

            while (!PickerPool.IsCompleted()) Thread.Yield();
            
            // Each worker posts at most one hit per instance, its nearest segment; the closest of
            // all of these wins.
            while (PickerHits.TryTake(out RaycastHit hit))
            {
                if (hit.Distance < nearestHit.Distance)
                {
                    nearestHit = hit;
                }
            }

            return nearestHit;
        }

        /// <summary>
        /// Picking works in model coordinates plus OffsetVector without the Y/Z swap used for
        /// drawing, so the ray must be given in the same space. For each instance, every segment
        /// under the tolerance and closer than the best so far updates the hit. Only instances with
        /// such a segment are posted, and their Triangle stays unset.
        /// </summary>
        private void PickObjectWorker(object state)
        {
            Tuple<List<int>, Ray3, double> ctx = state as Tuple<List<int>, Ray3, double>;
            foreach (int id in ctx.Item1)
            {
                RaycastHit hit = new RaycastHit(id, double.MaxValue);
                GeometryInstance GInstance = Model.Geometry.Instances[id];
                GeometryDefinition GDefinition = Model.Geometry.Definitions[(int)GInstance.DefinitionId];

                AffineTransform3 placement = Model.Entities.EntityInformations[(int)GInstance.EntityId].GlobalPlacement;
                AffineTransform3 lp = Model.Geometry.LocalPlacements[(int)GInstance.LocalPlacementId];

                // The entity's global placement is combined with the instance's local placement,
                // exactly as in drawing, so picks match the drawn lines.
                AffineTransform3 transform = placement.Transform(lp);


                if (GDefinition.Type == GeometryType.GC)
                {
                    GraphicsContainer pickGc = Model.Geometry.GraphicsContainers[(int)GDefinition.Index];
                    List<Segment3> pickLines = new List<Segment3>(pickGc.Segments);
                    foreach (Arc3 arc in pickGc.Arcs)
                    {
                        // Arcs are tessellated with the same angle as for drawing, so the pick
                        // tests the chords that are actually drawn.
                        pickLines.AddRange(TesselateArc(arc, TessAngle));
                    }
                    foreach (Segment3 line in pickLines)
                    {
                        Vector3 start = Transform3ExtensionMethods.Transform(transform, line.PositiveEnd) + OffsetVector;
                        Vector3 end = Transform3ExtensionMethods.Transform(transform, line.NegativeEnd) + OffsetVector;

                        Segment3 l = new Segment3(end, start);

                        double distance = DistanceSegment3.DistanceTo(l, ctx.Item2);
                        if (distance < ctx.Item3 && distance < hit.Distance)
                        {
                            hit.HitPoint = DistanceSegment3.ClosestPointTo(l, ctx.Item2);
                            hit.Distance = distance;
                        }
                    }
                }
                else if (GDefinition.Type == GeometryType.SD)
                {
                    foreach (AlignmentTessellator.LineSegment line in Tessellator[(int)GDefinition.Index].LineSegments)
                    {
                        Vector3 start = Transform3ExtensionMethods.Transform(transform, line.StartPosition) + OffsetVector;
                        Vector3 end = Transform3ExtensionMethods.Transform(transform, line.EndPosition) + OffsetVector;

                        Segment3 l = new Segment3(end, start);

                        double distance = DistanceSegment3.DistanceTo(l, ctx.Item2);
                        if (distance < ctx.Item3 && distance < hit.Distance)
                        {
                            hit.HitPoint = DistanceSegment3.ClosestPointTo(l, ctx.Item2);
                            hit.Distance = distance;
                        }

                    }
                }

                if (hit.Distance < double.MaxValue)
                {
                    PickerHits.Add(hit);
                }
            }
        }

        /// <summary>
        /// Creates the Unity material for a surface material the first time it is used and does
        /// nothing for negative indices or existing slots. Colors with alpha 255 clone the opaque
        /// base material; any other alpha clones the transparent one. Color bytes are scaled to
        /// 0..1: an alpha of 128, for example, gives about 0.502. This calls the Unity API, so it
        /// runs only from the main-thread Continue path.
        /// </summary>
        private void CreateUnityMaterial(int i)
        {
            if (i < 0 || Materials[i] != null) return;
            SurfaceMaterial mtl = Model.Geometry.SurfaceMaterials.Materials[i];
            UnityEngine.Material n;
            if (mtl.Color.A == 255)
            {
                n = new UnityEngine.Material(BaseMaterial);
            }
            else
            {
                n = new UnityEngine.Material(TransparentBaseMaterial);
            }
            n.EnableKeyword("_USEMAINCOLOR_ON");
            n.color = new UnityEngine.Color(mtl.Color.R / 255.0f, mtl.Color.G / 255.0f, mtl.Color.B / 255.0f, mtl.Color.A / 255.0f);

            Materials[i] = n;

        }

        /// <summary>
        /// Runs on the pool thread and keeps one open batch per SurfaceMaterialId. Each segment
        /// adds two fresh vertices and one index pair, and vertices are not shared between
        /// segments. Batches are released to ReadyMeshes under Locker when full and at the end, so
        /// before completion the main thread only ever sees full batches.
        /// </summary>
        private void LineDrawerWorker(object state)
        {


            List<int> instances = (List<int>)state;

            Dictionary<int, CombinedMesh> batches = new Dictionary<int, CombinedMesh>();

            foreach (int id in instances)
            {
                GeometryInstance GInstance = Model.Geometry.Instances[id];
                GeometryDefinition GDefinition = Model.Geometry.Definitions[(int)GInstance.DefinitionId];
                AffineTransform3 placement = Model.Entities.EntityInformations[(int)GInstance.EntityId].GlobalPlacement;
                AffineTransform3 lp = Model.Geometry.LocalPlacements[(int)GInstance.LocalPlacementId];

                AffineTransform3 transform = placement.Transform(lp);

                GraphicsContainer gc = null;
                List<Segment3> tessalatedCurves = new List<Segment3>();

                int VertCount = 0;
                if (GDefinition.Type == GeometryType.SD)
                {
                    // SD definitions use the prebuilt alignment tessellation; every other type is
                    // treated as a graphics container, which holds because callers pass only GC
                    // and SD instances.
                    VertCount = Tessellator[(int)GDefinition.Index].LineSegments.Count * 2;
                    
                }
                else
                {

                    gc = Model.Geometry.GraphicsContainers[(int)GDefinition.Index];
                    VertCount = gc.Segments.Count * 2;

                    foreach (Arc3 arc in gc.Arcs)
                    {
                        tessalatedCurves.AddRange(TesselateArc(arc, TessAngle));
                    }
                    VertCount += tessalatedCurves.Count * 2;
                }

                int VertIndex = 0;


                CombinedMesh mesh;
                if (batches.ContainsKey((int)GInstance.SurfaceMaterialId))
                {
                    // Keeps each batch below 65000 vertices, within the 65535 limit of Unity's
                    // default 16-bit index format. For example, a batch holding 64000 vertices
                    // plus an instance needing 1200 gives 65200, so the batch is released and a
                    // new one is started. An instance larger than the cap still goes whole into
                    // its own new batch.
                    if (batches[(int)GInstance.SurfaceMaterialId].Vertices.Count + VertCount < 65000)
                    {
                        mesh = batches[(int)GInstance.SurfaceMaterialId];
                        // Appended indices start at the batch's current vertex count so they
                        // address the combined vertex list; a new batch starts at 0.
                        VertIndex = batches[(int)GInstance.SurfaceMaterialId].Vertices.Count;
                    }
                    else
                    {
                        lock (Locker)
                        {
                            ReadyMeshes.Add(batches[(int)GInstance.SurfaceMaterialId]);
                        }
                        mesh = new CombinedMesh((int)GInstance.SurfaceMaterialId, VertCount);
                        batches[(int)GInstance.SurfaceMaterialId] = mesh;
                    }
                }
                else
                {
                    mesh = new CombinedMesh((int)GInstance.SurfaceMaterialId, VertCount);
                    batches[(int)GInstance.SurfaceMaterialId] = mesh;
                }

                
                mesh.Instances.Add(id);
                
                if (gc != null)
                {
                    foreach (Segment3 line in gc.Segments)
                    {
                        Vector3 start = Transform3ExtensionMethods.Transform(transform, line.PositiveEnd) + OffsetVector;
                        // Swaps Y and Z so the model's Z ends up in Unity's Y, Unity's up axis.
                        mesh.Vertices.Add(new UnityEngine.Vector3((float)start.X, (float)start.Z, (float)start.Y));
                        Vector3 end = Transform3ExtensionMethods.Transform(transform, line.NegativeEnd) + OffsetVector;
                        mesh.Vertices.Add(new UnityEngine.Vector3((float)end.X, (float)end.Z, (float)end.Y));
                        mesh.Lines.Add(VertIndex++);
                        mesh.Lines.Add(VertIndex++);
                    }

                    foreach (Segment3 line in tessalatedCurves)
                    {
                        Vector3 start = Transform3ExtensionMethods.Transform(transform, line.PositiveEnd) + OffsetVector;
                        mesh.Vertices.Add(new UnityEngine.Vector3((float)start.X, (float)start.Z, (float)start.Y));
                        Vector3 end = Transform3ExtensionMethods.Transform(transform, line.NegativeEnd) + OffsetVector;
                        mesh.Vertices.Add(new UnityEngine.Vector3((float)end.X, (float)end.Z, (float)end.Y));
                        mesh.Lines.Add(VertIndex++);
                        mesh.Lines.Add(VertIndex++);
                    }
                }
                else
                {
                    foreach (AlignmentTessellator.LineSegment line in Tessellator[(int)GDefinition.Index].LineSegments)
                    {
                        Vector3 start = Transform3ExtensionMethods.Transform(transform, line.StartPosition) + OffsetVector;
                        mesh.Vertices.Add(new UnityEngine.Vector3((float)start.X, (float)start.Z, (float)start.Y));

                        Vector3 end = Transform3ExtensionMethods.Transform(transform, line.EndPosition) + OffsetVector;
                        mesh.Vertices.Add(new UnityEngine.Vector3((float)end.X, (float)end.Z, (float)end.Y));

                        mesh.Lines.Add(VertIndex++);
                        mesh.Lines.Add(VertIndex++);
                    }

                }
            }
            
            // Releases every batch still open, including partly filled ones.
            lock (Locker)
            {
                foreach (KeyValuePair<int, CombinedMesh> pair in batches)
                {
                    ReadyMeshes.Add(pair.Value);
                }
            }
        }

        
        /// <summary>
        /// Builds a CombinedMesh for a single instance, with indices starting at 0, using the same
        /// transform, arc tessellation and axis swap as the worker. Returns null for definitions
        /// that are neither GC nor SD.
        /// </summary>
        private CombinedMesh CreateObject(int obj)
        {
            GeometryInstance GInstance = Model.Geometry.Instances[obj];
            GeometryDefinition GDefinition = Model.Geometry.Definitions[(int)GInstance.DefinitionId];
            AffineTransform3 placement = Model.Entities.EntityInformations[(int)GInstance.EntityId].GlobalPlacement;
            AffineTransform3 lp = Model.Geometry.LocalPlacements[(int)GInstance.LocalPlacementId];

            AffineTransform3 transform = placement.Transform(lp);

            CombinedMesh n = null;
            if (GDefinition.Type == GeometryType.GC)
            {

                GraphicsContainer gc = Model.Geometry.GraphicsContainers[(int)GDefinition.Index];

                List<Segment3> tessalatedCurves = new List<Segment3>();
                int VertCount = gc.Segments.Count * 2;
                
                foreach (Arc3 arc in gc.Arcs)
                {
                    tessalatedCurves.AddRange(TesselateArc(arc, TessAngle));
                }
                VertCount += tessalatedCurves.Count * 2;

                n = new CombinedMesh((int)GInstance.SurfaceMaterialId, VertCount);
                n.Instances.Add(obj);
                int i = 0;
                foreach (Segment3 line in gc.Segments)
                {
                    Vector3 start = Transform3ExtensionMethods.Transform(transform, line.PositiveEnd) + OffsetVector;
                    n.Vertices.Add(new UnityEngine.Vector3((float)start.X, (float)start.Z, (float)start.Y));
                    Vector3 end = Transform3ExtensionMethods.Transform(transform, line.NegativeEnd) + OffsetVector;
                    n.Vertices.Add(new UnityEngine.Vector3((float)end.X, (float)end.Z, (float)end.Y));
                    n.Lines.Add(i++);
                    n.Lines.Add(i++);
                }

                foreach (Segment3 line in tessalatedCurves)
                {
                    Vector3 start = Transform3ExtensionMethods.Transform(transform, line.PositiveEnd) + OffsetVector;
                    n.Vertices.Add(new UnityEngine.Vector3((float)start.X, (float)start.Z, (float)start.Y));
                    Vector3 end = Transform3ExtensionMethods.Transform(transform, line.NegativeEnd) + OffsetVector;
                    n.Vertices.Add(new UnityEngine.Vector3((float)end.X, (float)end.Z, (float)end.Y));
                    n.Lines.Add(i++);
                    n.Lines.Add(i++);
                }
            }
            else if (GDefinition.Type == GeometryType.SD)
            {
                n = new CombinedMesh((int)GInstance.SurfaceMaterialId, Tessellator[(int)GDefinition.Index].LineSegments.Count);
                n.Instances.Add(obj);
                int i = 0;

                foreach (AlignmentTessellator.LineSegment line in Tessellator[(int)GDefinition.Index].LineSegments)
                {
                    Vector3 start = Transform3ExtensionMethods.Transform(transform, line.StartPosition) + OffsetVector;
                    n.Vertices.Add(new UnityEngine.Vector3((float)start.X, (float)start.Z, (float)start.Y));
                    Vector3 end = Transform3ExtensionMethods.Transform(transform, line.EndPosition) + OffsetVector;
                    n.Vertices.Add(new UnityEngine.Vector3((float)end.X, (float)end.Z, (float)end.Y));
                    n.Lines.Add(i++);
                    n.Lines.Add(i++);
                }
            }
            return n;
        }
        /// <summary>
        /// Splits an arc into floor(|delta/step|)+1 equal chords, so each chord spans less than
        /// tessellationAngle and there is always at least one. For example, 90° with 20° gives 5
        /// chords of 18°, and 40° gives 3 chords of about 13.3°. The step keeps the sign of
        /// DeltaAngle, and neighboring chords share their end points.
        /// </summary>
        private IList<Segment3> TesselateArc(Arc3 arc, Angle tessellationAngle)
        {
            int numberOfSegments = (int)Math.Floor(Math.Abs(arc.DeltaAngle / tessellationAngle)) + 1;
            Angle stepAngle = arc.DeltaAngle / numberOfSegments;
            List<Segment3> lines = new List<Segment3>(numberOfSegments);

            for (int i = 0; i < numberOfSegments; i++)
            {
                Angle startAngle = i * stepAngle;
                Angle endAngle = startAngle + stepAngle;
                Segment3 tempLine = new Segment3(arc.GetEdgePoint(startAngle), arc.GetEdgePoint(endAngle));
                lines.Add(tempLine);
            }
            return lines;
        }

        /// <summary>
        /// Makes an inactive object with a line-topology mesh, where each index pair in Lines is
        /// one segment, and adds it to the caller's collection; activating it is up to the caller.
        /// </summary>
        private void CreateObject(CombinedMesh mesh, ICollection<UnityEngine.GameObject> objects, UnityEngine.Material material)
        {
            UnityEngine.GameObject nObject = new UnityEngine.GameObject("Line object");
            nObject.SetActive(false);

            UnityEngine.MeshFilter filter = nObject.AddComponent<UnityEngine.MeshFilter>();
            UnityEngine.MeshRenderer renderer = nObject.AddComponent<UnityEngine.MeshRenderer>();
            renderer.sharedMaterial = material;
            UnityEngine.Mesh unityMesh = new UnityEngine.Mesh();
            unityMesh.vertices = mesh.Vertices.ToArray();
            unityMesh.SetIndices(mesh.Lines.ToArray(), UnityEngine.MeshTopology.Lines, 0);
            nObject.GetComponent<UnityEngine.MeshFilter>().sharedMesh = unityMesh;
            objects.Add(nObject);
        }
        
        /// <summary>
        /// One batch of line geometry: Vertices in Unity coordinates, Lines as index pairs into
        /// Vertices, the instance ids it contains, and the surface material index, which is
        /// negative when there is none.
        /// </summary>
        private class CombinedMesh
        {
            public List<UnityEngine.Vector3> Vertices;
            public List<int> Lines;
            public List<int> Instances;
            public int Material;
            public CombinedMesh(int material, int size)
            {
                Material = material;
                Vertices = new List<UnityEngine.Vector3>(size);
                Lines = new List<int>(size);
                Instances = new List<int>();
               
            }
        }
        /// <summary>
        /// Steps of the incremental load driven by ContinueLinesToUnityObjects: STAGE_1 while the
        /// worker runs, STAGE_2 for the final flush, and STAGE_3 when the load is done.
        /// </summary>
        private enum LoadStage
        {
            STAGE_1,
            STAGE_2,
            STAGE_3
        }
    }
}
