/*
 * Bundles the services shared by the shape tool's parts into one object, so a view can resolve a
 * single dependency. ShapeToolSelectionView resolves it in Awake and reads Selection,
 * TransformGizmo and PointerTarget from it. Every field is readonly and assigned only in the
 * constructor, so the services fixed at construction stay for the object's whole lifetime.
 */
using Zenject;

public class ShapeToolReferences
{
    public readonly IToolController ToolController;
    public readonly VALVIDEX.Placement.ISceneRaycaster SceneRaycaster;
    public readonly ISelectionTypeController SelectionTypeController;
    public readonly IKeyInputManager KeyInputManager;
    public readonly IPointerManager PointerManager;
    public readonly RuntimeGizmos.ITransformGizmo TransformGizmo;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly IShapeToolContextualInput ContextualInput;
    public readonly IShapeToolSelection Selection;
    public readonly IShapeToolSnapping Snapping;
    public readonly IShapeToolState State;
    public readonly IShapeToolTarget PointerTarget;
    public readonly IInstantiator Instantiator;

    /// <summary>
    /// Takes all thirteen services in order and stores each one unchanged; no argument is checked
    /// for null.
    /// </summary>
    public ShapeToolReferences(IToolController toolController, VALVIDEX.Placement.ISceneRaycaster sceneRaycaster, ISelectionTypeController selectionTypeController, IKeyInputManager keyInputManager, IPointerManager pointerManager, RuntimeGizmos.ITransformGizmo transformGizmo, ICoroutineRunner coroutineRunner, IShapeToolContextualInput contextualInput, IShapeToolSelection selection, IShapeToolSnapping snapping, IShapeToolState state, IShapeToolTarget pointerTarget, IInstantiator instantiator)
    {
        this.ToolController = toolController;
        SceneRaycaster = sceneRaycaster;
        SelectionTypeController = selectionTypeController;
        this.KeyInputManager = keyInputManager;
        this.PointerManager = pointerManager;
        TransformGizmo = transformGizmo;
        this.CoroutineRunner = coroutineRunner;
        this.ContextualInput = contextualInput;
        Selection = selection;
        Snapping = snapping;
        State = state;
        PointerTarget = pointerTarget;
        this.Instantiator = instantiator;
    }
}
