/*
 * Adds hooks for the PC hierarchy view to the scene hierarchy. The callbacks default to empty
 * actions, so they can be invoked before anything assigns them, and opacity starts at 1.
 */
using System;

public class SceneHierarchyPC : SceneHierarchy, ISceneHierarchyPC
{
    public Action OnCollapseAllPressed { get; set; } = () => { };

    public Action OnShow { get; set; } = () => { };

    public Action FocusLastSelectedNode { get; set; } = () => { };

    public EventfulValue<bool> IsOpen { get; } = new EventfulValue<bool>();

    public EventfulValue<float> Opacity { get; set; } = new EventfulValue<float>(1f);
}
