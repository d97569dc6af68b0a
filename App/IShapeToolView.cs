/*
 * Scene component holding a shape bound through observable shape and last-point-temporary values.
 * It raises a change event that InvokeOnShapeChanged can fire, and raycasts while ignoring a given
 * number of last points.
 */
using System;
using UnityEngine;

public interface IShapeToolView : IComponent, IHasTransform
{
	event Action OnShapeChanged;

	bool IsLastPointTemporary { get; }
	IShapeData Shape { get; }

	void SetShape(EventfulValue<IShapeData> shape, EventfulValue<bool> isLastPointTemporary);
	void InvokeOnShapeChanged();
	ShapeToolRaycastHit Raycast(Ray ray, int ignoreLastPoints);
}
