using UnityEngine;

using Lorsania;


/// <summary>
/// Members take implicit values from 0, so inserting or reordering one renumbers every member after
/// it and changes how handlers are ordered.
/// </summary>
public enum KeyInputPriority
{
    DevConsole,
    ClickButtonOnEnter,
    FocusCamera,
    Camera,
    ResourceTimelineFocus,
    TaskTimelineFocus,
    ApplicationMenuController,
    TooltipPanel,
    ToolEditModeSelectionView,
    MeasuringToolController,
    Bump,
    Sectioning,
    ProjectObjectInteraction,
    LocationMarkersMenu,
    VR,
    DeleteInput,
    ResourceDeleteSelection,
    ResourceKeyframeDeleteSelection,
    Selection,
    Deselection,
    MarqueeSelector,
    ObjectPlacement,
    TransformGizmo,
    ClipboardHotkeyController,
    UndoRedoHotkeyController,
    ToolController,
    Tool,
    ContextualInput,
    SnapSettingsHotkeys,
    TabUnMaximise,
    DialogueBox,
    Interactive,
    SafeMode,
}
