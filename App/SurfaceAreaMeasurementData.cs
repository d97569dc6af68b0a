using Quanovia.Runtime.Common;
using UnityEngine;

/// <summary>
/// Contains information about an Surface Area Measurement Tool.
/// Notifies any listeners using <see cref="ShapeData.OnValueModified"/> when a value has changed.
/// </summary>
public class SurfaceAreaMeasurementData : MeasurementData
{
	public override string SelectableType => "Area Measurement";

	////////////////////////////////////////////////////////

	public SurfaceAreaMeasurementData() : base() { }

	public SurfaceAreaMeasurementData(string guid, MeasurementCreateSurfaceAreaData createData) : base(guid, createData)
	{
	}

	////////////////////////////////////////////////////////

	public Vector3 CenterPoint
	{
		get
		{
			Vector3 center = Vector3.zero;
			foreach (var position in Positions)
			{
				center += position;
			}
			// This is the average of the vertices, not the area centroid. An empty list divides by
			// zero and gives NaN components.
			return center / Positions.Count;
		}
	}

	public float SurfaceArea
	{
		get
		{
			// Formula for 3D Polygon Surface Area:
			// Get Area of Projection onto the 3 axis planes
			// Add up the 3 Area Vectors
			// Take the Magnitude of the Sum

			if (Positions.IsNullOrEmpty())
			{
				return 0f;
			}

			// These are the important values used in the calculation

			Vector3 areaVectorsTotal = Vector3.zero;
			// Starting from the last index closes the polygon by pairing the final vertex with the
			// first.
			int previousIndex = Positions.Count - 1;

			// This makes the vectors by calculating the cross product 
			// of all line segments and adding them together.
			// (this is a common 2D Area Calculation, but we are using it for 3D)

			for (int index = 0; index < Positions.Count; previousIndex = index++)
			{
				// The order is (current, previous), so the summed vector faces the opposite way to
				// the usual (previous, current) order, but the magnitude is the same.
				areaVectorsTotal += Vector3.Cross(Positions[index], Positions[previousIndex]);
			}

			// (final step)

			areaVectorsTotal *= 0.5f;

			// Make the Final Calculation by adding the Area Vectors
			// and then getting the Magnitude of their Sum

			return areaVectorsTotal.magnitude;
		}
	}

	////////////////////////////////////////////////////////

	public override string GetDescriptionInternal()
	{
		return $"Surface Area [{LocalisationUnits.Displaying.DisplayArea(SurfaceArea)}]";
	}

	public override void Edit()
	{
		Injector.Resolve<IShapeToolsController>().EditSurfaceArea(this);
	}
}
