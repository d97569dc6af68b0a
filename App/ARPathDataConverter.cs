/*
 * Converts path records between PathData and ArPathData in both directions, field by field. Point
 * lists pass through the ToVbVector3 and ToVector3 conversions. On the way out, the path's own
 * transform position is also shifted so that it is relative to the given ground position.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ARPathDataConverter
{
	public static ArPathData PathToAr(PathData path, Vector3 groundPosition)
	{
		return new ArPathData
		{
			Name = path.Name,
			GUID = path.GUID,
			Position = (path.VbTransform.Position.ToWorldPosition() - groundPosition).ToVbVector3(),
			Rotation = path.VbTransform.Rotation,
			Positions = path.Positions.ConvertAllToList(value => value.ToVbVector3()),
			Color = path.Color,
			TaskIds = path.TaskIds,
			Width = path.Width,
			IsClosed = path.IsClosed,
			IsReversed = path.IsReversed,
			IsCurved = path.IsCurved
		};
	}

	public static PathData ArToPath(ArPathData path)
	{
		var position = path.Position.ToVector3().ToVbPosition();
		var data = new PathData
		{
			Name = path.Name,
			GUID = path.GUID,
			VbTransform = new VbTransform(position, path.Rotation),
		};

		data.Positions = path.Positions.ConvertAllToList(value => value.ToVector3());
		data.Color = path.Color;
		// Copies the ids into a new set, so the new path does not share its set with the source.
		data.TaskIds = new HashSet<int>(path.TaskIds);
		data.Width = path.Width;
		data.IsClosed = path.IsClosed;
		data.IsReversed = path.IsReversed;
		data.IsCurved = path.IsCurved;
		// Called after every field is assigned, so it runs on the converted data.
		data.CalculateLength();

		return data;
	}
}
