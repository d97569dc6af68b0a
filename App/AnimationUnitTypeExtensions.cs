/*
 * Parses a unit's name into AnimationUnitType; a null unit gives Percentage, and an unparsable
 * name gives the enum's default value.
 */
using System;
using static TELSANIA.Resources.ResourceData;

public static class AnimationUnitTypeExtensions
{
	public static AnimationUnitType GetUnitType(this ResourceUnit unit)
	{
		if (unit == null)
		{
			return AnimationUnitType.Percentage;
		}

		Enum.TryParse(unit.Name, out AnimationUnitType unitType);
		return unitType;
	}
}
