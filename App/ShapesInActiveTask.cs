/*
 * Keeps a set of the shapes that belong to the active task. The nested Controller rebuilds the set
 * whenever the active task changes, and updates it on each create, edit, transform or remove event
 * from the work zone, path and measurement data controllers. Besides whatever the set reports on
 * its own, OnShapeEdited signals a change to a shape that was already in it. The Controller fills
 * the set as soon as it is built, and each handler its constructor adds is taken off again in
 * Dispose.
 */
using System;
using VALVIDEX;
using VALVIDEX.Controller;

/// <summary>
/// The shapes linked to the active task, kept in step by its Controller.
/// </summary>
public class ShapesInActiveTask : EventfulHashSet<IShapeData>, IShapesInActiveTask
{
	/// <summary>
	/// Raised only from the nested Controller, and only for a shape already in the set.
	/// </summary>
	public event Action<IShapeData> OnShapeEdited;

	public IActiveTask Task { get; }

	public ShapesInActiveTask(IActiveTask task)
	{
		Task = task;
	}

	/// <summary>
	/// Refills the set when the active task changes, and adds, removes or reports each shape as the
	/// shape controllers create, edit, move or remove it.
	/// </summary>
	public class Controller : IDisposable
	{
		private readonly ShapesInActiveTask _shapes;
		private readonly IShapeDataController _shapeDataController;
		private readonly IWorkZoneDataController _workZones;
		private readonly IPathDataController _paths;
		private readonly IMeasurementDataController _measurements;

		public Controller(ShapesInActiveTask shapes, IShapeDataController shapeDataController, IWorkZoneDataController workZones, IPathDataController paths, IMeasurementDataController measurements)
		{
			_shapes = shapes;
			_shapeDataController = shapeDataController;
			_workZones = workZones;
			_paths = paths;
			_measurements = measurements;

			_shapes.Task.OnValueChanged += OnActiveTaskChanged;

			_workZones.OnCreateBox += OnShapeChanged;
			_workZones.OnEditBox += OnShapeChanged;
			_workZones.OnCreateCylinder += OnShapeChanged;
			_workZones.OnEditCylinder += OnShapeChanged;
			_workZones.OnCreatePolygon += OnShapeChanged;
			_workZones.OnEditPolygon += OnShapeChanged;
			_workZones.OnEditProperties += OnShapeChanged;
			_workZones.OnTransform += OnShapeTransformed;
			_workZones.OnRemove += OnShapeRemoved;

			_paths.OnCreate += OnShapeChanged;
			_paths.OnEditProperties += OnShapeChanged;
			_paths.OnEditShape += OnShapeChanged;
			_paths.OnTransform += OnShapeTransformed;
			_paths.OnRemove += OnShapeRemoved;

			_measurements.OnCreateDistance += OnShapeChanged;
			_measurements.OnEditDistance += OnShapeChanged;
			_measurements.OnCreateSurfaceArea += OnShapeChanged;
			_measurements.OnEditSurfaceArea += OnShapeChanged;
			_measurements.OnEditProperties += OnShapeChanged;
			_measurements.OnTransform += OnShapeTransformed;
			_measurements.OnRemove += OnShapeRemoved;

			// Runs once during construction, so the set matches the task that is active at that
			// moment without waiting for the first change.
			OnActiveTaskChanged();
		}

		public void Dispose()
		{
			_shapes.Task.OnValueChanged -= OnActiveTaskChanged;

			_workZones.OnCreateBox -= OnShapeChanged;
			_workZones.OnEditBox -= OnShapeChanged;
			_workZones.OnCreateCylinder -= OnShapeChanged;
			_workZones.OnEditCylinder -= OnShapeChanged;
			_workZones.OnCreatePolygon -= OnShapeChanged;
			_workZones.OnEditPolygon -= OnShapeChanged;
			_workZones.OnEditProperties -= OnShapeChanged;
			_workZones.OnTransform -= OnShapeTransformed;
			_workZones.OnRemove -= OnShapeRemoved;

			_paths.OnCreate -= OnShapeChanged;
			_paths.OnEditProperties -= OnShapeChanged;
			_paths.OnEditShape -= OnShapeChanged;
			_paths.OnTransform -= OnShapeTransformed;
			_paths.OnRemove -= OnShapeRemoved;

			_measurements.OnCreateDistance -= OnShapeChanged;
			_measurements.OnEditDistance -= OnShapeChanged;
			_measurements.OnCreateSurfaceArea -= OnShapeChanged;
			_measurements.OnEditSurfaceArea -= OnShapeChanged;
			_measurements.OnEditProperties -= OnShapeChanged;
			_measurements.OnTransform -= OnShapeTransformed;
			_measurements.OnRemove -= OnShapeRemoved;
		}

		private void OnActiveTaskChanged()
		{
			var task = _shapes.Task.Value;
			// With no active task the set is emptied; otherwise its contents are replaced by
			// ShapesForTask, which includes measurements because excludeMeasurements defaults to
			// false.
			if (task == null)
				_shapes.Clear();
			else
				_shapes.SetContents(_shapeDataController.ShapesForTask(task));
		}

		/// <summary>
		/// A shape that joins the task is added; one already in it is reported as edited; one that
		/// left the task is removed.
		/// </summary>
		private void OnShapeChanged(IShapeData shape)
		{
			// The task check comes first, so an edit that unlinks a shape removes it; after that,
			// Add's result chooses between adding the shape and reporting it as edited.
			if (!shape.IsInTask(_shapes.Task.Value))
				_shapes.Remove(shape);
			else if (!_shapes.Add(shape))
				_shapes.OnShapeEdited?.Invoke(shape);
		}

		/// <summary>
		/// The bool argument is ignored; a moved shape goes through the same add-or-edit path, so a
		/// transform can also add a shape to the set or drop it.
		/// </summary>
		private void OnShapeTransformed(IShapeData shape, bool _) => OnShapeChanged(shape);

		/// <summary>
		/// The task check is skipped here, since a removed shape leaves the set whatever task it
		/// had.
		/// </summary>
		private void OnShapeRemoved(IShapeData shape) => _shapes.Remove(shape);
	}
}
