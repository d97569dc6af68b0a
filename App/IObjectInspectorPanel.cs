using System;
using UnityEngine;

/// <summary>
/// An object inspector panel.
/// </summary>
public interface IObjectInspectorPanel {
	/// <summary>
	/// When false, the panel is skipped if more than one target is selected.
	/// </summary>
	bool AllowMultiSelect { get; }
	bool HasContextMenu { get; }
	string Name { get; }
	/// <summary>
	/// The target type this panel handles.
	/// </summary>
	Type TargetType { get; }
	RectTransform Transform { get; }

	/// <summary>
	/// Hide this component.
	/// </summary>
	void Hide();

	/// <summary>
	/// Attempts to show this component, providing the objects to the derivied class for serialisation.
	/// </summary>
	/// <param name="targets">The objects to show detail for.</param>
	/// <returns>Whether or not the targetted collection fits this component.</returns>
	bool TryShow(System.Collections.Generic.IList<object> targets);

	/// <summary>
	/// Rebuilds the panel display from the current targets.
	/// </summary>
	void Refresh();
}
