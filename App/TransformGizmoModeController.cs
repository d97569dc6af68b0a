/*
 * Links a gizmo mode to a runtime transform gizmo: the constructor feeds the mode's type, pivot
 * and space to the gizmo's setters and registers the gizmo with the shared pointer manager, and
 * Dispose undoes each link. Until Dispose runs, mode changes keep reaching the gizmo.
 */
using System;
using Lorsania;

public partial class TransformGizmoModeController : IDisposable
{
	/// <summary>
	/// Both fields are readonly, so they are assigned only during construction.
	/// </summary>
	public readonly ITransformGizmoMode TransformGizmoMode;
	public readonly RuntimeGizmos.ITransformGizmo TransformGizmo;

	public TransformGizmoModeController(ITransformGizmoMode transformGizmoMode, RuntimeGizmos.ITransformGizmo transformGizmo)
	{
		TransformGizmoMode = transformGizmoMode;
		TransformGizmo = transformGizmo;
		TransformGizmoMode.Type.InvokeAndRegisterOnValueChangedTo(TransformGizmo.SetTransformType);
		TransformGizmoMode.Pivot.InvokeAndRegisterOnValueChangedTo(TransformGizmo.SetPivot);
		TransformGizmoMode.Space.InvokeAndRegisterOnValueChangedTo(TransformGizmo.SetSpace);
		// Dispose removes the gizmo under this same priority, so the two calls must stay matched.
		PointerManager.Instance.AddHandler(PointerPriority.TransformGizmo, TransformGizmo);
	}

	public void Dispose()
	{
		// Removal needs the same method and target that were added; a mismatched delegate leaves
		// the handler attached.
		TransformGizmoMode.Type.OnValueChangedTo -= TransformGizmo.SetTransformType;
		TransformGizmoMode.Pivot.OnValueChangedTo -= TransformGizmo.SetPivot;
		TransformGizmoMode.Space.OnValueChangedTo -= TransformGizmo.SetSpace;
		PointerManager.Instance.RemoveHandler(PointerPriority.TransformGizmo, TransformGizmo);
	}
}
