/*
 * Loads one or more TrimBim (.trb) models into a Unity scene and keeps them viewable and pickable.
 * Start settles the file list, which the command line can replace, and sizes the per-model arrays.
 * A coroutine chain LoadAllFiles → LoadFile → LoadModel then reads the bytes, parses them, builds
 * a box tree on a worker thread and turns large instances and lines into GameObjects under a
 * shared scale/translation/rotation hierarchy. Afterwards Update streams small objects around the
 * camera and prunes data, while the public ray methods highlight and report the instance under a
 * pointer. The Loading and Generating flags decide which routines may run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using UnityEngine;
using Brimeto.Technology.TrimBim;
using Brimeto.Technology.TrimBim.Unity;
using Brimeto.Technology.TrimBim.Tools;
using UnityEngine.Networking;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Algorithms;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using RaycastHit = Brimeto.Technology.TrimBim.Unity.RaycastHit;

/// <summary>
/// MonoBehaviour that owns all model state. Unity calls Start once, Update each frame and
/// OnApplicationQuit at exit. Scale, Move, Rotate, RotateAround, GetControllerFocusDetails and
/// SelectInstance are the public interface for other components.
/// </summary>
public class TrimBimViewer : MonoBehaviour
{
    // camtest
    private int LayerIndex = -1;
    /// <summary>
    /// Holds the large-object GameObjects that LayerGenerator rebuilds for the active layer filter
    /// on model 0. LayerChooser destroys and clears them before each new filter.
    /// </summary>
    private List<GameObject> TempObjects = new List<GameObject>();

    /////////////////////////////////////
    /// Variables and structures
    /////////////////////////////////////

    // Initialized
    bool Initialized = false;

    // Model containers
    QuantizedAxisAlignedBox3Tree[] Tree;

    /// <summary>
    /// These per-model arrays are sized in InitializeContainers to fileNames.Length and indexed by
    /// file position. Entries stay null until Initialize and LoadModel fill that index, and
    /// DestroyModel nulls them again.
    /// </summary>
    TrimBimModelHolder[] Holder;
    TrimBimLineDrawer[] LineDrawer;
    List<GameObject>[] Objects;
    List<GameObject>[] LineObjects;
    List<GameObject>[] SmallObjects;
    /// <summary>
    /// Small objects retired by GenerateGeometry or LayerGenerator are only deactivated and parked
    /// here. UpdateGeometries destroys them on a later tick, before any new generation starts.
    /// </summary>
    List<GameObject>[] DeletedSmallObjects;

    /// <summary>
    /// Built from the same parsed model as Holder. SelectInstance looks up property sets here by
    /// entity id.
    /// </summary>
    TrimBimAttributeViewer.AttributeStorageTrimBim[] AttributeStorage;

    public Material[] MadeMaterials;
    /// <summary>
    /// defaultMaterial and transparentMaterial are passed to every mesh and line batch.
    /// selectedMaterial is used only for the highlight copy created in UpdateToleration.
    /// </summary>
    public Material defaultMaterial;
    public Material transparentMaterial;
    public Material selectedMaterial;

    // Booleans for app state control
    bool[] Visible;
    /// <summary>
    /// Loading stays true from Start until LoadAllFiles finishes, and while it is set, geometry
    /// updates, pruning, picking and highlighting return early. Generating is true while a
    /// small-object or layer coroutine runs.
    /// </summary>
    bool Loading = false;
    bool Generating = false;
    int CurrentFrame = 0; // Frame counter

    // Layers
    int ObjectLayer = 0;

    // Positioning
    Tekla.Common.Geometry.Vector3 OffsetVector = new Tekla.Common.Geometry.Vector3(0, 0, 0);
    /// <summary>
    /// Far from any real position, so setting this forces the distance test in UpdateGeometries to
    /// pass on the next tick. Loading, showing a model, canceling and layer changes use it to
    /// request a fresh small-object pass.
    /// </summary>
    Vector3 LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
    /// <summary>
    /// Running total in degrees around the up axis. Rotate rebuilds RootObject's rotation from this
    /// total.
    /// </summary>
    float Rotation = 0.0f;

    /// <summary>
    /// Built once in Initialize as this transform → ScaleRoot → TranslationRoot → RootObject → one
    /// ModelRoot per file. Picking converts points through RootObject, so it takes scale,
    /// translation and rotation into account.
    /// </summary>
    GameObject ScaleRoot;
    GameObject TranslationRoot;
    GameObject RootObject;
    GameObject[] ModelRoot;

    /// <summary>
    /// The currently highlighted hit, stored as (model index, hit); model -1 with instance -1 means
    /// nothing is highlighted. ToleratedToLine tells whether the hit came from the line drawer, and
    /// ToleratedObject is the highlight GameObject.
    /// </summary>
    Tuple<int, RaycastHit> ToleratedId;
    bool ToleratedToLine;
    GameObject ToleratedObject;

    // Small objects generation control
    bool CanceledSmallObjects = false;

    /////////////////////////////////////
    // User Settings
    /////////////////////////////////////
    public string[] fileNames;
    /// <summary>
    /// Inverse zoom factor: ScaleRoot's local scale is 1/scale, and Scale keeps the value between 1
    /// and maxScale.
    /// </summary>
    public float scale = 1.0f;
    public float maxScale = 1000;
    public bool supportDoubleSided = false;
    /// <summary>
    /// Edge length for small instances, squared by ApproximateWorker before use. EvaluatedSmallSize
    /// receives the squared threshold the holder returns, which is why the log prints its square
    /// root.
    /// </summary>
    public double smallObjectSize = 0.5;
    double EvaluatedSmallSize = 0;
    /// <summary>
    /// Passed to GetApproximateSmallSize together with the squared smallObjectSize.
    /// MaxTrianglesTotal on the next line goes to SetSmallInstanceSize.
    /// </summary>
    public int maxTrianglesLarge = 20000; // default extent used by TrimBimSample viewer
    public int MaxTrianglesTotal = 70000; // default extent used by TrimBimSample viewer
    /// <summary>
    /// Start clears this on every platform except WebGL. Only its being non-null is read here:
    /// LoadAllModels then asks LoadFile to fetch every entry of fileNames as a URL.
    /// </summary>
    public string trimbimURL;
    /// <summary>
    /// Minimum camera travel, measured in RootObject space, before a new small-object pass starts.
    /// The query box half-size is also 1.6 times this value.
    /// </summary>
    public float geometryUpdateInterval = 5.0f;
    /// <summary>
    /// Must carry a HudController, because LoadModel writes its percentage progress there.
    /// </summary>
    public GameObject hud;

    // Start is called before the first frame update
    /////////////////////////////////////
    // Load default file
    /////////////////////////////////////
    void Start()
    {
        // Loading starts only when the first entry is non-null and longer than four characters.
        // For example, "a.trb" (5 characters) passes, while "" or ".trb" do not. fileNames must
        // hold at least one entry or the index throws.
        if (fileNames[0] != null && fileNames[0].Length > 4)
        {
            // Set before the coroutine starts, so the periodic routines stay idle in the frames
            // before its first yield.
            Loading = true;
            if (Application.platform != RuntimePlatform.WebGLPlayer)
                trimbimURL = null;

            // Must run before InitializeContainers, because it can grow fileNames and the
            // per-model arrays are sized from its length.
            ReadCommandLine();

            InitializeContainers();
            LoadAllModels();
    
        }
    }

    // Overload the files to be loaded with command line parameters
    void ReadCommandLine()
    {
        // GetCommandLineArgs puts the executable at index 0, so the scan starts at 1.
        string[] CmdLine = Environment.GetCommandLineArgs();

        // Skipped in the editor, where the argument list belongs to the editor process.
        if (CmdLine.Length > 1 && !Application.isEditor)
        {
            int read = 1;
            int write = 0;

            for (; read < CmdLine.Length; read++)
            {
                // The extension match ignores case. Example: args {app, a.trb, -x, b.TRB} with a
                // one-entry fileNames writes a.trb to slot 0, grows the array to 2 and writes
                // b.TRB to slot 1; -x is skipped. With fewer matches than existing entries, the
                // remaining entries are kept.
                if (CmdLine[read].ToUpper().EndsWith(".TRB"))
                {
                    if (write >= fileNames.Length)
                    {
                        // The array grows one slot at a time, and only when the write position
                        // passes its end.
                        Array.Resize(ref fileNames, write + 1);
                    }

                    fileNames[write] = CmdLine[read];
                    write++;
                }
            }
        }
    }

    /// <summary>
    /// Allocates one slot per file in each per-model array. Initialize and LoadModel fill the slots
    /// later.
    /// </summary>
    void InitializeContainers()
    {
        // Get the # of files to open
        // Arrays are allocated before loading the files to prevent nullpointerexceptions if loading takes too long.
        int NumberOfFiles = fileNames.Length;
        Tree = new QuantizedAxisAlignedBox3Tree[NumberOfFiles];

        Holder = new TrimBimModelHolder[NumberOfFiles];
        LineDrawer = new TrimBimLineDrawer[NumberOfFiles];
        Objects = new List<GameObject>[NumberOfFiles];
        LineObjects = new List<GameObject>[NumberOfFiles];
        SmallObjects = new List<GameObject>[NumberOfFiles];
        DeletedSmallObjects = new List<GameObject>[NumberOfFiles];
        AttributeStorage = new TrimBimAttributeViewer.AttributeStorageTrimBim[NumberOfFiles];

        // Each entry stays false until its model finishes LoadModel, so the periodic routines skip
        // models still loading.
        Visible = new bool[NumberOfFiles];

        ModelRoot = new GameObject[NumberOfFiles];

    }

    /// <summary>
    /// Coroutine that gets the bytes for one file, parses them and hands the model to LoadModel. It
    /// yields while any web request is in flight.
    /// </summary>
    IEnumerator LoadFile(int index, bool loadFromServer = false)
    {
        byte[] bytes = null;

        // Any WebGL build, or an explicit server load, fetches fileNames[index] as a URL. The
        // request is polled once per frame instead of blocking.
        if (loadFromServer || Application.platform == RuntimePlatform.WebGLPlayer)
        {
            Debug.Log(fileNames[index]);
            using (UnityWebRequest client = UnityWebRequest.Get(fileNames[index]))
            {
                UnityWebRequestAsyncOperation req = client.SendWebRequest();
                while (!req.isDone)
                {
                    yield return null;
                }

                bytes = client.downloadHandler.data;
            }
        }
        // Note: Application.platform == RuntimePlatform.OSXEditor is not defined until Unity 2017.3
        else if (Application.isEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
        {
            // Desktop players and the editor read the path from disk synchronously.
            bytes = File.ReadAllBytes(fileNames[index]);
        }else if(Application.platform == RuntimePlatform.Android)
        {
            // On Android the file is read from the APK's assets folder through a jar:file URL, so
            // the entry must be a path relative to assets.
            using (UnityWebRequest client = UnityWebRequest.Get("jar:file://" + Application.dataPath + "!/assets/" + fileNames[index]))
            {
                UnityWebRequestAsyncOperation req = client.SendWebRequest();
                while (!req.isDone)
                {
                    yield return null;
                }

                bytes = client.downloadHandler.data;
            }
        }

        // On a platform that matches none of the branches, bytes is still null when it reaches
        // TryParse. A failed parse skips Initialize, so ModelRoot stays null and the model never
        // becomes Visible.
        if (!Model.TryParse(bytes, out IModel model))
        {
            Debug.Log("Failed to parse TRB model!");
        }
        else 
        { 
            // Initialize must come before LoadModel, because it creates ModelRoot and the object
            // lists that LoadModel fills.
            Initialize(index);
            // Yielding the nested enumerator makes Unity run LoadModel to completion before this
            // coroutine resumes.
            yield return LoadModel(index, model);

            // Cleared per model, so the first model becomes interactive before later files load.
            // LoadAllFiles sets the flag again on its next iteration.
            Loading = false;
            // Just in case
            LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
        }

    }

    // Load all files
    IEnumerator LoadAllFiles(bool loadFromServer = false)
    {
        // Files load strictly one after another. A file that already has a ModelRoot is only shown
        // again, not reloaded.
        for (int index = 0; index < fileNames.Length; index++)
        {
            Loading = true;
            if (ModelRoot[index] != null)
            {
                // Already exists
                // Show
                ShowModel(index);
            }
            else
            {
                yield return LoadFile(index, loadFromServer);
            }
        }

        // Reached after the last file, including when a parse failed and LoadFile never cleared
        // the flag.
        Loading = false;
    }

    /// <summary>
    /// Tears down everything created for one model: small, retired, large and line objects, the
    /// highlight object and the model root, then the holder and line drawer themselves. The
    /// GameObjects are destroyed through the holder and drawer while those still exist. The slots
    /// are then nulled, so LoadAllFiles treats the model as absent and loads it again.
    /// </summary>
    void DestroyModel(int index)
    {
        if (SmallObjects[index] != null)
            Holder[index].Destroy(SmallObjects[index]);
        
        if (DeletedSmallObjects[index] != null)
            Holder[index].Destroy(DeletedSmallObjects[index]);
        
        if(Objects[index] != null)
            Holder[index].Destroy(Objects[index]);

        if (LineObjects[index] != null)
            LineDrawer[index].Destroy(LineObjects[index]);

        if (ToleratedObject != null)
            Holder[index].Destroy(ToleratedObject);

        if (ModelRoot[index] != null)
            Destroy(ModelRoot[index]);

        if (Holder[index] != null)
            Holder[index].Destroy();
        if (LineDrawer[index] != null)
            LineDrawer[index].Destroy();

        SmallObjects[index] = null;
        DeletedSmallObjects[index] = null;
        Objects[index] = null;
        LineObjects[index] = null;
        ToleratedObject = null;
        ModelRoot[index] = null;

        Holder[index] = null;
        LineDrawer[index] = null;
    }

    /////////////////////////////////////
    // Model initialization
    /////////////////////////////////////
    void Initialize(int index)
    {
        // The shared root chain is created once, by the first model to load, and later models
        // reuse it.
        if (RootObject == null)
        {
            RootObject = new GameObject("root");
            TranslationRoot = new GameObject("translationroot");
            ScaleRoot = new GameObject("scaleroot");

            ScaleRoot.transform.SetParent(transform,false);
            TranslationRoot.transform.SetParent(ScaleRoot.transform, false);
            RootObject.transform.SetParent(TranslationRoot.transform, false);
        }

        // Each model gets its own child root, so ShowModel can toggle the model and all its
        // generated objects at once.
        ModelRoot[index] = new GameObject("modelroot " + index.ToString());
        ModelRoot[index].transform.SetParent(RootObject.transform, false);

        // Resets the highlight to the empty value: model -1, instance -1, maximum distance.
        ToleratedId = Tuple.Create(-1, new RaycastHit(-1, double.MaxValue));
        Objects[index] = new List<GameObject>();
        LineObjects[index] = new List<GameObject>();
        SmallObjects[index] = new List<GameObject>();
        DeletedSmallObjects[index] = new List<GameObject>();
        ToleratedObject = null;

        // A zero step reapplies the current scale with clamping and sets ScaleRoot's local scale,
        // which needs the ScaleRoot created above.
        Scale(0.0f);
        // From here on Update calls the periodic routines, though they still skip this model until
        // Visible is set.
        Initialized = true;
    }

    /////////////////////////////////////
    // Model generation
    /////////////////////////////////////
    IEnumerator LoadModel(int index, IModel model)
    {
        // Coroutine that builds all renderable geometry for one parsed model. It creates the
        // holder and line drawer, builds the box tree on a worker, generates the large-object
        // batches and then the lines, and reports percent progress to the HUD between frames.
        Holder[index] = new TrimBimModelHolder(model);
        LineDrawer[index] = new TrimBimLineDrawer(model);
        AttributeStorage[index] = new TrimBimAttributeViewer.AttributeStorageTrimBim(model);
        Holder[index].SetDoubleSidedSupport(supportDoubleSided);


        var display = hud.GetComponent<HudController>();

        display.SetText("0%");

        // Gives the HUD one frame to show 0% before the heavy work starts.
        yield return null;

        if (index == 0)
        {
            // Only the first model sets OffsetVector. Each later model reuses that offset, so all
            // files share one coordinate frame.
            AdjustTerrain();
        }

        List<List<int>> batches = new List<List<int>>();
        // The worker fills this same batches list through Item2, so once the pool completes,
        // LoadModel reads the result directly.
        Tuple<int, List<List<int>>> data = new Tuple<int, List<List<int>>>(index, batches);

        // Create quantized AABB Centerpoint-tree (Multiple layers due to staggering boxes problem)
        SimpleThreadPool threadpool = new SimpleThreadPool(0, 1);
        // Tree building runs off the main thread. The loop below polls for completion once per
        // frame, so rendering continues meanwhile.
        threadpool.Execute(TreeCreationWorker, data);

        while (!threadpool.IsCompleted())
        {
            yield return null;
        }

        threadpool.Dispose();

        // Generate a batch (or more) UnityObjects containing mesh representating of large objects
        Holder[index].BeginTrimBimToUnityObjects(batches, defaultMaterial, transparentMaterial, null);

        yield return null;

        // objpos counts how many entries of Objects[index] are already parented and activated.
        // Each Continue call appends new objects, and only the tail past objpos is processed.
        int objpos = 0;
        int progress = 0;

        // Finish the createrenderbatches call
        while (Holder[index].ContinueTrimBimToUnityObjects(Objects[index], false, ref progress ))
        {
            display.SetText(progress.ToString() + "%");
            while (objpos < Objects[index].Count)
            {
                // Parenting with worldPositionStays false keeps the mesh's local coordinates, so
                // it inherits the shared scale, translation and rotation.
                Objects[index][objpos].transform.SetParent(ModelRoot[index].transform, false);
                // Takes the layer current at creation time; a later SetLayer does not change
                // objects that already exist.
                Objects[index][objpos].layer = ObjectLayer;

                Objects[index][objpos++].SetActive(true);
            }
            yield return null;
        }

        Debug.Log("Number of UnityObjects from LoadScene: " + Objects[index].Count);

        // Lines are generated only when the drawer reports it can render. Otherwise LineObjects
        // stays empty and picking finds no line hits for this model.
        if (LineDrawer[index].CanRender())
        {
            LineDrawer[index].BeginLinesToUnityObjects(null, defaultMaterial, transparentMaterial);
      
            yield return null;

            // GenerateLines
            objpos = 0;
            progress = 0;
            // Follows the same incremental pattern as the mesh loop, with objpos and progress
            // reset to zero.
            while (LineDrawer[index].ContinueLinesToUnityObjects(LineObjects[index] ,ref progress))
            {
                display.SetText(progress.ToString() + "%");
                while (objpos < LineObjects[index].Count)
                {
                    LineObjects[index][objpos].transform.SetParent(ModelRoot[index].transform, false);
                    LineObjects[index][objpos].layer = ObjectLayer;
                    LineObjects[index][objpos++].SetActive(true);
                }
                yield return null;
            }
            Debug.Log("Number of Line UnityObjects from LoadScene: " + LineObjects[index].Count);
        }

        // Clear loading text
        display.SetText("");

        // Set only after all geometry exists, which turns on small-object updates, pruning and
        // picking for this model.
        Visible[index] = true;

        // Attribute viewer stuff
        string filename = Path.GetFileNameWithoutExtension(fileNames[index]);
        // Print the fulls storaged attribute names
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(filename + " - AttributeNames");
        // Logs every attribute name, then the values of two specific properties when they exist.
        // These logs do not affect loading.
        var names = AttributeStorage[index].FindFullyQualifiedAttributeNames();
        for (int i = 0; i < names.Count; i++)
            sb.AppendLine(names[i]);
        Debug.Log(sb);

        // Easting
        var allEasts = AttributeStorage[index].GetProperties("FamilySymbol.Easting01");
        if(allEasts != null && allEasts.Count > 0)
        {
            sb.Clear();
            sb.AppendLine(filename + " - FamilySymbol.Easting01");
            for (int i = 0; i < allEasts.Count; i++)
                sb.AppendLine(allEasts[i].ToString());
            Debug.Log(sb);
        }
           
        // Northing
        var allNorths = AttributeStorage[index].GetProperties("FamilySymbol.Northing01");
        if (allNorths != null && allNorths.Count > 0)
        {
            sb.Clear();
            sb.AppendLine(filename + " - FamilySymbol.Northing01");
            for (int i = 0; i < allNorths.Count; i++)
                sb.AppendLine(allNorths[i].ToString());
            Debug.Log(sb);
        }
               
    }

    // Adjust terrain color and position
    void AdjustTerrain()
    {
        // Adjust model so that the terrain lies at the height 0 below the camera and the bounding box centroid lies in 0, 0.
        AxisAlignedBox3 boundsBox = this.Holder[0].CalculateBounds();

        Debug.Log("Model bounds min: " + boundsBox.Min);
        Debug.Log("Model bounds max: " + boundsBox.Max);
        Debug.Log("Model bounds center: " + boundsBox.Center);
        Debug.Log("Model bounds extent: " + boundsBox.Extents);

        // Negating the centre puts the model's centre at the origin once TreeCreationWorker
        // applies the offset. For example, centre (100, 50, 10) gives offset (-100, -50, -10).
        OffsetVector = -boundsBox.Center;

        // Requires a scene object named CameraRoot. Model Z maps to Unity Y and model Y to Unity
        // Z, so the camera sits ExtentZ high and back along Z by twice ExtentY, capped at 3000.
        // ExtentY 400 gives -800; ExtentY 2000 gives -3000.
        GameObject.Find("CameraRoot").transform.position = new Vector3(0, (float)boundsBox.ExtentZ, -(float)Math.Min(boundsBox.ExtentY*2.0, 3000.0));
    }

    // Worker for created a tree (for large objects the bounding box corners are used as the point, for small objects the bounding box centerpoint is used)
    void TreeCreationWorker(System.Object state)
    {
        // Runs on the pool thread started by LoadModel; startTime only feeds the timing log.
        DateTime startTime = DateTime.Now;
        var data = (Tuple<int, List<List<int>>>)state;
        int index = data.Item1;
        // The offset is applied before CalculateBounds, so the bounds, the tree boxes and later
        // meshes all use the recentred coordinates.
        Holder[index].SetModelOffset(OffsetVector);
        LineDrawer[index].SetModelOffset(OffsetVector);
        // The small-size estimate runs in parallel with bounds and tree building.
        Thread approximateThread = new Thread(ApproximateWorker);
        approximateThread.Start(index);

        var bounds = Holder[index].CalculateBounds(null, out List<InputBox> inputs);
        Tree[index] = new QuantizedAxisAlignedBox3Tree(inputs);

        // The Join must come before EvaluatedSmallSize is read, because the other thread writes
        // that field.
        approximateThread.Join();

        Debug.Log("Instances / actual size of small objects: " + inputs.Count +" / " + Math.Sqrt(EvaluatedSmallSize));
        // Called before CreateBatchingSections runs its FilterLargeObjects queries.
        Holder[index].SetSmallInstanceSize(EvaluatedSmallSize, MaxTrianglesTotal);

        List<int>[] batches = CreateBatchingSections(index, bounds);

        // An instance that falls in several query boxes is kept only in the first batch that
        // returns it. For example, batches {1,2} and {2,3} become {1,2} and {3}.
        Dictionary<int, bool> largers = new Dictionary<int, bool>();
        for (int i = 0; i < batches.Length; i++)
        {
            List<int> filtertered = new List<int>(inputs.Count/batches.Length);
            foreach (int item in batches[i])
            {
                if (largers.ContainsKey(item))
                    continue;
                filtertered.Add(item);
                largers.Add(item, true);
            }
            batches[i] = filtertered;
            
        }
        // With no large instances the shared list stays empty, so LoadModel starts batching with
        // nothing to convert.
        if (largers.Count < 1)
            return;

        for (int i = 0; i < batches.Length; i++)
            data.Item2.Add(batches[i]);

        Debug.Log("Tree time: " + (DateTime.Now.Subtract(startTime)).TotalSeconds);
    }

    /// <summary>
    /// Writes the shared EvaluatedSmallSize, which TreeCreationWorker reads only after joining this
    /// thread. Example: smallObjectSize 0.5 is passed on as 0.25.
    /// </summary>
    void ApproximateWorker(System.Object state)
    {
        int index = (int)state;
        double apliedSize = this.smallObjectSize * this.smallObjectSize;
        EvaluatedSmallSize = Holder[index].GetApproximateSmallSize(apliedSize, maxTrianglesLarge);
    }

    /// <summary>
    /// Splits the large instances into four spatial batches by box-querying the tree and filtering
    /// each result to large objects. The first box runs from Min to the centre raised by ExtentZ,
    /// and the second from the centre lowered by ExtentZ to Max. The third and fourth are the
    /// second box moved back along X or Y by that extent. TreeCreationWorker resolves overlaps
    /// between them.
    /// </summary>
    List<int>[] CreateBatchingSections(int index, AxisAlignedBox3 bounds)
    {
        return new[]
        {
            // Picks up the top left part of the model
            Holder[index].FilterLargeObjects(Tree[index].BoxQuery(new AxisAlignedBox3(bounds.Min, bounds.Center+new Tekla.Common.Geometry.Vector3(0, 0, bounds.ExtentZ)))),

            // Picks up the top right part of the model
            Holder[index].FilterLargeObjects(Tree[index].BoxQuery(new AxisAlignedBox3(bounds.Center-new Tekla.Common.Geometry.Vector3(0, 0, bounds.ExtentZ), bounds.Max))),

            // Picks up the bottom left part of the model
            Holder[index].FilterLargeObjects(Tree[index].BoxQuery(new AxisAlignedBox3(bounds.Center-new Tekla.Common.Geometry.Vector3(bounds.ExtentX, 0, bounds.ExtentZ),
                                         bounds.Max - new Tekla.Common.Geometry.Vector3(bounds.ExtentX, 0, 0)))),

            // Picks up the bottom right part of the model
            Holder[index].FilterLargeObjects(Tree[index].BoxQuery(new AxisAlignedBox3(bounds.Center-new Tekla.Common.Geometry.Vector3(0, bounds.ExtentY, bounds.ExtentZ),
                                         bounds.Max - new Tekla.Common.Geometry.Vector3(0, bounds.ExtentY, 0))))

        };
    }

    /////////////////////////////////////
    /// Zoom / Rotate / Move
    /////////////////////////////////////
    public void Scale(float newscale)
    {
        // Modify and ensure not out of bounds
        scale += newscale;
        // Example: scale 900 plus a step of 200 clamps to maxScale 1000, giving local scale 0.001.
        // A result below 1 becomes 1, so local scale never exceeds 1.
        if (scale > maxScale)
            scale = maxScale;
        else if (scale < 1)
            scale = 1;

        ScaleRoot.transform.localScale = new Vector3(1.0f / scale, 1.0f / scale, 1.0f / scale);
    }

    /// <summary>
    /// Translate with no space argument works in TranslationRoot's own local space, and the
    /// movement is negated, so the model moves opposite to the requested direction.
    /// </summary>
    public void Move(Vector3 movement)
    {
        // A thing to notice; TranslationRoot-element is scaled with ScaleRoot, and since we are changing the local translation
        // all translations now occur in the scaled local space. Need to scale the modifications accordingly.
        TranslationRoot.transform.Translate(-movement);
    }

    /// <summary>
    /// Rebuilds the rotation from the running total. This replaces any rotation that RotateAround
    /// left on RootObject but keeps the position it moved to.
    /// </summary>
    public void Rotate(float rot)
    {
        // Rotate around the root entitys local Y-axis.
        Rotation += rot;
        RootObject.transform.rotation = Quaternion.AngleAxis(Rotation, Vector3.up);
    }

    /// <summary>
    /// Spins RootObject around the vertical line through the main camera, changing both its
    /// position and rotation. It does nothing before Initialize creates the root.
    /// </summary>
    public void RotateAround(float rot)
    {
        if (RootObject != null)
            RootObject.transform.RotateAround(Camera.main.transform.position, Vector3.up, rot);
    }

    /////////////////////////////////////
    /// Small Object Optimization
    /////////////////////////////////////
    IEnumerator GenerateGeometry(List<Tuple<int, List<int>>> modelIdSmallIdPairs, Tekla.Common.Geometry.Vector3 cameraPos)
    {
        // Coroutine that UpdateGeometries starts with (model index, small instance ids) pairs. For
        // each model it turns the ids into new GameObjects over several frames and only then
        // retires the previous set, so old and new small objects overlap briefly instead of
        // leaving a gap.
        foreach (var pair in modelIdSmallIdPairs)
        {
            DateTime startTime = DateTime.Now;
            int index = pair.Item1;

            // The old set is copied before the clear, because ContinueTrimBimToUnityObjects
            // appends the new objects to the same list.
            List<GameObject> previousSmallObjects = new List<GameObject>(SmallObjects[index]);
            SmallObjects[index].Clear();

            Holder[index].BeginTrimBimToUnitySmallObjects(pair.Item2);

            yield return null;

            // CanceledSmallObjects is read again on every Continue call, so a cancel raised by
            // UpdateGeometries reaches the holder at its next step.
            int objpos = 0;
            int progress = 0;

            // Finish the createrenderbatches call
            while (Holder[index].ContinueTrimBimToUnityObjects(SmallObjects[index], CanceledSmallObjects, ref progress))
            {
                while (objpos < SmallObjects[index].Count)
                {
                    SmallObjects[index][objpos].transform.SetParent(ModelRoot[index].transform, false);
                    SmallObjects[index][objpos].layer = ObjectLayer;
                    SmallObjects[index][objpos++].SetActive(true);
                }
                yield return null;
            }

            // Clear the previous era
            int count = 0;
            foreach (GameObject obj in previousSmallObjects)
            {
                obj.SetActive(false);
                DeletedSmallObjects[index].Add(obj);
                // Yields when the count before incrementing is a multiple of 50, that is, at the
                // 1st, 51st and 101st object, spreading the deactivation of large sets over
                // frames.
                if (count++ % 50 == 0)
                    yield return null;
            }

            Debug.Log("Small objects created " + SmallObjects[index].Count +" in " + (DateTime.Now.Subtract(startTime)).TotalSeconds);
        }
        // Both flags are cleared after all pairs are done. That lets UpdateGeometries destroy the
        // retired objects and start the next pass.
        Generating = false;
        CanceledSmallObjects = false;
    }

    /// <summary>
    /// Asks each visible holder to prune its internal structures; skipped entirely while loading or
    /// generating.
    /// </summary>
    void PruneData()
    {
        if (Loading || Generating)
            return;

        for (int i = 0; i < fileNames.Length; i++)
        {
            if(Visible[i])
            {
                Holder[i].PruneDataStructures();
            }
        }
    }

    /// <summary>
    /// Runs every 20th frame. It first destroys retired small objects. Then, if the camera moved
    /// far enough, it either cancels a running generation or queries each visible model's tree
    /// around the camera and starts GenerateGeometry for the small instances found.
    /// </summary>
    void UpdateGeometries()
    {
        // Halt updates if loading or generating bigger batches of geometry

        if (Loading || CanceledSmallObjects)
            return;

        // Destroy previously small following objects
        if(!Generating)
        {
            // Destruction and new generation never happen in the same tick. A tick that destroys
            // anything returns, and generation waits for the next call.
            bool hasRemovingObjects = false;
            for (int i = 0; i < fileNames.Length; i++)
            {
                if (Visible[i])
                {
                    if(DeletedSmallObjects[i].Count > 0)
                    {
                        Holder[i].Destroy(DeletedSmallObjects[i]);
                        DeletedSmallObjects[i].Clear();
                        // Return and continue 
                        hasRemovingObjects = true;
                    }
                }
            }
            // do not try to destroy and generate on the same frame
            if(hasRemovingObjects)
                return; 
        }

        // Get head position
        Vector3 cameraPos = Camera.main.transform.position + Camera.main.transform.forward * 0.3f;

        // Transform point to model coordinates
        cameraPos = RootObject.transform.InverseTransformPoint(cameraPos);

        // Example with geometryUpdateInterval 5: moving 3 units since the last pass returns here,
        // while moving 6 continues. Distances are measured in RootObject space, so zoom changes
        // them.
        if ((cameraPos - LastCameraPosUpdated).magnitude < geometryUpdateInterval)
            return;

        // A pass is already running and the camera has moved away, so cancellation is requested
        // and the position is reset. A new pass starts once GenerateGeometry clears the flags; the
        // early return at the top waits until then.
        if (Generating)
        {
            Debug.Log("Cancel small objects generation.");
            CanceledSmallObjects = true;
            LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
            return;
        }

        LastCameraPosUpdated = cameraPos;
        // Create boundingbox to represent the area to query
        // Unity is Y-up and the model space is Z-up, so Y and Z are swapped when crossing between
        // the two. The same swap appears in every ray and hit conversion below.
        Tekla.Common.Geometry.Vector3 convertedCameraPos = new Tekla.Common.Geometry.Vector3(cameraPos.x, cameraPos.z, cameraPos.y);
        // Half-size of the query cube. With interval 5 the box reaches 8 units each way, making a
        // 16-unit cube around the camera.
        var space = this.geometryUpdateInterval * 1.6;

        Tekla.Common.Geometry.Vector3 boundsize = new Tekla.Common.Geometry.Vector3(space, space, space);
        var world = new AxisAlignedBox3(convertedCameraPos - boundsize, convertedCameraPos + boundsize);

        List<Tuple<int, List<int>>> modelAndInstancePairs = new List<Tuple<int, List<int>>>();
        // Query the CP-tree
        for (int i = 0; i < fileNames.Length; i++)
        {
            // Do not compute anything for invisible models
            if (Visible[i])
            {
                // BoxQuery returns both large and small candidates, and FilterSmallObjects keeps
                // only the small ones.
                var queryResults = Tree[i].BoxQuery(world);
                var smallItems = Holder[i].FilterSmallObjects(queryResults);

                // As long as the first model is the map, layer logic is not dependent on the model
                if (i == 0 && LayerIndex != -1)
                {
                    // FilterLayers pairs each id with the layer at the same position in this list.
                    var layers = Holder[i].GetLayers(smallItems);
                    smallItems = FilterLayers(smallItems, layers, LayerIndex);
                }

                if (smallItems.Count > 0)
                {
                    modelAndInstancePairs.Add(new Tuple<int, List<int>>(i, smallItems));
                }
            }
        }

        if (modelAndInstancePairs.Count > 0)
        {
            Debug.Log("Begin small objects generation.");
            // Generating is set before the coroutine starts, so the following ticks skip deletion
            // and treat further movement as a cancel.
            Generating = true;
            CanceledSmallObjects = false;
            StartCoroutine(GenerateGeometry(modelAndInstancePairs, convertedCameraPos));
        }
    }

    /////////////////////////////////////
    /// Ray pick
    /////////////////////////////////////
    public bool GetControllerFocusDetails(Vector3 startPoint, Vector3 endPoint, out Tuple<Vector3, Vector3> result)
    {
        // Computes where a pointer from startPoint toward endPoint should end: at the nearest
        // large-object hit, 20 units out when there is none, or at a line hit point whenever a
        // line is hit. Returns false with zero vectors while loading.
        if (Loading)
        {
            result = Tuple.Create(new Vector3(), new Vector3());
            return false;
        }

        // Get head position and direction
        Vector3 pos = startPoint;
        // The direction is normalized, then the ray is converted into model space with the Y/Z
        // swap, matching the tree's coordinates.
        Vector3 dir = (endPoint - startPoint).normalized;

        // Transform point and direction to model coordinates
        pos = RootObject.transform.InverseTransformPoint(pos);
        dir = RootObject.transform.InverseTransformVector(dir);

        Tekla.Common.Geometry.Vector3 convertedDir = new Tekla.Common.Geometry.Vector3(dir.x, dir.z, dir.y);

        Ray3 ray = new Ray3(new Tekla.Common.Geometry.Vector3(pos.x, pos.z, pos.y), convertedDir.GetNormalized());

        RaycastHit largeObject = new RaycastHit(-1, double.MaxValue);
        RaycastHit smallObject = new RaycastHit(-1, double.MaxValue);

        // The nearest hits are tracked across all visible models by comparing distances, so the
        // closest object of any file wins.
        for (int i = 0; i < fileNames.Length; i++)
        {
            if (Visible[i])
            {
                // RayQuery against the tree and divide to large and small items
                var treeCandidates = Tree[i].RayQuery(ray);

                List<int> largeHits = new List<int>();
                List<int> linehits = new List<int>();
                foreach (var item in treeCandidates)
                {
                    // Instances the holder draws as meshes count as large hits. Any other instance
                    // counts only if the line drawer draws it.
                    if (Holder[i].IsInstanceDrawn(item))
                    {
                        largeHits.Add(item);
                        continue;
                    }

                    if (LineDrawer[i].IsInstanceDrawn(item))
                        linehits.Add(item);
                }

                // Has hits against large objects.
                if (largeHits.Count > 0)
                {
                    // Pick the closest
                    var candidate = Holder[i].Pick(largeHits, ray);
                    if (candidate.InstanceID != -1 && candidate.Distance < largeObject.Distance)
                        largeObject = candidate;
                }
                // Has hits against line objects
                if (linehits.Count > 0)
                {
                    // Pick the closest candidate
                    var candidate = LineDrawer[i].Pick(linehits, ray, 0.5);
                    if (candidate.InstanceID != -1 && candidate.Distance < smallObject.Distance)
                        smallObject = candidate;
                }
            }
        }

        float length = 20.0f;

        if (largeObject.InstanceID != -1)
        {
            // Distance is the ray parameter t along the normalised ray, so it is the pointer length.
            // With no large hit, the length stays at 20.
            length = (float)largeObject.Distance;
        }

        Vector3 endPos = startPoint + (endPoint - startPoint).normalized * (length);
        // The returned normal is always world up.
        result = new Tuple<Vector3, Vector3>(endPos, Vector3.up);

        // A line hit replaces the endpoint whether or not it is nearer than the large hit. Its
        // model-space point is swapped back to Y-up and converted to world space through
        // RootObject.
        if(smallObject.InstanceID != -1)
        {
            Vector3 supposedHit = RootObject.transform.TransformPoint(new Vector3((float)smallObject.HitPoint.X, (float)smallObject.HitPoint.Z, (float)smallObject.HitPoint.Y));
            result = new Tuple<Vector3, Vector3>(supposedHit, Vector3.up);
        }
        return true;
    }

    /////////////////////////////////////
    /// Selection
    /////////////////////////////////////
    void UpdateToleration(Vector3 camPosF, Vector3 camDirF)
    {
        // Highlights the instance hit by a ray. It casts the ray against each visible model the
        // same way as GetControllerFocusDetails, prefers a line hit over a large-object hit, and
        // replaces the highlight copy only when the target has changed. ToleratedId records the
        // result for SelectInstance.
        if (Loading)
            return;

        /////////////////////
        // Near object selection
        /////////////////////

        // Transform point to model coordinates
        camPosF = RootObject.transform.InverseTransformPoint(camPosF);
        camDirF = RootObject.transform.InverseTransformVector(camDirF);

        Tekla.Common.Geometry.Vector3 convertedDir = new Tekla.Common.Geometry.Vector3(camDirF.x, camDirF.z, camDirF.y);

        Ray3 ray = new Ray3(new Tekla.Common.Geometry.Vector3(camPosF.x, camPosF.z, camPosF.y), convertedDir.GetNormalized());

        // If moving, or not, decids whether to change toleration
        Tuple<int, RaycastHit> smallObject = Tuple.Create(-1, new RaycastHit(-1, double.MaxValue));
        Tuple<int, RaycastHit> largeObject = Tuple.Create(-1, new RaycastHit(-1, double.MaxValue));

        for (int i = 0; i < fileNames.Length; i++)
        {
            if (Visible[i])
            {
                // RayQuery against the tree and divide to large and small items
                var treeCandidates = Tree[i].RayQuery(ray);

                // camtest
                if(i == 0 && LayerIndex != -1)
                {
                    // Only model 0 is layer-filtered, and only while LayerChooser has a layer
                    // selected.
                    List<int> t = new List<int>(treeCandidates);
                    var layers = Holder[i].GetLayers(t);

                    treeCandidates = FilterLayers(t, layers, LayerIndex);
                }

                List<int> largeHits = new List<int>();
                List<int> linehits = new List<int>();
                foreach(var item in treeCandidates)
                {
                    if(Holder[i].IsInstanceDrawn(item))
                    {
                        largeHits.Add(item);
                        continue;
                    }

                    if (LineDrawer[i].IsInstanceDrawn(item))
                        linehits.Add(item);
                }

                // Has hits against large objects.
                if (largeHits.Count > 0)
                {
                    // Pick the closest
                    var candidate = Holder[i].Pick(largeHits, ray);
                    if (candidate.InstanceID != -1 && candidate.Distance < largeObject.Item2.Distance)
                        largeObject = Tuple.Create(i, candidate);
                }
                // Has hits against line objects
                if(linehits.Count > 0)
                {
                    // Pick the closest candidate
                    var candidate = LineDrawer[i].Pick(linehits, ray, 0.5);
                    if (candidate.InstanceID != -1 && candidate.Distance < smallObject.Item2.Distance)
                        smallObject = Tuple.Create(i, candidate);
                }
            }
        }

        // In no movement cases, do not calculate
        if (!ToleratedToLine && largeObject.Item1 == ToleratedId.Item1 && largeObject.Item2.InstanceID == ToleratedId.Item2.InstanceID && smallObject.Item2.InstanceID == -1)
            return;

        // The two early returns keep the existing highlight in two cases: the same large object is
        // still hit with no line hit, or the same line is hit with no large hit. When a line and a
        // large object are hit at once, the highlight is rebuilt on every call.
        if (ToleratedToLine && smallObject.Item1 == ToleratedId.Item1 && smallObject.Item2.InstanceID == ToleratedId.Item2.InstanceID && largeObject.Item2.InstanceID == -1)
            return;

        if (ToleratedObject != null)
        {
            // The old highlight belongs to the model stored in ToleratedId, so it is destroyed
            // before that id is replaced by the new target.
            Holder[ToleratedId.Item1].Destroy(ToleratedObject);
        }
        ToleratedObject = null;

        if (smallObject.Item2.InstanceID != -1)
        {
            ToleratedToLine = true;

            ToleratedObject = LineDrawer[smallObject.Item1].Create(smallObject.Item2.InstanceID, selectedMaterial);
            ToleratedObject.transform.SetParent(ModelRoot[smallObject.Item1].transform, false);
            ToleratedObject.SetActive(true);

            Debug.Log("Selected line: " + smallObject.Item2.InstanceID);
        }
        else
        {
            ToleratedToLine = false;
        }

        // A large object is highlighted only when no line was hit.
        if (!ToleratedToLine && largeObject.Item2.InstanceID != -1)
        {
            ToleratedObject = Holder[largeObject.Item1].Create(largeObject.Item2.InstanceID, selectedMaterial);
            ToleratedObject.transform.SetParent(ModelRoot[largeObject.Item1].transform, false);
            ToleratedObject.SetActive(true);
            Debug.Log("Selected: " + largeObject.Item2.InstanceID + " distance: " + largeObject.Item2.Distance);
        }
        else
        {
            Debug.Log("Unselected");
        }

        // When neither kind was hit, ToleratedId becomes (-1, no hit), which SelectInstance reads
        // as nothing selected.
        if(ToleratedToLine)
            ToleratedId = smallObject;
        else
            ToleratedId = largeObject;

    }


    public bool SelectInstance(Ray headRay, out ValueTuple<BaseIdentifier, IList<TrimBimAttributeViewer.IPropertySet>> result)
    {
        // Updates the highlight from the head ray, then resolves the highlighted instance to its
        // entity, identifier and property sets. Returns false with (null, null) when nothing is
        // highlighted.
        result = (null, null);

        UpdateToleration(headRay.origin, headRay.direction);

        if (ToleratedId.Item2.InstanceID != -1)
        {
            // Maps instance id → entity → identifier; the same entity id also keys the attribute
            // lookup.
            uint entity = Holder[ToleratedId.Item1].GetEntityByID(ToleratedId.Item2.InstanceID);
            BaseIdentifier identifier = Holder[ToleratedId.Item1].GetIdentifierByEntity(entity);

            IList<TrimBimAttributeViewer.IPropertySet> propertySet = AttributeStorage[ToleratedId.Item1].GetPropertySets(entity);

            result = (identifier, propertySet);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows again a model that is already loaded: reactivates its root and forces the next
    /// small-object pass.
    /// </summary>
    void ShowModel(int index)
    {
        Visible[index] = true;
        ModelRoot[index].SetActive(true);

        // Just in case
        LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
    }

    /// <summary>
    /// Throws until the first model's Initialize has created RootObject.
    /// </summary>
    public Transform GetModelTransform()
    {
        return RootObject.transform;
    }

    /// <summary>
    /// Public entry point for starting or restarting loading. Files that already have a ModelRoot
    /// are only shown, and a non-null trimbimURL switches LoadFile to web requests.
    /// </summary>
    public void LoadAllModels()
    {
        Loading = true;
        // Load all models
        String filename = Path.GetFileNameWithoutExtension(fileNames[0]);
        StartCoroutine(LoadAllFiles(trimbimURL != null));
    }

    public void SetLayer(int layer)
    {
        // Applies only to objects created afterwards; existing GameObjects keep their layer.
        ObjectLayer = layer;
    }

    // camtest
    private List<int> FilterLayers(IList<int> ids, IList<int> layers, int layerIndex)
    {
        // Keeps the ids whose layer at the same position equals layerIndex. Example: ids {7, 9,
        // 12} with layers {0, 2, 0} and layerIndex 0 gives {7, 12}. layers must have at least as
        // many entries as ids.
        List<int> filtererd = new List<int>();
        for (int i = 0; i < ids.Count; i++)
        {
            if(layers[i] == layerIndex)
            {
                filtererd.Add(ids[i]);
            }
        }
        return filtererd;
    }
    //camtest
    IEnumerator LayerGenerator(int index, int layerIndex)
    {

        // Rebuilds this model's line objects, plus its large objects when a layer is chosen, for
        // the given layer. Existing lines are destroyed first. With layerIndex -1 the filter list
        // stays null, which is the same argument LoadModel passes to draw all lines.
        LineDrawer[index].Destroy(LineObjects[index]);
        LineObjects[index].Clear();


        List<int> filtererdLines = null;
        yield return null;

        int objpos = 0;
        int progress = 0;

        // For a real layer, the large objects are regenerated from the holder's current
        // large-object batches, filtered per batch. They go into TempObjects instead of Objects,
        // while LayerChooser keeps the originals hidden.
        if (layerIndex != -1)
        {
            var actuals = Holder[index].GetActualLargeObjects();
            List<List<int>> filtered = new List<List<int>>();
            foreach (var item in actuals)
            {
                var layers = Holder[index].GetLayers(item);

                filtered.Add(FilterLayers(item, layers, layerIndex));
            }
            Holder[index].BeginFilterLargeObjectsToUnityObjects(filtered);

            // Finish the createrenderbatches call
            while (Holder[index].ContinueTrimBimToUnityObjects(TempObjects, false, ref progress))
            {
                while (objpos < TempObjects.Count)
                {
                    TempObjects[objpos].transform.SetParent(ModelRoot[index].transform, false);
                    TempObjects[objpos].layer = ObjectLayer;
                    TempObjects[objpos++].SetActive(true);
                }
                yield return null;
            }

            // Line instances get the same layer filter.
            var instances = LineDrawer[index].GetSupportedInstaces();
            var instlayers = Holder[index].GetLayers(instances);
            filtererdLines = FilterLayers(instances, instlayers, layerIndex);
        }

        if (LineDrawer[index].CanRender())
        {
            LineDrawer[index].BeginLinesToUnityObjects(filtererdLines, defaultMaterial, transparentMaterial);

            yield return null;

            // GenerateLines
            objpos = 0;
            // progress is not reset here, so it continues from the value the mesh loop left.
            while (LineDrawer[index].ContinueLinesToUnityObjects(LineObjects[index],ref progress))
            {
                while (objpos < LineObjects[index].Count)
                {
                    LineObjects[index][objpos].transform.SetParent(ModelRoot[index].transform, false);
                    LineObjects[index][objpos].layer = ObjectLayer;
                    LineObjects[index][objpos++].SetActive(true);
                }
                yield return null;
            }
        }

        // Small objects are retired rather than destroyed. UpdateGeometries destroys them later,
        // and the reset position forces a new pass that applies the layer filter.
        foreach (var item in SmallObjects[index])
        {
            item.SetActive(false);
            DeletedSmallObjects[index].Add(item);
        }

        SmallObjects[index].Clear();

        LastCameraPosUpdated = new Vector3(-100000, -100000, -100000);
        // Clears the flag LayerChooser set before starting this coroutine.
        Generating = false;
    }

    // camtest
    private void LayerChooser()
    {
        // Steps the layer filter on model 0 from -1 (off) through 0 … count-1 and back to -1.
        // Example with three layers: -1→0 hides all large objects; 0→1 and 1→2 replace
        // TempObjects; 2→3 reaches the count, resets to -1 and reactivates the originals. Skipped
        // while loading or generating.
        if (Loading || Generating)
            return;

        var layers = Holder[0].GetLayers();

        if (LayerIndex == -1)
        {
            // Hide all objects
            LayerIndex = 0;

            foreach (var item in Objects[0])
            {
                item.SetActive(false);
            }
            Debug.Log("Layers:");
            foreach (var item in layers)
            {
                Debug.Log(("" + item));
            }
        }
        // Remove the filter and restore all the large objects
        else
        {
            // Before moving to the next layer, drops the holder's filter and destroys the filtered
            // objects built for the previous one.
            Holder[0].RemoveLargeObjectsFilter();
            Holder[0].Destroy(TempObjects);
            TempObjects.Clear();

            // Otherwise choose the next layer
            LayerIndex++;
            if (LayerIndex >= layers.Count)
            {
                LayerIndex = -1;

                // Wrap back if at the end
                foreach (var item in Objects[0])
                {
                    item.SetActive(true);
                }
            }
        }

        if(LayerIndex >= 0)
        {
            Debug.Log("Filter: " + layers[LayerIndex]);
        }
        else
        {
            Debug.Log("No filter. ");
        }

        // Generate new lines
        Generating = true;
        // Generating is set first, so pruning and another layer step wait until LayerGenerator
        // finishes.
        StartCoroutine(LayerGenerator(0, LayerIndex));
    }

    void OnApplicationQuit()
    {
        Debug.Log("Destroying resources...");
        // Only models that got a ModelRoot are destroyed; slots whose file failed to parse are
        // skipped.
        for (int i = 0; i < fileNames.Length; i++)
        {
            if (ModelRoot[i] != null)
            {
                DestroyModel(i);
            }
        }
        Debug.Log("...All resources destroyed");
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing runs until the first model's Initialize.
        if (!Initialized)
            return;

        CurrentFrame++;

        // Geometry updates run every 20th frame. Pruning runs on multiples of 999 that are not
        // also multiples of 20, so frame 999 prunes but frame 19980 does not.
        if (CurrentFrame % 20 == 0)
        {
            UpdateGeometries();
            
        }
        else if (CurrentFrame % 999 == 0)
        {
            PruneData();
        }
    }
}
