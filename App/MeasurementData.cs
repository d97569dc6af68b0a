using Quanovia.Runtime.Common;
/// <summary>
/// Provides a base class for all <see cref="IShapeData"/> in <see cref="MeasurementData"/>.
/// Contains a unique List of positions and a overridable property for visualising the measurement.
/// </summary>
public abstract class MeasurementData : ShapeData
{
	protected MeasurementData() : base() { }

	/// <summary>
	/// Positions are converted into a new list, separate from the create data.
	/// </summary>
	protected MeasurementData(string guid, MeasurementCreateData createData) : base(guid, createData.Name, createData.Color, createData.TaskIds, createData.Transform, createData.Positions.ConvertAll(x => x.ToVector3()))
	{
	}

	public override void Remove()
	{
		Injector.Resolve<IMeasurementDataController>().SetRemoved(GUID, true);
	}

	public override void SetTasks(System.Collections.Generic.HashSet<int> taskIds)
	{
		Injector.Resolve<IMeasurementDataController>().EditProperties(GUID, Name, Color, taskIds);
	}

	/// <summary>
	/// Used by <see cref="TransformableUtils.EndTransform"/> to update the data and controller.
	/// </summary>
	protected override void EndTransforming()
	{
		// The old transform is captured before the request so undo can restore it after the
		// controller applies the new one.
		var oldTransform = VbTransform;
		var newTransform = transform.From();
		var controller = Injector.Resolve<IMeasurementDataController>();

		// The current undo group is captured now because the callback runs later, when a different
		// group may be current.
		var undoRedoGroup = IUndoRedoGroup.Current;
		controller.SetTransform(GUID, newTransform, result =>
		{
			var oldValue = new MeasurementTransformData(oldTransform);
			var eventData = new TypedEvent<MeasurementTransformData>(result);

			// Overwrite parent pass as we want the position to update
			eventData.Data.DontIgnoreLocal = oldValue.DontIgnoreLocal = true;
			eventData.SerializeData();

			RegisterUndo(eventData, oldValue, undoRedoGroup);
		}, () =>
		{
			TransformableUtils.Transformed(this);
		});
	}
}
