using System;
using Lorsania;

public partial class TransformGizmoModeController : IDisposable
{
	/// <summary>
	/// Both fields are readonly, so they are assigned only during construction.
	/// </summary>
	public readonly ITransformGizmoMode TransformGizmoMode;
	public readonly RuntimeGizmos.ITransformGizmo TransformGizmo;
}
