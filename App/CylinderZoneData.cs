using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains information about an WorkZone.
/// Notifies any listeners using <see cref="ShapeData.OnValueModified"/> when a value has changed.
/// </summary>
public class CylinderZoneData : WorkZoneData
{
	/// <summary>
	/// Circles use 64 segments, stored as 65 points because the first point is repeated to close
	/// the loop.
	/// </summary>
	public const int Sides = 64;

	public float Radius;

	public override string SelectableType => "Cylinder Work Zone";

	////////////////////////////////////////////////////////

	public CylinderZoneData() : base() { }

	public CylinderZoneData(string guid, WorkZoneCreateCylinderData createData) : base(guid, createData)
	{
		if (Name == null)
		{
			Name = "New Cylinder Work Zone";
		}

		Radius = Math.Abs(createData.Radius);
		Height = Math.Abs(createData.Height);
		GenerateCirclePositions();
	}

	////////////////////////////////////////////////////////

	public override void CopyFrom(IShapeData other)
	{
		base.CopyFrom(other);

		if (other is CylinderZoneData data)
		{
			Radius = data.Radius;
		}
	}

	////////////////////////////////////////////////////////

	public override string GetDescriptionInternal()
	{
		return "Cylinder [" + LocalisationUnits.Displaying.DisplayDistance(Radius) + " x " + LocalisationUnits.Displaying.DisplayDistance(Height) + "]";
	}

	public override void Edit()
	{
		Injector.Resolve<IShapeToolsController>().EditCylinder(this);
	}

	////////////////////////////////////////////////////////

	/// <summary>
	/// Specifies the mode to draw the circle using two points.
	/// </summary>
	public enum CircleMode
	{
		/// <summary>
		/// Grows the circle so that the edge of the circle touches both points.
		/// </summary>
		EdgeToEdge,

		/// <summary>
		/// Spawns a circle with the center at the first point and the second point is along the edge of the circle.
		/// </summary>
		CenterToEdge
	}

	/// <summary>
	/// Gets or sets the <see cref="CircleMode"/> for the current selection mode.
	/// </summary>
	public static CircleMode CurrentCircleMode
	{
		get
		{
			// Holding Alt switches the draw mode to center-to-edge.
			if (Injector.Resolve<IModifierKeys>().Alt)
			{
				return CircleMode.CenterToEdge;
			}
			return CircleMode.EdgeToEdge;
		}
	}

	public void GenerateCircleFromTwoPoints(CircleMode mode)
	{
		var positions = Positions;
		// Exactly two points are required, and any other count leaves the positions untouched.
		if (positions == null || positions.Count != 2)
		{
			return;
		}

		Vector3 first = positions[0];
		Vector3 second = positions[1];
		Vector3 center;
		Vector3 offset;

		switch (mode)
		{
			case CircleMode.CenterToEdge:
				center = first;
				// The offset points from the edge back to the center. Its magnitude is still the
				// radius, and it only changes the angle where the ring starts.
				offset = center - second;
				break;
			case CircleMode.EdgeToEdge:
			default:
				// With the points at (0,0,0) and (4,0,0), the center is (2,0,0) and the radius is
				// 2.
				center = (first + second) * 0.5f;
				offset = first - center;
				break;
		}

		positions.Clear();

		// Calculate positions
		for (int i = 0; i < Sides; i++)
		{
			float angle = i * 360f / Sides;
			// The offset is rotated about the Y axis, so the ring lies in a horizontal plane
			// through the center.
			positions.Add(center + (Quaternion.Euler(0f, angle, 0f) * offset));
		}

		positions.Add(positions[0]);
		Radius = offset.magnitude;
	}

	public void GenerateCirclePositions()
	{
		Positions ??= new List<Vector3>(Sides + 1);
		// The cylinder is generated around the local origin, and placement comes from the
		// transform.
		GenerateCircle(Positions, default, Radius);
	}

	public static void GenerateCircle(List<Vector3> positions, Vector3 center, float radius, int sides = Sides)
	{
		positions.Clear();

		for (int i = 0; i < sides; i++)
		{
			// For example, with 64 sides each step is about 0.098 radians, or 5.625 degrees,
			// starting on the positive X axis.
			float radians = i * Mathf.PI * 2f / sides;

			Vector3 position = center;
			position.x += Mathf.Cos(radians) * radius;
			position.z += Mathf.Sin(radians) * radius;

			positions.Add(position);
		}

		// Complete the circle
		positions.Add(positions[0]);
	}
}
