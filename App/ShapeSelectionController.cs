/*
 * Hooks each shape's OnDestroyed when it enters the selection and unhooks it when it leaves, so
 * only selected shapes can remove themselves.
 */
using System;

/// <summary>
/// Drops a shape from the selection when it is destroyed while selected.
/// </summary>
public class ShapeSelectionController : IDisposable
{
	public readonly IShapeSelection Selection;

	public ShapeSelectionController(IShapeSelection selection)
	{
		Selection = selection;

		Selection.OnItemAdded += OnShapeSelected;
		Selection.OnItemRemoved += OnShapeDeselected;
	}

	public void Dispose()
	{
		Selection.OnItemAdded -= OnShapeSelected;
		Selection.OnItemRemoved -= OnShapeDeselected;
	}

	private void OnShapeSelected(IShapeData shape)
	{
		shape.OnDestroyed += OnShapeDestroyed;
	}

	private void OnShapeDeselected(IShapeData shape)
	{
		shape.OnDestroyed -= OnShapeDestroyed;
	}

	/// <summary>
	/// Runs before the shape's scene object is destroyed, since ShapeData.Destroy invokes the event
	/// first.
	/// </summary>
	private void OnShapeDestroyed(IShapeData shape)
	{
		Selection.Remove(shape);
	}
}
