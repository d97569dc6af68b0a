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
    ContextualInput
}
