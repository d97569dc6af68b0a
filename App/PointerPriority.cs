using UnityEngine;
using UnityEngine.EventSystems;

using Lorsania;


/// <summary>
/// Values are implicit from 0, so reordering or inserting members shifts priorities.
/// </summary>
public enum PointerPriority
{
    SceneOverlayCanvas,
    Camera,
    CameraTouchControls,

    ProjectLocation,

    Selection,
    SubSelection,

    GroundPlaneSelection,
    InteractiveSelection,

    TransformGizmo,

    ObjectPlacement,

    ScenePositionPicker,
    MeasuringToolController,


    MarqueeSelector,
    Annotations,
    Tool,
    Sectioning,
    NavCube,
    ContextualInput,

    // Names the callers use for their handlers' places above; each equals the member named after
    // that handler, so the order stays the one above.
    Middle = SceneOverlayCanvas,
    Default = Camera,
    GeneralSceneMeshes = Camera,
    Delayed = CameraTouchControls,
    Foreground = ProjectLocation,
    Minor = Selection,
    Last = SubSelection,
    ObjectPlacerInGui = ObjectPlacement,
    ObjectPlaced_Down = ScenePositionPicker,
    ActionTool = MarqueeSelector,
    SceneObjectPlacement = Annotations,
    Draw = Tool,
    Scene = Sectioning,
    CoordInput = ContextualInput,
}
