/*
 * Shared enumerations for playback, timelines, shape tools, inspector panels and transforms, plus
 * a small value struct for a keyframe's display state. Some enums fix their integer values
 * explicitly; the rest number their members in declaration order.
 */
using Deets;

public enum PingType
{
    InOutQuad,
    Bezier,
    Parametric,
}

public enum InstrumentPathRange
{
    TimelineBounds,
    Hour,
    Day,
    Week,
    Month
}

public enum ResourceKeyframeItemType
{
    None = 0,
    Keyframe = 1,
    Interpolation = 2,
}
public enum ResourceTimelineMode
{
    Animation = 0,
    Resource = 1,
}
public enum ShapeToolClickOperation
{
    None,
    Place,
    Select,
    Bifurcate
}
public enum ProgrammeState
{
    None,
    Loading,
    Loaded
}
public enum TaskTimelineMode
{
    Cake = 0,
    Gantt = 1,
    Dot = 2
}
public enum TimelineFilterMode
{
    ShowAll = 0,
    SceneFilter = 1,
    BIMSelection = 2
}
/// <summary>
/// Values follow declaration order from Actions = 0, so Transform = 1, SelectableTask = 2 and
/// BIMConflicts = 3. Inserting a member renumbers every member after it.
/// </summary>
public enum InspectorPanelPriority
{
    Actions,
    Transform,
    SelectableTask,

    BIMConflicts,
    BIMProperties,
    Appearance,
    Visualisation,
    RenderMaterial,
    MaterialProperties,
    MaterialAssignments,
    LaB,
    StreamingObjectInfo,
    LaBAlarm,
    LaBAlert,
    StreamingObjectAppearance,
    StreamingObjectMetaData,
    StreamingObjectStatusData,

    Import,
    ProjectFile,
    ProjectUser,

    ResourceActions,
    ResourceAnimation,
    ResourceMount,
    ResourcePath,
    ResourceDeployment,
    AnnotationSettings,
    Shape,
    AutomationSettings,
    Sequence,
    ARView,
    SelectionSets,
    LocationMarkers,
    VisibilitySets,
    ViewState,
    Tasks,
    MeshDetails,
    Exception,
    EditorUtilities
}
/// <summary>
/// Each value is a single bit: Position = 1 and Rotation = 2. All is 1 | 2 = 3, so a test such as
/// (mode &amp; Position) != 0 holds for both Position and All.
/// </summary>
public enum TransformCopyMode
{
    Position = 1 << 0,
    Rotation = 1 << 1,
    All = Position | Rotation
}
public enum TransformField
{
    PositionX,
    PositionY,
    PositionZ,
    RotationX,
    RotationY,
    RotationZ
}
/// <summary>
/// An unset value is the previous member plus one. Second and Realtime are both 0, Minute is 1 and
/// Year is 6. Turning 0 back into a name can give either Second or Realtime.
/// </summary>
public enum TimelinePlaybackSpeed
{
    [DisplayName("S")]
    Second,
    /// <summary>The slowest step: one stream second per real second.</summary>
    Realtime = Second,
    [DisplayName("MI")]
    Minute,
    [DisplayName("H")]
    Hour,
    [DisplayName("D")]
    Day,
    [DisplayName("W")]
    Week,
    [DisplayName("MO")]
    Month,
    [DisplayName("Y")]
    Year
}
public struct KeyFrameState
{
    public UnityEngine.Color Color;
    public bool IsSelected;
    public bool CanDrag;
    public double Position;
}
