using System;

/// <summary>
/// Access to Gizmos drawing function.
/// </summary>
public interface IGizmoDrawer
{
    /// <summary>
    /// Actions are added to the gizmo drawing pass.
    /// </summary>
    void Add(Action action);
}
