/*
 * Loads a TrimBim model file into Unity GameObjects and keeps it interactive afterwards. LoadModel
 * starts a coroutine that parses the file and creates the holder, line drawer and attribute
 * storage. A thread-pool worker then computes instance boxes, a box tree and four batching
 * sections, while a second thread estimates the small-object size. Back on the main thread, the
 * sections and lines become objects over several frames. After loading, Update regenerates small
 * objects near the camera and sometimes prunes data, and raycasts and property queries read the
 * Holder, Tree and Boxes built during loading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Brimeto.Technology.TrimBim;
using Brimeto.Technology.TrimBim.Unity;
using TrimBimAttributeViewer;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Algorithms;
using System;
using System.Threading;
using RaycastHit = Brimeto.Technology.TrimBim.Unity.RaycastHit;
using Vector3 = UnityEngine.Vector3;

public class TrimBimModel : MonoBehaviour
{
	/// <summary>
	/// Set by Initialize; until then Update returns at once, so no camera-driven work runs before a
	/// load has begun.
	/// </summary>
	bool Initialized = false;

	public TrimBimModelHolder Holder { get; private set; }
	public TrimBimAttributeViewer.AttributeStorageTrimBim AttributeStorage { get; private set; }

	/// <summary>
	/// Spatial index over Boxes, built on the worker thread. It serves the batching-section
	/// queries, the near-camera cube queries and ray picking.
	/// </summary>
	QuantizedAxisAlignedBox3Tree Tree;

	TrimBimLineDrawer LineDrawer;

	List<GameObject> Objects;
	List<GameObject> LineObjects;

	/// <summary>
	/// SmallObjects holds the small-instance objects now shown. DeletedSmallObjects holds
	/// deactivated ones that a later UpdateGeometries tick hands to Holder.Destroy.
	/// </summary>
	List<GameObject> SmallObjects = null;
	List<GameObject> DeletedSmallObjects = null;

	/// <summary>
	/// Visible gates picking and small-object generation, Loading blocks updates and raycasts, and
	/// Generating is true while a GenerateGeometry coroutine runs.
	/// </summary>
	bool Visible = false;
	bool Loading = false;
	bool Generating = false;
	int CurrentFrame = 0;

	int ObjectLayer;

	/// <summary>
	/// Negated centre of the model bounds, set by AdjustTerrain and given to Holder and LineDrawer
	/// before any boxes are computed.
	/// </summary>
	Tekla.Common.Geometry.Vector3 _offsetVector;
	public Tekla.Common.Geometry.Vector3 OffsetVector { get => _offsetVector; }

	GameObject RootObject;
	GameObject ModelRoot;

	public Material defaultMaterial;
	public Material transparentMaterial;
	public Material selectedMaterial;

	public bool supportDoubleSided = false;

	// Instances smaller than this size are generated dynamically
	// near the current camera position.
	public double smallObjectSize = 1;

	// However, it might be that all small sizes together produce more
	// triangles than allowed to be rendered per frame. Therefore, the
	// actual size at runtime is fit to suit the maxTrianglesLarge which is
	// the number of triangles allowed for all small sizes.
	double EvaluatedSmallSize = 0.0;

	/// <summary>
	/// Passed to GetApproximateSmallSize together with the squared smallObjectSize;
	/// MaxTrianglesTotal is passed to SetSmallInstanceSize.
	/// </summary>
	public int maxTrianglesLarge;

	public int MaxTrianglesTotal;

	List<InputBox> Boxes;

	// Distance the camera has to move before small geometry is regenerated
	public float geometryUpdateInterval;

	/// <summary>
	/// A far-away sentinel makes the next distance check exceed geometryUpdateInterval and so
	/// forces a regeneration; the same value is reassigned after a load, a reshow and a cancel.
	/// </summary>
	Vector3 LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);

	/// <summary>
	/// While true, UpdateGeometries does nothing; GenerateGeometry clears it once its cancelled run
	/// has unwound.
	/// </summary>
	bool CanceledSmallObjects = false;

	public bool TryGetInstanceBounds(IReadOnlyList<int> instances, out Bounds bounds)
	{
		// Relies on Boxes, which is filled only by TreeCreationWorker during loading.
		return Holder.Help.TryGetInstanceBounds(instances, Boxes, out bounds);
	}

	public void LoadModel(string fileName, Action<float> onProgress, Action<bool> onComplete)
    {
		// Layer and Loading are set before the coroutine starts, so Update and raycasts stop
		// straight away.
		ObjectLayer = LayerMask.NameToLayer("Default");
		gameObject.layer = ObjectLayer;
		Loading = true;

		StartCoroutine(LoadFile(fileName, onProgress, onComplete));
	}

	IEnumerator LoadFile(string fileName, Action<float> onProgress, Action<bool> onComplete)
    {
		Loading = true;
		// A model already built is only shown again: nothing is parsed, and both progress and
		// completion are reported at once.
		if (ModelRoot != null)
        {
			ShowModel();
			Loading = false;
			if (onProgress != null)
			{
				onProgress(100);
			}
			if (onComplete != null)
			{
				onComplete(true);
			}
			yield break;
		}
	
		// The whole file is read into memory before parsing; on failure only onComplete(false) is
		// called.
		var result = Model.TryParse(FileUtilities.ReadAllBytes((LorsaniaPath)fileName), out var model);
		if (!result)
        {
			Debug.Log("Failed to parse TRB model!");
			if (onComplete != null)
            {
				onComplete(false);
			}
			yield break;
		}

		// Must precede the inner LoadModel, which fills the lists and the ModelRoot that
		// Initialize creates.
		Initialize();
		yield return LoadModel(model, fileName, onProgress);
		// Forces the first geometry update after loading to build small objects around the camera.
		LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
		Loading = false;
		if (onProgress != null)
        {
			onProgress(100);
		}
		if (onComplete != null)
        {
			onComplete(result);
		}
	}

	void ShowModel()
	{
		Visible = true;
		ModelRoot.SetActive(true);
		LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
	}

	/// <summary>
	/// RootObject defaults to this component's GameObject; every generated object goes under the
	/// "modelroot" child, so ShowModel only needs to activate that one object.
	/// </summary>
	void Initialize()
	{
		if (RootObject == null)
		{
			RootObject = gameObject;
		}
		
		ModelRoot = new GameObject("modelroot");
		ModelRoot.transform.SetParent(RootObject.transform, false);

		Objects = new List<GameObject>();
		LineObjects = new List<GameObject>();
		SmallObjects = new List<GameObject>();
		DeletedSmallObjects = new List<GameObject>();

		Initialized = true;
	}

	/// <summary>
	/// Builds the helpers, centres the model, and waits for the worker to produce the section id
	/// lists. It then turns those lists and then the lines into GameObjects in chunks, yielding one
	/// frame per chunk so progress can be reported.
	/// </summary>
	IEnumerator LoadModel(IModel model, string fileName, Action<float> onProgress)
	{
		Holder = new TrimBimModelHolder(model);
		LineDrawer = new TrimBimLineDrawer(model);
		AttributeStorage = new AttributeStorageTrimBim(model);
		Holder.SetDoubleSidedSupport(supportDoubleSided);

		if (onProgress != null)
        {
			onProgress(0);
		}

		yield return null;

		// Must run before the worker starts, because the worker passes _offsetVector to Holder and
		// LineDrawer.
		AdjustTerrain();

        var result = new List<List<int>>();

        var simpleThreadPool = new SimpleThreadPool(0, 1);
        simpleThreadPool.Execute(TreeCreationWorker, result);
		// The coroutine polls the pool once per frame, so the heavy tree building does not block
		// Unity's main loop.
		while (!simpleThreadPool.IsCompleted())
        {
			yield return null;
        }
		simpleThreadPool.Dispose();

		// result stays empty if the worker found no ids.
		Holder.BeginTrimBimToUnityObjects(result,
			defaultMaterial, transparentMaterial, null);

		yield return null;

		int progress = 0;
		// Each call appends more objects to Objects and advances progress by ref; the loop below
		// walks the whole list, so earlier objects are re-parented again on every pass.
		while (Holder.ContinueTrimBimToUnityObjects(Objects, false, ref progress))
		{
            if (onProgress != null)
            {
                onProgress(progress);
            }

            for (int i = 0; i < Objects.Count; i++)
			{

				Objects[i].transform.SetParent(ModelRoot.transform, false);
				Objects[i].layer = ObjectLayer;
				Objects[i].SetActive(true);
				
			}

			yield return null;

		}

		// Lines are converted only when the drawer reports it can render.
		if (LineDrawer.CanRender()) {
			LineDrawer.BeginLinesToUnityObjects(null, defaultMaterial, transparentMaterial);
			progress = 0;

			while (LineDrawer.ContinueLinesToUnityObjects(LineObjects, ref progress))
			{
				if (onProgress != null)
				{
					onProgress(progress);
				}

				for (int i = 0; i < LineObjects.Count; i++)
				{

					LineObjects[i].transform.SetParent(ModelRoot.transform, false);
					LineObjects[i].layer = ObjectLayer;
					LineObjects[i].SetActive(true);
					
				}

				yield return null;

			}
		}
		Visible = true;
	}
	/// <summary>
	/// For example, bounds centred at (10, 20, 5) give an offset of (-10, -20, -5).
	/// </summary>
	void AdjustTerrain()
	{
		var bounds = this.Holder.CalculateBounds();
		_offsetVector = -bounds.Center;
	}

	// The state parameter is a list of object id lists, one list for
	// each batching section. Each object id appears in one section only.
	void TreeCreationWorker(object state)
    {
        DateTime startTime = DateTime.Now;
        List<List<int>> listOfLists = (List<List<int>>)state;

		Holder.SetModelOffset(_offsetVector);
		LineDrawer.SetModelOffset(_offsetVector);

		Thread worker = new Thread(ApproximateWorker);
		worker.Start();

		// This runs concurrently with ApproximateWorker, which also calls into Holder.
		AxisAlignedBox3 bounds = Holder.CalculateBounds(null, out Boxes);
		Tree = new QuantizedAxisAlignedBox3Tree(Boxes);

		// Wait for the small size approximation to finish
		worker.Join();

		// Must come after the Join, because EvaluatedSmallSize is written by the other thread.
		Holder.SetSmallInstanceSize(EvaluatedSmallSize, MaxTrianglesTotal);
		List<int>[] results = CreateBatchingSections(bounds);

		// Remove duplicate object ids across batching sections
		Dictionary<int, bool> existingObjects = new Dictionary<int, bool>();

		// The first section containing an id keeps it, and later sections drop it. For example, id
		// 7 found in sections 0 and 2 ends up only in section 0; the list named rejected holds the
		// ids that are kept.
		for (int k = 0; k < results.Length; k++)
		{
			// The capacity is a guess of an even share, Boxes.Count divided by 4.
			List<int> rejected = new List<int>(Boxes.Count / results.Length);
			foreach (var id in results[k])
			{
				if (!existingObjects.ContainsKey(id))
				{
					rejected.Add(id);
					existingObjects.Add(id, true);
				}
			}

			results[k] = rejected;
		}

		// With no ids at all, listOfLists is left empty and LoadModel builds no section objects.
		if (existingObjects.Count < 1)
		{
			// Something went wrong. Bounding box is probable zero.
			return;
		}

		for (int j = 0; j < results.Length; j++)
		{
			listOfLists.Add(results[j]);
		}
	}

	void ApproximateWorker()
    {
        // The configured size is squared before use; for example, 2 becomes 4.
        double size = smallObjectSize * smallObjectSize;
        EvaluatedSmallSize =
            Holder.GetApproximateSmallSize(size, maxTrianglesLarge);
    }

	/// <summary>
	/// Builds four query boxes from the bounds' Min, Max, Center and Extent values, split on X and
	/// Y at the centre. Each box's tree hits are passed through Holder.FilterLargeObjects. Ids that
	/// fall in more than one box are removed by the caller.
	/// </summary>
	List<int>[] CreateBatchingSections(AxisAlignedBox3 bounds)
    {
		List<int>[] results = new List<int>[4];

		var section = new AxisAlignedBox3(bounds.Min, bounds.Center + new Tekla.Common.Geometry.Vector3(0, 0, bounds.ExtentZ));
		results[0] = Holder.FilterLargeObjects(Tree.BoxQuery(section));

		section = new AxisAlignedBox3(bounds.Center - new Tekla.Common.Geometry.Vector3(0, 0, bounds.ExtentZ), bounds.Max);
		results[1] = Holder.FilterLargeObjects(Tree.BoxQuery(section));

		section = new AxisAlignedBox3(bounds.Center - new Tekla.Common.Geometry.Vector3(bounds.ExtentX, 0, bounds.ExtentZ), bounds.Max - new Tekla.Common.Geometry.Vector3(bounds.ExtentX, 0, 0));
		results[2] = Holder.FilterLargeObjects(Tree.BoxQuery(section));


		section = new AxisAlignedBox3(
			bounds.Center - new Tekla.Common.Geometry.Vector3(0, bounds.ExtentY, bounds.ExtentZ),
			bounds.Max - new Tekla.Common.Geometry.Vector3(0, bounds.ExtentY, 0)
			);
		results[3] = Holder.FilterLargeObjects(Tree.BoxQuery(section));

		return results;
	}
	void Update()
	{
		if (!Initialized)
		{
			return;
		}
		CurrentFrame++;

		// Because of the else-if, pruning runs only on multiples of 999 that are not multiples of
		// 20. Frame 999 prunes, but frame 19980, a multiple of both, only updates geometry.
		if (CurrentFrame % 20 == 0)
		{
			UpdateGeometries();
		}
		else if (CurrentFrame % 999 == 0)
		{
			PruneData();
		}
	}

	/// <summary>
	/// Each call does at most one of these: flush deleted objects, skip because the camera has not
	/// moved far enough, cancel a running generation, or start a new one.
	/// </summary>
	void UpdateGeometries ()
	{
		if (Loading || CanceledSmallObjects)
		{
			return;
		}

		// Flushing takes a whole tick, so regeneration waits at least another 20 frames.
		if (!Generating && Visible && DeletedSmallObjects.Count > 0) {
			Holder.Destroy(DeletedSmallObjects);
			DeletedSmallObjects.Clear();
			return;
		}

		// The sample point lies 0.3 units ahead of the main camera and is moved into RootObject's
		// local space to match model coordinates.
		Vector3 cameraPos = Camera.main.transform.position + Camera.main.transform.forward * 0.3f;
		cameraPos = RootObject.transform.InverseTransformPoint(cameraPos);

		// Do not update until the camera has moved far enough
		if ((cameraPos - LastCameraPosUpdated).magnitude < geometryUpdateInterval)
        {
			return;
		}

		// Cancel the ongoing generation
		if (Generating) {
			CanceledSmallObjects = true;
			LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
		} else {
			LastCameraPosUpdated = cameraPos;

			// Swaps Y and Z between Unity's axes and the model's axes; GetNormal and GetToleration
			// do the same.
			var center = new Tekla.Common.Geometry.Vector3(cameraPos.x, cameraPos.z, cameraPos.y);
			// The half-size is 1.6 times the update interval; an interval of 5 gives a cube 16
			// units wide.
			var halfSize = new Tekla.Common.Geometry.Vector3(geometryUpdateInterval * 1.6, geometryUpdateInterval * 1.6, geometryUpdateInterval * 1.6);
			var cube = new AxisAlignedBox3(center - halfSize, center + halfSize);

			if (Visible)
			{
				ICollection<int> objectsInCube = Tree.BoxQuery(cube);
                List<int> nearObjects = Holder.FilterSmallObjects(objectsInCube);

				if (nearObjects.Count > 0)
				{
					Generating = true;
					CanceledSmallObjects = false;
					StartCoroutine(GenerateGeometry(nearObjects, center));
				}
			}
		}
	}

	/// <summary>
	/// The old small objects stay visible until the new ones are built, and are then deactivated
	/// and queued for destruction. objpos remembers how many new objects are already parented, so
	/// each pass handles only the additions.
	/// </summary>
	IEnumerator GenerateGeometry(List<int> smallIds, Tekla.Common.Geometry.Vector3 cameraPos)
	{
		var old = new List<GameObject>(SmallObjects);
		SmallObjects.Clear();

		Holder.BeginTrimBimToUnitySmallObjects(smallIds);

		yield return null;

		int objpos = 0;
		int progress = 0;

		while (Holder.ContinueTrimBimToUnityObjects(SmallObjects, CanceledSmallObjects, ref progress))
        {
			for (; objpos < SmallObjects.Count; objpos++)
			{
				SmallObjects[objpos].transform.SetParent(ModelRoot.transform, false);
				SmallObjects[objpos].layer = ObjectLayer;
				SmallObjects[objpos].SetActive(true);
			}

			yield return null;
		}

		int count = 0;
		foreach (var o in old)
		{
			o.SetActive(false);
			DeletedSmallObjects.Add(o);
			// count++ yields the old value, so the coroutine pauses after the 1st, 51st, 101st and
			// later old objects.
			if (count++ % 50 == 0)
			{
				yield return null;
			}
			
		}

		Generating = false;
		CanceledSmallObjects = false;
	}

	void PruneData()
    {

		// Pruning is skipped while loading, while generating and while hidden.
		if (Loading || Generating)
		{
			return;
		}

		// Ok, time to clean data structures.
		if (!Visible)
        {
			return;
		}

		Holder.PruneDataStructures();
	}

	public void Raycast(Ray ray, out RaycastHit toleratedHit)
    {
		// The flag saying whether a line was hit is discarded here.
		GetToleration(ray.origin, ray.direction, out toleratedHit, out bool toleratedToLine);
    }

	/// <summary>
	/// Converts the vertices to Unity axes and takes v×u, then maps the normal from root-local to
	/// world space; swapping the operands would flip the normal.
	/// </summary>
	Vector3 GetNormal(Triangle3 tri)
    {
		var v0 = new Vector3((float)tri.V0.X, (float)tri.V0.Z, (float)tri.V0.Y);
		var v1 = new Vector3((float)tri.V1.X, (float)tri.V1.Z, (float)tri.V1.Y);
		var v2 = new Vector3((float)tri.V2.X, (float)tri.V2.Z, (float)tri.V2.Y);

		var u = v1 - v0;
		var v = v2 - v0;

		Vector3 cross = Vector3.Cross(v, u);
		var normal = cross.normalized;
			
		return RootObject.transform.TransformVector(normal);
	}

	/// <summary>
	/// Moves the ray into model space and axes, queries the tree, and keeps drawn, pickable
	/// instances. It picks the nearest model and line hits and returns the closer of the two.
	/// </summary>
	void GetToleration(Vector3 camPosF, Vector3 camDirF, out RaycastHit toleratedHit, out bool toleratedToLine)
	{
		toleratedHit = null;
		toleratedToLine = false;

		if (Loading)
		{
			return;
		}

		camPosF = RootObject.transform.InverseTransformPoint(camPosF);

		camDirF = RootObject.transform.InverseTransformVector(camDirF);
		Tekla.Common.Geometry.Vector3 dir2 = new Tekla.Common.Geometry.Vector3(camDirF.x, camDirF.z, camDirF.y);

		Ray3 ray = new Ray3(
			new Tekla.Common.Geometry.Vector3(camPosF.x, camPosF.z, camPosF.y),
			dir2.GetNormalized());

		// Id -1 with distance MaxValue marks "no hit", so any real hit is closer.
		var modelHit = new RaycastHit(-1, double.MaxValue);
		var lineHit = new RaycastHit(-1, double.MaxValue);

		if (Visible) {
			var candidateIds = Tree.RayQuery(ray);

			List<int> modelIds = new List<int>();
			List<int> lineIds = new List<int>();

			foreach (var id in candidateIds)
			{
				if (Holder.IsInstanceDrawn(id))
				{
					if (Holder.IsInstancePickable(id))
					{
						modelIds.Add(id);
					}
				}
				else if (LineDrawer.IsInstanceDrawn(id))
				{
				}
			}
			if (modelIds.Count > 0) {
				RaycastHit raycastHit = Holder.Pick(modelIds, ray);
				if (raycastHit.InstanceID != -1)
				{
					if (raycastHit.Distance < modelHit.Distance)
					{
						modelHit = raycastHit;
					}
				}
			}
			if (lineIds.Count > 0) {
				RaycastHit raycastHit = LineDrawer.Pick(lineIds, ray, 0.5);
				if (raycastHit.InstanceID != -1)
				{
					if (raycastHit.Distance < lineHit.Distance)
					{
						lineHit = raycastHit;
					}
				}
			}
		}

		if (modelHit.InstanceID != -1 && lineHit.InstanceID != -1)
		{
			// When the two distances are equal, the line hit wins.
			if (modelHit.Distance < lineHit.Distance)
			{
				toleratedHit = modelHit;
				toleratedToLine = false;
			}
			else
			{
				toleratedHit = lineHit;
				toleratedToLine = true;
			}
		}
		else if (modelHit.InstanceID != -1)
		{
			toleratedHit = modelHit;
			toleratedToLine = false;
		}
		else if (lineHit.InstanceID != -1)
		{
			toleratedHit = lineHit;
			toleratedToLine = true;
		}

		if (toleratedHit != null)
        {
			// Scales the model-space distance back by the root's X scale only.
			toleratedHit.Distance = toleratedHit.Distance * RootObject.transform.lossyScale.x;
        }
	}

	public bool GetProperties(
		int entityId,
		out BaseIdentifier identifier,
		out IList<TrimBimAttributeViewer.IPropertySet> properties)
	{
		identifier = null;
		properties = null;

		// -1 is the "no entity" value; any other id is cast to uint for the lookups.
		if (entityId == -1)
		{
			return false;
		}

		identifier = Holder.GetIdentifierByEntity((uint)entityId);
		properties = AttributeStorage.GetPropertySets((uint)entityId);

		return true;
	}

	// Unity compatible read for visual attribute properties
	// Translates things to be classes supported by Unity
	// Should be avoided due to additional allocation of memory
	public void GetAllProperties(out Dictionary<int, List<BimCategory>> mappedProps, out List<BimPropertyName> groupProperties)
	{
		// Builds one set of categories per entity; listing counts how often each "Set.Property"
		// name occurs. For example, two entities that both carry Pset.Name give a count of 2.
		mappedProps = new Dictionary<int, List<BimCategory>>();
		IPropertySets sets = AttributeStorage.GetAllPropertySetBindings();
		Dictionary<string, int> listing = new() { };

		foreach (var binding in sets.PropertySetBindings)
		{
			for (int i = 0; i < binding.EntityIds.Count; i++)
			{
				var id = binding.EntityIds[i];
				int intId = (int)id;

				// An entity seen again in a later binding is skipped, since GetPropertySets
				// already returned all of its sets.
				if (!mappedProps.ContainsKey(intId))
				{
					mappedProps.Add(intId, new List<BimCategory>());

					var propSets = AttributeStorage.GetPropertySets(id);

					for (int j = 0; j < propSets.Count; j++)
					{
						var propertySet = propSets[j];
						BimCategory category = new BimCategory(propertySet.Name);
						foreach (var property in propertySet.Properties)
						{
							category.Attributes.Add(new BimProperty(property.Name, property.Value));

							string name = propertySet.Name + "." + property.Name;
							if (!listing.ContainsKey(name)) { listing.Add(name, 0); }
							listing[name] = listing[name] + 1;
						}

						mappedProps[intId].Add(category);
					}

					var identifier = Holder.GetIdentifierByEntity(id);
					List<BimProperty> guidProperties = new();
					// Adds an Identity entry whose label depends on the identifier type; any other
					// type gives an empty Identity category.
					if (identifier is DwgHandleIdentifier dwgHandle)
                    {
						// DWG handle:
						guidProperties.Add(new BimProperty("GUID (DWG)", dwgHandle.ToString()));
					}
					else if (identifier is GuidIdentifier gui)
					{
						// IsGuidIdentifier
						guidProperties.Add(new BimProperty("GUID (MS)", gui.Guid.ToString()));
						guidProperties.Add(new BimProperty("GUID (IFC)", gui.AsIfcString()));
					}
					else if (identifier is SpatialHashIdentifier sphash)
                    {
						// SpatialHashIdentifier:
						guidProperties.Add(new BimProperty("GUID (SH)", sphash.ToString()));
					}
					else if (identifier is NoIdentifier noHandle)
					{
						// NoIdentifier
						guidProperties.Add(new BimProperty("GUID (None)", noHandle.ToString()));
					}
					else if (identifier is StringIdentifier stringHandle) 
					{
						// StringIdentifier
						guidProperties.Add(new BimProperty("GUID (String)", stringHandle.ToString()));
					}

					BimCategory identity = new BimCategory("Identity", guidProperties);
					for (int j = 0; j < guidProperties.Count; j++)
					{
						var guidProperty = guidProperties[j];
                        string name = identity.Name + "." + guidProperty.Name;
						if (!listing.ContainsKey(name)) { listing.Add(name, 0); }
						listing[name] = listing[name] + 1;
					}
					mappedProps[intId].Add(identity);
				}
			}
		}

		// Turns the name counts into one BimPropertyName per distinct name.
		groupProperties = listing.Select(pair => new BimPropertyName(pair.Key, pair.Value)).ToList();
	}

	// Returns the properties with the given attribute name and their entity ids.
	public void GetProperties(out
		IList<(IList<uint> entityIds, Property property)> properties,
		string attributeName)
	{
		properties = AttributeStorage.GetProperties(attributeName);
	}

	public void GetProperty(out Property property, uint entityId, string attributeName)
    {
		property = AttributeStorage.GetProperty(entityId, attributeName);
	}

	void OnApplicationQuit()
	{
		if (ModelRoot != null)
		{
			DestroyModel();
		}
	}

	/// <summary>
	/// Frees the object lists through their owners, then the root, then Holder and LineDrawer
	/// themselves. Clearing ModelRoot makes the next LoadFile parse the file again instead of
	/// reshowing.
	/// </summary>
	void DestroyModel()
	{
		if (SmallObjects != null)
		{
			Holder.Destroy(SmallObjects);
		}

		if (DeletedSmallObjects != null)
        {
			Holder.Destroy(DeletedSmallObjects);
        }

		if (Objects != null)
		{
			Holder.Destroy(Objects);
		}

		if (LineObjects != null)
		{
			LineDrawer.Destroy(LineObjects);
		}
		if (ModelRoot != null)
		{
			UnityEngine.Object.Destroy(ModelRoot);
		}

		if (Holder != null)
		{
			Holder.Destroy();
		}

		if (LineDrawer != null)
		{
			LineDrawer.Destroy();
		}

		SmallObjects = null;
		DeletedSmallObjects = null;
		Objects = null;
		LineObjects = null;
		ModelRoot = null;
		Holder = null;
		LineDrawer = null;
	}

	/// <summary>
	/// Releases only the render flags held by Holder.Help; the rest is freed in DestroyModel.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (Holder != null)
		{
			Holder.Help.SubObjectRenderFlags.Destroy();
		}
	}
}
