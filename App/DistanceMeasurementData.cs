/*
 * Measures the straight-line distance between the first and last positions of the shape. Any
 * points in between do not affect the result, and the value is shown in display units.
 */
using Quanovia.Runtime.Common;
using UnityEngine;

/// <summary>
/// Contains information about an Distance Measurement Tool.
/// Notifies any listeners using <see cref="ShapeData.OnValueModified"/> when a value has changed.
/// </summary>
public class DistanceMeasurementData : MeasurementData
{
	public override string SelectableType => "Distance Measurement";

	////////////////////////////////////////////////////////

	public DistanceMeasurementData() : base() { }

	public DistanceMeasurementData(string guid, MeasurementCreateDistanceData createData) : base(guid, createData)
	{
	}

	////////////////////////////////////////////////////////

	public Vector3 StartPosition => Positions[0];
	public Vector3 EndPosition => Positions[Positions.Count - 1];

	public float Length
	{
		get
		{
			// Fewer than two points gives 0 instead of indexing the list. For example, points
			// (0,0,0), (3,0,0) and (3,4,0) give 5, not the 7 along the path.
			if (Positions == null || Positions.Count < 2)
			{
				return 0f;
			}

			return Vector3.Distance(StartPosition, EndPosition);
		}
	}

	////////////////////////////////////////////////////////

	public override string GetDescriptionInternal()
	{
		return $"Distance [{LocalisationUnits.Displaying.DisplayDistance(Length)}]";
	}

	public override void Edit()
	{
		Injector.Resolve<IShapeToolsController>().EditDistance(this);
	}
}
