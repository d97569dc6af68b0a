/*
 * Ranks key handlers by numeric value, from DevConsole at 0 to SafeMode at 32, and KeyInputManager
 * offers each key to higher values first. Each alias shares its target's value, so the alias ties
 * with that handler.
 */
using UnityEngine;

using Lorsania;


public enum KeyInputPriority
{
    /// <summary>
    /// Value 0, the lowest, so it is offered a key last.
    /// </summary>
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
    /// <summary>
    /// Value 32, the highest and without an alias, so it is offered every key first.
    /// </summary>
    SafeMode,

    // Names the callers use for their handlers' places above; each equals the member named after
    // that handler, so the order stays the one above.
    System = DevConsole,
    Specific = ClickButtonOnEnter,
    Navigation = FocusCamera,
    Default = Camera,
    FOCUS = ResourceTimelineFocus,
    Timeline = TaskTimelineFocus,
    Menu = ApplicationMenuController,
    GroundSnap = TransformGizmo,
    ShapeTools = Sectioning,
    IGui = ObjectPlacement,
    /// <summary>
    /// Normal is 17, so it still outranks Default at 3.
    /// </summary>
    Normal = ResourceKeyframeDeleteSelection,
    DetailPanel = Deselection,
    /// <summary>
    /// Highest is only 20, so Dialog at 30 and Immediate at 31 are offered a key before it.
    /// </summary>
    Highest = MarqueeSelector,
    Build = ClipboardHotkeyController,
    Toolbox = UndoRedoHotkeyController,
    CoordinatePanel = ContextualInput,
    AnyLow = SnapSettingsHotkeys,
    Dialog = DialogueBox,
    Immediate = Interactive,
}
