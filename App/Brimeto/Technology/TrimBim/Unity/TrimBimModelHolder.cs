/*
 * Loads the instances of a TrimBim model into Unity GameObjects through a staged pipeline that the
 * caller polls. One of the Begin methods queues triangulation or object-creation jobs for the
 * shared TrimBimHelper on a SimpleThreadPool. The caller then calls ContinueTrimBimToUnityObjects
 * repeatedly, and it moves Stage from triangulation to object creation to a final drain. Along the
 * way it turns the meshes gathered in Help.ReadyMeshes into inactive GameObjects under
 * Help.Locker. A running triangle count, split into large-object and small-object parts, is
 * checked against MaxTrianglesTotal and raises the helper's cancel flag once the budget is
 * reached. Materials and textures are built lazily, cached per surface material or texture id, and
 * released by Destroy; the class also computes bounds, positions and picks.
 */
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Algorithms;
using UnityEngine;

namespace Brimeto.Technology.TrimBim.Unity
{
    /**
    * \if DOTNETAPI
    * \brief Class representing Unity version of TrimBim Model.
    * This class contains the necessary information to show an instance of the model within a Unity environment. It is possible to have multiple instances of the same model loaded, each being a unique instance although they share geometry.
    * \endif
    * \if CPPAPI
    * \brief Object representing Unity version of model.
    * This class contains the necessary information to show an instance of the model within a Unity environment. It is possible to have multiple instances of the same model loaded, each being a unique instance although they share geometry. Only one member function exists for this object, which allows to destroy the loaded model.
    * \endif
    */
    public class TrimBimModelHolder
    {

        /// <summary>
        /// Current step of the load state machine; the Begin methods set it and
        /// ContinueTrimBimToUnityObjects dispatches on it.
        /// </summary>
        private TrimBimModelHolder.LoadStage Stage;
        /// <summary>
        /// Pool for the current stage only: each stage creates a new one and it is disposed and
        /// nulled once its jobs complete, so a non-null value tells Destroy that work may still be
        /// running.
        /// </summary>
        private SimpleThreadPool Pool;
        private DateTime StartTime;

        /// <summary>
        /// Stages run as TRIANGULATION or TRIANGULATIONSMALL, then OBJECTS, then OBJECTSFINAL, then
        /// END.
        /// </summary>
        private enum LoadStage { STAGE_TRIANGULATION, STAGE_TRIANGULATIONSMALL, STAGE_OBJECTS, STAGE_OBJECTSFINAL, STAGE_END };

        /// <summary>
        /// Brep or swept-disk indices per triangulation job. When fewer than 500 indices exist,
        /// jobs shrink to 100, so 1200 breps give jobs of 500, 500 and 200, while 300 breps give
        /// three jobs of 100.
        /// </summary>
        private static readonly int TRIANGULATION_SET = 500;

        public TrimBimHelper Help { get; private set; }

        /// <summary>
        /// Read when each mesh is created, so it affects only objects created after it is set; it
        /// also changes the triangle estimate in GetApproximateSmallSize.
        /// </summary>
        private bool SupportDoubleSided;

        /// <summary>
        /// The caller's instance batches from BeginTrimBimToUnityObjects; the large-object path of
        /// TransitionToStageObjects sorts each of them again for object creation.
        /// </summary>
        private List<List<int>> Batches;
        /// <summary>
        /// Ids given to the latest small-object pass, used instead of Batches while
        /// ProcessingSmallObjects is set.
        /// </summary>
        private List<int> SmallList;
        /// <summary>
        /// Triangle budget, set only by SetSmallInstanceSize; while it is zero, the checks
        /// TriangleCount &lt; MaxTrianglesTotal fail and no GameObjects are created.
        /// </summary>
        private int MaxTrianglesTotal;
        /// <summary>
        /// Triangles of every GameObject created so far, including double-sided copies.
        /// </summary>
        private int TriangleCount;
        /// <summary>
        /// Large-object triangles saved while a filtered large pass runs, so
        /// RemoveLargeObjectsFilter can restore the total.
        /// </summary>
        private int TriangleCountForLargeObjects;
        /// <summary>
        /// Share of TriangleCount that came from the latest small-object pass.
        /// </summary>
        private int TriangleCountSmallObjects;
        /// <summary>
        /// True from BeginTrimBimToUnitySmallObjects until the final stage or a cancel; it selects
        /// SmallList over Batches and makes CreateObject count small triangles and record drawn
        /// small instances.
        /// </summary>
        private bool ProcessingSmallObjects;
        /// <summary>
        /// Cache indexed by surface material index, filled lazily by CreateUnityMaterial and
        /// released by Destroy.
        /// </summary>
        private Material[] Materials;

        /// <summary>
        /// Used as a set of small instance ids that got a GameObject in the latest small pass; it
        /// is cleared at the start of each small pass and read by IsInstanceDrawn.
        /// </summary>
        private readonly Dictionary<int, bool> DrawnSmallObjects = new Dictionary<int, bool>();
        /// <summary>
        /// Texture id mapped to the loaded texture and whether any of its pixels is partly
        /// transparent, so materials that share a texture also share one Texture2D.
        /// </summary>
        private readonly Dictionary<int, Tuple<Texture2D, bool>> Textures;

        private Material BaseMaterial;
        private Material TransparentBaseMaterial;

        /// <summary>
        /// glTFast shader property ids used to set the color and texture on each material copy.
        /// </summary>
        private static readonly int BaseColor = GLTFast.Materials.MaterialProperty.BaseColor;
        private static readonly int BaseColorTexture = GLTFast.Materials.MaterialProperty.BaseColorTexture;

        /// <exclude />
        public TrimBimModelHolder(IModel model)
        {
            Help = new TrimBimHelper(model);
            Textures = new Dictionary<int, Tuple<Texture2D, bool>>();
        }

        /**
         * \if DOTNETAPI
         * \brief Gets the positions of all instances within the model.
         * This function returns an array containing the position of every instance within the model rendered in the Unity environment. The array is created in the same order as the instances are rendered.
         * \returns An array of positions.
         * \endif
         * \if CPPAPI
         * \brief Gets the positions of all instances within the model.
         * This function returns a pointer to an array containing the position of every instance within the model rendered in the Unity environment. The array is created in the same order as the instances are rendered.
         * \param output A pointer to an array which this function will use as the output container
         * \param count The amount of instances within the model (equal to the TrimBim instance count, and equal to the length of the output array)
         * \endif
         */
        public UnityEngine.Vector3[] GetInstancePositions()
        {
            // Indexed by instance id; each entry is a box center converted to float after the
            // model offset is added.
            UnityEngine.Vector3[] parr = new UnityEngine.Vector3[Help.Model.Geometry.Instances.Count];

            for (int id = 0; id < Help.Model.Geometry.Instances.Count; id++)
            {
                if (id < Help.Model.Geometry.Instances.Count)
                {
                    GeometryInstance gi = Help.Model.Geometry.Instances[id];
                    // The entity's global placement is combined with the instance's local
                    // placement, and that transform is applied to the definition's box; the center
                    // is that of the axis-aligned box around the transformed box.
                    AxisAlignedBox3 loc = Help.Model.Entities.EntityInformations[(int)gi.EntityId].GlobalPlacement.Transform(Help.LocalPlacements[(int)gi.LocalPlacementId]).Transform(Help.Boxes[(int)gi.DefinitionId]);
                    parr[id].x = (float)(loc.Center.X + Help.OffsetVector.X);
                    parr[id].y = (float)(loc.Center.Y + Help.OffsetVector.Y);
                    parr[id].z = (float)(loc.Center.Z + Help.OffsetVector.Z);
                }
            }
            return parr;
        }

        /**
         * \if DOTNETAPI
         * \brief Destroys the whole loaded model.
         * This function cleans up the entire model, releasing all resources used. If load of the model is still in progress, it will also abort the loading.
         * \endif
         */
        public void Destroy()
        {
            // Workers of an unfinished stage may still be running, so the shared cancel flag is
            // raised under the same lock the object stage uses before the pool is disposed.
            if (Pool != null)
            {
                UnityEngine.Debug.Log("Destroying while thread is running.");
                lock (Help.Locker)
                {
                    Help.Canceled = true;
                }
                Pool.Dispose();
            }

            // After Help is nulled, every other member that reads Help throws, so this must be the
            // last call on the holder and must not be repeated.
            Batches = null;
            Help.Destroy();
            Help = null;


            // Only materials made by CreateUnityMaterial sit in this array; the base materials
            // passed in are not stored here and are not destroyed.
            if (Materials != null)
            {
                foreach (Material m in Materials)
                {
                    if (m != null)
                    {
                        if (m.mainTexture != null)
                        {
                            UnityEngine.Object.Destroy(m.mainTexture);
                        }
                        UnityEngine.Object.Destroy(m);
                    }
                }
                Materials = null;
            }

            // Releases every texture loaded by CreateTexture.
            foreach (KeyValuePair<int, Tuple<Texture2D, bool>> pair in Textures)
            {
                UnityEngine.Object.Destroy(pair.Value.Item1);
            }

        }

        /// <exclude />
        public void Destroy(IList<GameObject> objects)
        {
            // Each GameObject made by this class gets its own Mesh, so destroying the shared mesh
            // frees only that object's geometry; cached materials stay until Destroy().
            foreach (GameObject o in objects)
            {
                UnityEngine.Object.Destroy(o.GetComponent<MeshFilter>().sharedMesh);
                UnityEngine.Object.Destroy(o);
            }
        }

        /// <exclude />
        public void Destroy(GameObject o)
        {
            //default behaviour
            UnityEngine.Object.Destroy(o.GetComponent<MeshFilter>().sharedMesh);
            UnityEngine.Object.Destroy(o);
        }

        /// <exclude />
        public uint GetEntityByID(int ID)
        {
            // Maps an instance index to its entity id; the index is not range-checked.
            return Help.Model.Geometry.Instances[ID].EntityId;
        }

        /// <exclude />
        public BaseIdentifier GetIdentifierByEntity(uint entity)
        {
            // Looks up the entity's identifier by entity id, with no range check.
            return Help.Model.Entities.EntityInformations[(int)entity].Identifier;
        }

        /**
         * \if DOTNETAPI
         * \brief Sets the support for double sided objects.
         * All objects loaded after setting this will be created in twice the amount of geometry. The back sides of all objects will then be inverted, and will have the surface normals reversed. This allows on mobile to see surfaces from both directions, which via standard rendering does not occur. Double sided support is off by default.
         * \endif
         */
        public void SetDoubleSidedSupport(bool support)
        {
            // Does not touch GameObjects that already exist.
            SupportDoubleSided = support;
        }

        /**
         * \if DOTNETAPI
         * \brief Sets the offset position for the model.
         * The model contains a separate offset location, which is a virtual 0,0,0 starting position which objects are centered around. This can be set using this function, it is also possible the model already contains an offset position.
         * \endif
         */
        public void SetModelOffset(Tekla.Common.Geometry.Vector3 Offset)
        {
            // The offset is added in GetInstancePositions and in CalculateBounds with boxes, but
            // not in the parameterless CalculateBounds.
            Help.OffsetVector = Offset;
        }

        /// <exclude />
        public AxisAlignedBox3 CalculateBounds(List<int> ids, out List<InputBox> boxes)
        {
            // A null list means every instance, so ids 0 to Count-1 are built in order.
            if (ids == null) //all instances
            {
                boxes = new List<InputBox>(Help.Model.Geometry.Instances.Count);
                ids = new List<int>(Help.Model.Geometry.Instances.Count);
                for (int i = 0; i < Help.Model.Geometry.Instances.Count; ++i)
                {
                    ids.Add(i);
                }
            }
            else
            {
                boxes = new List<InputBox>(ids.Count);
            }

            // The first box seeds the result so the default box is never merged in; an empty id
            // list returns the default box and no input boxes.
            AxisAlignedBox3 result = new AxisAlignedBox3();
            bool first = true;
            foreach (int id in ids)
            {
                GeometryInstance gi = Help.Model.Geometry.Instances[id];
                AxisAlignedBox3 loc = Help.Model.Entities.EntityInformations[(int)gi.EntityId].GlobalPlacement.Transform(Help.LocalPlacements[(int)gi.LocalPlacementId]).Transform(Help.Boxes[(int)gi.DefinitionId]);

                // Shifts both corners by the offset, which moves the box without resizing it.
                loc = new AxisAlignedBox3(loc.Min + Help.OffsetVector, loc.Max + Help.OffsetVector);

                InputBox b = new InputBox();
                // Data keeps the instance id so that each box in the returned list can be traced
                // back to its instance.
                b.Data = id;
                b.Aabb = (Aabb)loc;
                boxes.Add(b);
                if (first)
                {
                    result = loc;
                }
                else
                {
                    result = result.CreateMergedWith(loc);
                }
                first = false;
            }
            return result;
        }

        /// <exclude />
        public AxisAlignedBox3 CalculateBounds()
        {
            // Same merge as the overload above, over every instance, but without the model offset
            // and without per-instance boxes; a model with no instances returns the default box.
            AxisAlignedBox3 result = new AxisAlignedBox3();
            bool first = true;
            for (int id = 0; id < Help.Model.Geometry.Instances.Count; ++id)
            {
                GeometryInstance gi = Help.Model.Geometry.Instances[id];
                AffineTransform3 entityToObject = Help.Model.Entities.EntityInformations[(int)gi.EntityId].GlobalPlacement.Transform(Help.LocalPlacements[(int)gi.LocalPlacementId]);

                if (first)
                {
                    result = entityToObject.Transform(Help.Boxes[(int)gi.DefinitionId]);
                    first = false;
                }
                else
                {
                    result = result.CreateMergedWith(entityToObject.Transform(Help.Boxes[(int)gi.DefinitionId]));
                }
            }
            return result;
        }

        /// <exclude />
        public void SetSmallInstanceSize(double size, int maxtrianglestotal)
        {
            // Sets the size limit for small instances and clears the helper's SmallObjects so the
            // old value is not kept with the new limit.
            Help.BoundingBoxLimit = size;
            Help.SmallObjects = null;
            MaxTrianglesTotal = maxtrianglestotal;
        }

        //triangulation
        private void BeginTriangulation(List<List<int>> hints)
        {
            // Records the start time and starts a new pool; for example, 16 processors give 8
            // workers, while 6 processors give the minimum of 4.
            StartTime = DateTime.Now;
            Pool = new SimpleThreadPool(0, Math.Max(4, SystemInfo.processorCount / 2));
            Stage = LoadStage.STAGE_TRIANGULATION;

            // The nested batches are kept for object creation, while triangulation works on one
            // flattened list.
            Batches = hints;

            List<int> items = new List<int>();
            foreach (List<int> list in hints)
            {
                items.AddRange(list);
            }

            // The helper splits the ids into breps and swept disk solids, and each kind is queued
            // to its own worker method.
            Help.GetBrepIndices(items, out List<int> brepIndices, out List<int> sweptDiskSolidIndices);

            int batch = TRIANGULATION_SET;
            if (brepIndices.Count < TRIANGULATION_SET)
            {
                batch = TRIANGULATION_SET / 5;
            }

            for (int j = 0; j < brepIndices.Count; j += batch)
            {
                List<int> list = new List<int>(batch);
                // The last chunk stops at the end of the list and may be shorter than the batch
                // size.
                for (int i = 0; i < batch && j + i < brepIndices.Count; i++)
                {
                    list.Add(brepIndices[j + i]);
                }
                Pool.Execute(Help.TriangulationWorker, list);
            }

            if (sweptDiskSolidIndices.Count > 0)
            {
                Debug.Log("Limited sweptdisksolids to triangulate: " + sweptDiskSolidIndices.Count);
            }

            // The swept-disk jobs get their own batch size, chosen by their own count.
            batch = TRIANGULATION_SET;
            if (sweptDiskSolidIndices.Count < TRIANGULATION_SET)
            {
                batch = TRIANGULATION_SET / 5;
            }

            for (int j = 0; j < sweptDiskSolidIndices.Count; j += batch)
            {
                List<int> list = new List<int>(batch);
                for (int i = 0; i < batch && j + i < sweptDiskSolidIndices.Count; i++)
                {
                    list.Add(sweptDiskSolidIndices[j + i]);
                }
                Pool.Execute(Help.TriangulationWorkerSweptDisk, list);
            }
        }

        /// <exclude />
        public void BeginTrimBimToUnityObjects(List<List<int>> batches, Material basematerial, Material transparentMaterial, Material[] madeMaterials)
        {
            // A fresh cache sized to the model's surface material count; each entry stays null
            // until a mesh first uses that material.
            Materials = new Material[Help.Model.Geometry.SurfaceMaterials.Materials.Count];
            BaseMaterial = basematerial;
            TransparentBaseMaterial = transparentMaterial;

            // Triangulation runs first, and ContinueTrimBimToUnityObjects starts object creation
            // once it completes.
            BeginTriangulation(batches);
        }

        /// <exclude />
        public List<int> FilterLargeObjects(ICollection<int> items)
        {
            // Keeps instances that are neither small nor ignored, in input order.
            List<int> filteredLargeObjects = new List<int>();
            foreach (int i in items)
            {
                if (!Help.IsSmallInstance(i) && !Help.IsIgnoredInstance(i))
                {
                    filteredLargeObjects.Add(i);
                }
            }
            return filteredLargeObjects;
        }

        /// <exclude />
        public List<int> FilterSmallObjects(ICollection<int> items)
        {
            // Keeps small instances that are not ignored, in input order.
            List<int> filteredSmallObjects = new List<int>();
            foreach (int i in items)
            {
                if (Help.IsSmallInstance(i) && !Help.IsIgnoredInstance(i))
                {
                    filteredSmallObjects.Add(i);
                }
            }
            return filteredSmallObjects;
        }

        /// <exclude />
        public IReadOnlyList<string> GetLayers()
        {
            return Help.Model.Geometry.Layers;
        }

        /// <exclude />
        public List<int> GetLayers(ICollection<int> items)
        {
            // One layer id per item, in the same order as the items.
            List<int> result = new List<int>();
            foreach (int subobject in items)
            {
                result.Add((int)Help.Model.Geometry.Instances[subobject].LayerId);
            }
            return result;
        }

        /// <exclude />
        public List<List<int>> GetActualLargeObjects()
        {
            return Batches;
        }

        /// <exclude />
        public void BeginFilterLargeObjectsToUnityObjects(List<List<int>> filteredLargeObjects)
        {
            // Saves the large-object triangles and restarts the total from the small share, so the
            // filtered large objects are measured against the budget afresh; for example, a total
            // of 90,000 with 20,000 small saves 70,000 and leaves 20,000.
            TriangleCountForLargeObjects = TriangleCount - TriangleCountSmallObjects;
            TriangleCount = TriangleCountSmallObjects;

            // No triangulation is queued here, so object creation works from whatever the helper
            // already holds; ProcessingSmallObjects is not set, so new meshes count as large.
            Stage = LoadStage.STAGE_OBJECTS;
            Pool = new SimpleThreadPool(0, Math.Max(4, SystemInfo.processorCount / 2));

            foreach (List<int> batch in filteredLargeObjects)
            {
                // Each non-empty geometry kind of a batch becomes one job.
                Help.SortInstancesBasedOnType(batch, out List<int> faceted, out List<int> sweptDiskSolid, out List<int> triangleMesh);

                if (faceted.Count > 0)
                {
                    Pool.Execute(Help.ObjectCreationWorker, faceted);
                }
                if (sweptDiskSolid.Count > 0)
                {
                    Pool.Execute(Help.ObjectCreationWorkerSweptDisk, sweptDiskSolid);
                }
                if (triangleMesh.Count > 0)
                {
                    Pool.Execute(Help.ObjectCreationWorkerTriMesh, triangleMesh);
                }

            }
        }

        /// <exclude />
        public void RemoveLargeObjectsFilter()
        {
            // Replaces whatever the filtered pass added; with 70,000 saved and 20,000 small, the
            // total returns to 90,000 even if the filtered pass created 5,000 more.
            TriangleCount = TriangleCountForLargeObjects + TriangleCountSmallObjects;
        }

        /// <exclude />
        public bool IsInstanceDrawn(int instanceID)
        {
            GeometryInstance gi = Help.Model.Geometry.Instances[instanceID];
            GeometryDefinition gd = Help.Model.Geometry.Definitions[(int)gi.DefinitionId];

            // Only render triangulable geometries, support: FacetedBrep, DefinitionMeshes, SweptDiskSolid, TriangleMesh
            if (!Help.IsFacetedBrep(gd.Type) && gd.Type != GeometryType.SolidSurface && gd.Type != GeometryType.SweptDiskSolid && gd.Type != GeometryType.TriangleMesh)
            {
                return false; //task instance is not visible, no need to process
            }

            // Large instances of a supported type count as drawn without checking whether a
            // GameObject was created or the budget ran out.
            if (!Help.IsSmallInstance(instanceID))
            {
                return true; //large instance and therefore visible
            }

            // Small instances count as drawn only if the latest small pass created them.
            if (DrawnSmallObjects.ContainsKey(instanceID))
            {
                return true; //small instance and therefore visible
            }
            return false; //some volumes are too small to be loaded
        }

        /// <exclude />
        public bool IsInstancePickable(int instanceID)
        {
            return Help.SubObjectRenderFlags.IsInstancePickable(instanceID);
        }

        /**
         * \if DOTNETAPI
         * \brief Clean up remains of trisper vertex.
         * All items which failed generation of vertices from the task perspective (due to size or otherwise) will keep their data stored if Destroy isn't called or pruned. This data remains stored to allow for user retries of these operations, allowing the user to decide when no more tries will occur and call this final prune to clean up these remains.
         * \endif
         */
        public void PruneDataStructures()
        {
            // Releases the helper's transformed vertices of every instance IsInstanceDrawn
            // rejects, which includes small instances left out of the latest small pass.
            int pruned = 0;
            for (int i = 0; i < Help.Model.Geometry.Instances.Count; i++)
            {
                if (!IsInstanceDrawn(i))
                {
                    if (Help.TransformedVertices[i] != null)
                    {
                        Help.TransformedVertices[i] = null;
                        pruned++;
                    }
                }
            }
            if (pruned > 0)
            {
                Debug.Log("Pruned instances: " + pruned);
            }
        }

        /// <exclude />
        public void BeginTrimBimToUnitySmallObjects(List<int> ids)
        {
            // Starts a new pool that triangulates only the given small instances.
            Pool = new SimpleThreadPool(0, Math.Max(4, SystemInfo.processorCount / 2));

            Stage = LoadStage.STAGE_TRIANGULATIONSMALL;

            // Drops the previous small pass's triangles so each small pass replaces the last
            // instead of adding to it; for example, 90,000 with 20,000 small leaves 70,000.
            TriangleCount -= TriangleCountSmallObjects;
            TriangleCountSmallObjects = 0;
            ProcessingSmallObjects = true;
            SmallList = ids;
            DrawnSmallObjects.Clear();

            // When the large objects alone exceed the budget, no triangulation is queued; the
            // stage still advances through ContinueTrimBimToUnityObjects.
            if (TriangleCount > MaxTrianglesTotal)
            {
                Debug.Log("All budget used for large objects: " + TriangleCount);
            }
            else
            {
                Help.GetBrepIndices(ids, out List<int> brepIndices, out List<int> sweptDiskSolidIndices);

                if (brepIndices.Count > 0)
                {
                    // Fewer than ten indices go to one job; larger lists are split into about four
                    // chunks by DivideInto.
                    if (brepIndices.Count < 10)
                    {
                        Pool.Execute(Help.TriangulationWorker, brepIndices);
                    }
                    else
                    {
                        List<List<int>> divided = DivideInto(brepIndices, 4);
                        for (int i = 0; i < divided.Count; i++)
                        {
                            Pool.Execute(Help.TriangulationWorker, divided[i]);
                        }
                    }
                }

                if (sweptDiskSolidIndices.Count > 0)
                {
                    if (sweptDiskSolidIndices.Count < 10)
                    {
                        Pool.Execute(Help.TriangulationWorkerSweptDisk, sweptDiskSolidIndices);
                    }
                    else
                    {
                        List<List<int>> divided = DivideInto(sweptDiskSolidIndices, 4);
                        for (int i = 0; i < divided.Count; i++)
                        {
                            Pool.Execute(Help.TriangulationWorkerSweptDisk, divided[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one shared material per surface material index, building it on first use.
        /// </summary>
        private UnityEngine.Material CreateUnityMaterial(TrimBimHelper.CombinedMesh o)
        {
            // Meshes with no surface material use the base material.
            if (o.Material < 0)
            {
                return BaseMaterial;
            }

            if (Materials[o.Material] != null)
            {
                return Materials[o.Material];
            }

            SurfaceMaterial sm = Help.Model.Geometry.SurfaceMaterials.Materials[o.Material];
            UnityEngine.Material material;

            // A texture id of uint.MaxValue means the material has no texture.
            if (sm.TextureId != uint.MaxValue)
            {
                UnityEngine.Texture2D texture = CreateTexture((int)sm.TextureId);

                // CreateTexture has just added this id, so the lookup cannot miss; a texture with
                // partly transparent pixels or a color alpha below 255 selects the transparent
                // base.
                if(Textures[(int)sm.TextureId].Item2 || sm.Color.A != 255)
                {
                    material = new UnityEngine.Material(TransparentBaseMaterial);

                }
                else
                {
                    material = new UnityEngine.Material(BaseMaterial);
                }

                material.SetTexture(BaseColorTexture, texture);

            }
            else if(sm.Color.A != 255)
            {
                material = new UnityEngine.Material(TransparentBaseMaterial);
            }
            else
            {
                material = new UnityEngine.Material(BaseMaterial);
            }

            // Converts 0–255 channels to 0–1, so 128 becomes about 0.502; the color is also set on
            // textured materials.
            material.SetColor(BaseColor, new UnityEngine.Color(sm.Color.R / 255f, sm.Color.G / 255f, sm.Color.B / 255f, sm.Color.A / 255f));

            // Render flags are applied before caching, so a cached material keeps the flags in
            // effect when it was built.
            Help.SubObjectRenderFlags.ApplyToMaterial(material);

            Materials[o.Material] = material;

            return material;
        }

        /// <summary>
        /// Loads each texture id once and caches it together with its transparency result.
        /// </summary>
        private UnityEngine.Texture2D CreateTexture(int texId)
        {
            if (Textures.ContainsKey(texId))
            {
                return Textures[texId].Item1; //Item2 has the boolean whether or not it contains alpha
            }

            byte[] data = Help.Model.Geometry.SurfaceMaterials.RawTextures[texId];
            // The 256×256 size is only a starting point, because LoadImage replaces the size and
            // pixels with the decoded image.
            UnityEngine.Texture2D result = new UnityEngine.Texture2D(256, 256); //unity has no created from data
            UnityEngine.ImageConversion.LoadImage(result, data);

            // Repeat wrapping lets UVs outside 0–1 tile the texture.
            result.wrapMode = UnityEngine.TextureWrapMode.Repeat;

            Textures.Add(texId, Tuple.Create(result, HasAlpha(result)));
            return result;
        }

        /// <summary>
        /// Only ARGB32 textures are scanned; any other format counts as opaque. The scan stops at
        /// the first pixel with alpha below 255, and its cost grows with the pixel count, but it
        /// runs once per texture because of the cache.
        /// </summary>
        private bool HasAlpha(UnityEngine.Texture2D texture)
        {
            if(texture.format != UnityEngine.TextureFormat.ARGB32)
            {
                return false;
            }

            UnityEngine.Color32[] colors = texture.GetPixels32();

            for(int i = 0; i < colors.Length; i++)
            {
                if(colors[i].a < 255)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Starts the object-creation pool after triangulation. The large path queues one job per
        /// geometry kind for each caller batch. The small path sorts SmallList and splits brep and
        /// swept-disk lists of ten or more into about four jobs.
        /// </summary>
        private bool TransitionToStageObjects()
        {
            Stage = LoadStage.STAGE_OBJECTS;
            Pool = new SimpleThreadPool(0, Math.Max(4, SystemInfo.processorCount / 2));

            if (!ProcessingSmallObjects)
            {
                foreach (List<int> batch in Batches)
                {
                    Help.SortInstancesBasedOnType(batch, out List<int> brepIndices, out List<int> sweptDiskSolidIndices, out List<int> triMeshInstances);

                    if (brepIndices.Count > 0)
                    {
                        Pool.Execute(Help.ObjectCreationWorker, brepIndices);
                    }
                    if (sweptDiskSolidIndices.Count > 0)
                    {
                        Pool.Execute(Help.ObjectCreationWorkerSweptDisk, sweptDiskSolidIndices);
                    }
                    if (triMeshInstances.Count > 0)
                    {
                        Pool.Execute(Help.ObjectCreationWorkerTriMesh, triMeshInstances);
                    }
                }
            }
            else
            {
                Help.SortInstancesBasedOnType(SmallList, out List<int> brepIndices, out List<int> sweptDiskSolidIndices, out List<int> triMeshInstances);

                if (brepIndices.Count > 0)
                {
                    if (brepIndices.Count < 10)
                    {
                        Pool.Execute(Help.ObjectCreationWorker, brepIndices);
                    }
                    else
                    {
                        List<List<int>> divided = DivideInto(brepIndices, 4);
                        for (int i = 0; i < divided.Count; i++)
                        {
                            Pool.Execute(Help.ObjectCreationWorker, divided[i]);
                        }
                    }
                }

                if (sweptDiskSolidIndices.Count > 0)
                {
                    if (sweptDiskSolidIndices.Count < 10)
                    {
                        Pool.Execute(Help.ObjectCreationWorkerSweptDisk, sweptDiskSolidIndices);
                    }
                    else
                    {
                        List<List<int>> divided = DivideInto(sweptDiskSolidIndices, 4);
                        for (int i = 0; i < divided.Count; i++)
                        {
                            Pool.Execute(Help.ObjectCreationWorkerSweptDisk, divided[i]);
                        }
                    }
                }

                if (triMeshInstances.Count > 0)
                {
                    Pool.Execute(Help.ObjectCreationWorkerTriMesh, triMeshInstances);
                }
            }

            // It always returns true, so the caller keeps polling.
            return true;
        }

        /// <summary>
        /// Splits the list in order into chunks of ceil(count / 4), so 10 items give a step of 3
        /// and chunks of 3, 3, 3 and 1, while 9 items give only three chunks. An empty list would
        /// make the step zero, but the callers pass at least ten items.
        /// </summary>
        private List<List<int>> DivideInto(List<int> input, int amount)
        {
            List<List<int>> result = new List<List<int>>(amount);

            List<int> current = null;

            int step = (int)Math.Ceiling((double)input.Count / 4d);

            int j = 0;
            foreach (int i in input)
            {
                // A new chunk starts every step items; the full chunk before it is added first.
                if (j % step == 0)
                {
                    if (current != null)
                    {
                        result.Add(current);
                    }
                    current = new List<int>(step);
                }
                current.Add(i);

                ++j;
            }
            // The last, possibly shorter chunk is added after the loop.
            result.Add(current);

            return result;
        }

        /// <exclude />
        public bool ContinueTrimBimToUnityObjects(ICollection<GameObject> objects, bool canceled, ref int progress)
        {
            // Returns true while more calls are needed, and false once loading has ended, by
            // cancel or after completion.
            if (Stage == LoadStage.STAGE_TRIANGULATION)
            {
                // The loop body returns on its first pass, so it acts as a test. Assuming the pool
                // reports 0–100, halving it and adding one maps 80 to 41, which keeps
                // triangulation in the lower half of the progress range.
                while (!Pool.IsCompleted(ref progress))
                {
                    progress = progress / 2 + 1;
                    return true;
                }

                StartTime = DateTime.Now;

                Pool.Dispose();
                Pool = null;

                // A cancel is honored only after triangulation finishes; the load then ends with
                // no objects created.
                if (canceled)
                {
                    Stage = LoadStage.STAGE_END;
                    return false;
                }

                return TransitionToStageObjects();
            }

            if (Stage == LoadStage.STAGE_TRIANGULATIONSMALL)
            {
                // Small-object triangulation does not update progress.
                while (!Pool.IsCompleted())
                {
                    return true;
                }

                Pool.Dispose();
                Pool = null;

                if (canceled)
                {
                    ProcessingSmallObjects = false;
                    Stage = LoadStage.STAGE_END;
                    return false;
                }

                return TransitionToStageObjects();
            }

            if (Stage == LoadStage.STAGE_OBJECTS)
            {
                // On each call while the jobs run, the finished meshes are drained under the lock.
                // Creation stops once the budget is reached or a cancel is requested, and the
                // helper's cancel flag is then raised.
                int totalProgress = 0;
                while (!Pool.IsCompleted(ref totalProgress))
                {
                    lock (Help.Locker)
                    {
                        foreach (TrimBimHelper.CombinedMesh o in Help.ReadyMeshes)
                        {
                            if (TriangleCount < MaxTrianglesTotal && !canceled)
                            {
                                // The budget is checked before each mesh, so the last mesh can
                                // overshoot it; at 99,000 of 100,000, a 5,000-triangle mesh brings
                                // the total to 104,000.
                                CreateObject(o, objects, CreateUnityMaterial(o), SupportDoubleSided, ProcessingSmallObjects);
                            }
                        }

                        if (TriangleCount >= MaxTrianglesTotal || canceled)
                        {
                            Help.Canceled = true;
                        }

                        // Meshes that were not created are dropped here too, in the same lock in
                        // which they were read.
                        Help.ReadyMeshes.Clear();

                        // Object creation fills the upper half of the range, 50–100.
                        progress = 50 + totalProgress / 2;
                    }
                    return true;
                }

                // When the jobs complete, the next call runs the final drain, so true is returned
                // here.
                Stage = LoadStage.STAGE_OBJECTSFINAL;

                Pool.Dispose();
                Pool = null;

                return true;

            }

            //final stage
            if (Stage == LoadStage.STAGE_OBJECTSFINAL)
            {
                // Drains meshes that arrived after the last polling call; the pool is gone, so no
                // lock is taken, and only the budget is checked, not the cancel argument.
                foreach (TrimBimHelper.CombinedMesh o in Help.ReadyMeshes)
                {
                    if (TriangleCount < MaxTrianglesTotal)
                    {
                        CreateObject(o, objects, CreateUnityMaterial(o), SupportDoubleSided, ProcessingSmallObjects);
                    }
                }

                progress = 100;
                Help.ReadyMeshes.Clear();
                // Clears the cancel flag so a later pass can run; the call after this one sees
                // STAGE_END and returns false.
                Help.Canceled = false;

                ProcessingSmallObjects = false;
                Stage = LoadStage.STAGE_END;
                return true;
            }
            return false;
        }

        /// <exclude />
        public RaycastHit Pick(List<int> items, Ray3 ray)
        {
            // Reports id -1 and the largest distance when the helper returns no hit.
            RaycastHit result = new RaycastHit(-1, double.MaxValue);

            RaycastHit subobject = Help.PickObjects(items, ray);
            if (subobject == null) return result;
            return subobject;
        }

        /// <exclude />
        public GameObject Create(int id, Material mat)
        {
            // Builds one inactive GameObject for a single instance with the given material. It
            // adds no tangents and no double-sided copy, is not counted against the budget and is
            // not added to any list.
            TrimBimHelper.CombinedMesh m = Help.CreateObject(id);
            GameObject o = new GameObject();
            o.SetActive(false);
            o.AddComponent<MeshFilter>();
            o.AddComponent<MeshRenderer>().sharedMaterial = mat;

            UnityEngine.Mesh m1 = new UnityEngine.Mesh();
            m1.vertices = m.Vertices.ToArray();
            m1.normals = m.Normals.ToArray();
            m1.triangles = m.Triangles.ToArray();

            if(m.UVs.Count > 0)
            {
                m1.uv = m.UVs.ToArray();
            }
            if(m.UV2s.Count > 0)
            {
                // The helper's UV2s go to Unity's uv3 channel.
                m1.uv3 = m.UV2s.ToArray();
            }

            o.GetComponent<MeshFilter>().sharedMesh = m1;
            return o;
        }


        /// <exclude />
        public double GetApproximateSmallSize(double boxLimit, int trianglesLarge)
        {
            // Finds a small-instance size limit that keeps the largest instances within
            // trianglesLarge. Instances are visited from the largest squared box extent down, and
            // their triangle counts are summed. The model must have at least one instance, and
            // boxLimit is compared with squared lengths, so it uses the same units as the result.
            double[] diag = new double[Help.Model.Geometry.Instances.Count];
            int[] ids = new int[Help.Model.Geometry.Instances.Count];
            for (int i = 0; i < Help.Model.Geometry.Instances.Count; i++)
            {
                GeometryInstance g = Help.Model.Geometry.Instances[i];
                diag[i] = Help.Boxes[(int)g.DefinitionId].Extents.SquaredLength;
                ids[i] = i;
            }
            // The sort orders the sizes ascending and moves the ids with them; reversing both
            // arrays gives largest first.
            Array.Sort(diag, ids);
            Array.Reverse(diag);
            Array.Reverse(ids);

            double min = diag[0];
            double secondmin = diag[0];

            int trianglestotal = 0;

            for (int i = 0; i < Help.Model.Geometry.Instances.Count; ++i)
            {
                trianglestotal += Help.GetTriangleCount(ids[i], SupportDoubleSided);
                // The check runs before min is updated for this instance. For sizes 9, 4, 4, 1
                // with the budget first exceeded at the fourth, min is 4 and secondmin is 9, so 9
                // is returned.
                if (trianglestotal > trianglesLarge)
                {
                    return secondmin;
                }

                if (diag[i] < min)
                {
                    secondmin = min;
                    min = diag[i];
                }
                // Once the sizes drop below boxLimit without exceeding the budget, boxLimit itself
                // is returned.
                if (diag[i] < boxLimit)
                {
                    break;
                }
            }
            return boxLimit;
        }

        /// <summary>
        /// Turns one combined mesh into an inactive GameObject, adds it to the output list and
        /// counts its triangles. When the material is dual-sided and support is on, it adds a
        /// mirrored copy.
        /// </summary>
        private void CreateObject(TrimBimHelper.CombinedMesh mesh, ICollection<GameObject> objects, Material material, bool supportDouble = true, bool processingSmall = false)
        {
            //main mesh
            GameObject o = new GameObject(mesh.Name);
            o.SetActive(false);
            o.AddComponent<MeshFilter>();
            o.AddComponent<MeshRenderer>().sharedMaterial = material;

            UnityEngine.Mesh m = new UnityEngine.Mesh();
            m.vertices = mesh.Vertices.ToArray();
            m.normals = mesh.Normals.ToArray();
            m.triangles = mesh.Triangles.ToArray();

            if (mesh.UVs.Count > 0)
            {
                m.uv = mesh.UVs.ToArray();
            }
            if (mesh.UV2s.Count > 0)
            {
                m.uv3 = mesh.UV2s.ToArray();
            }
            // Tangents are copied only here, and only to the main mesh.
            if (mesh.Tangents.Count > 0)
            {
                m.tangents = mesh.Tangents.ToArray();
            }

            o.GetComponent<MeshFilter>().sharedMesh = m;

            objects.Add(o);

            // The triangle count is the index count divided by three.
            TriangleCount += mesh.Triangles.Count / 3;
            if (processingSmall)
            {
                TriangleCountSmallObjects += mesh.Triangles.Count / 3;
                // Every instance merged into this mesh is marked as drawn.
                foreach (int instance in mesh.Instances)
                {
                    DrawnSmallObjects[instance] = true;
                }
            }


            // Meshes without a surface material never get a double-sided copy.
            if (mesh.Material < 0)
            {
                return;
            }

            // Reversing the whole index array flips the winding of each triangle, so [0,1,2,
            // 2,3,0] becomes [0,3,2, 2,1,0], and the negated normals then face the other way.
            if (Help.Model.Geometry.SurfaceMaterials.Materials[mesh.Material].Sidedness == Sidedness.DualSided && supportDouble)
            {
                //create copy with faces inverted.
                o = new GameObject(mesh.Name + " Double sided copy");
                o.SetActive(false);
                o.AddComponent<MeshFilter>();
                o.AddComponent<MeshRenderer>().sharedMaterial = material;

                m = new UnityEngine.Mesh();
                int[] flippedTris = mesh.Triangles.ToArray();
                Array.Reverse(flippedTris);
                UnityEngine.Vector3[] flippedNormals = mesh.Normals.ToArray();
                for (int i = 0; i < flippedNormals.Length; i++)
                {
                    flippedNormals[i] = -flippedNormals[i];
                }
                m.vertices = mesh.Vertices.ToArray();
                m.normals = flippedNormals;
                if (mesh.UVs.Count > 0)
                {
                    m.uv = mesh.UVs.ToArray();
                }
                if (mesh.UV2s.Count > 0)
                {
                    m.uv3 = mesh.UV2s.ToArray();
                }
                m.triangles = flippedTris;

                o.GetComponent<MeshFilter>().sharedMesh = m;
                objects.Add(o);

                // The copy counts against the budget as well, which doubles this mesh's share.
                TriangleCount += mesh.Triangles.Count / 3;
                if (processingSmall)
                {
                    TriangleCountSmallObjects += mesh.Triangles.Count / 3;
                }
            }
        }
    }
}
