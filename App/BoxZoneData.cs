/*
 * Holds a box-shaped work zone: length and width live here and height comes from the base class.
 * The zone is built either empty or from creation data, can copy another shape, describes itself
 * in display units and hands itself to the shape tools controller for editing.
 */
using System;
using UnityEngine;

/// <summary>
/// Contains information about an WorkZone.
/// Notifies any listeners using <see cref="ShapeData.OnValueModified"/> when a value has changed.
/// </summary>
public class BoxZoneData : WorkZoneData
{
	public float Length;
	public float Width;

	public override string SelectableType => "Box Work Zone";

	////////////////////////////////////////////////////////

	public BoxZoneData() : base() { }

	public BoxZoneData(string guid, WorkZoneCreateBoxData createData) : base(guid, createData)
	{
		// Keeps any name already set during base construction; only a missing name gets the
		// default.
		if (Name == null)
		{
			Name = "New Box Work Zone";
		}

		// Absolute values, so a box drawn in a negative direction, e.g. length -4, is stored as 4.
		Length = Math.Abs(createData.Length);
		Width = Math.Abs(createData.Width);
		Height = Math.Abs(createData.Height);
	}

	////////////////////////////////////////////////////////

	public override void CopyFrom(IShapeData other)
	{
		base.CopyFrom(other);

		// Only another box supplies length and width; other shapes copy just the base fields.
		if (other is BoxZoneData data)
		{
			Length = data.Length;
			Width = data.Width;
		}
	}

	////////////////////////////////////////////////////////

	public override string GetDescriptionInternal()
	{
		return "Box [" + LocalisationUnits.Displaying.DisplayDistance(Length) + " x " + LocalisationUnits.Displaying.DisplayDistance(Width) + " x " + LocalisationUnits.Displaying.DisplayDistance(Height) + "]";
	}

	public override void Edit()
	{
		Injector.Resolve<IShapeToolsController>().EditBox(this);
	}
}
