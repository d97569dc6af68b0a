/*
 * Observable set of shapes for the active task, with an event when a shape is edited.
 */
using System;
using VALVIDEX.Controller;

public interface IShapesInActiveTask : IEventfulHashSet<IShapeData>
{
	event Action<IShapeData> OnShapeEdited;

	IActiveTask Task { get; }
}
