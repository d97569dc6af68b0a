/// <summary>
/// Kinds of deletable content, numbered 0 through 18 with no shared values, from Default and
/// TaskSelection up to ViewStates.
/// </summary>
public enum DeletePriority
{
    Default = 0,
    TaskSelection = 1,
    SequenceKeyframes = 2,
    Sequences = 3,
    ProjectObjects = 4,
    ProjectObjectData = 5,
    Shapes = 6,
    Annotations = 7,
    SelectionSets = 8,
    ProjectUsers = 9,
    Resources = 10,
    ResourceData = 11,
    Imports = 12,
    Materials = 13,
    ArViews = 14,
    LocationMarkers = 15,
    GroundAnchor = 16,
    LiveAsBuilt = 17,
    ViewStates = 18,
}
