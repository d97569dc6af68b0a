using System;
using System.Collections.Generic;

public static class TransformUtils
{
    private const int DigitsDecimalDegrees = 6;
    private const int DigitsMillimeters = 3;

    static readonly int[] DigitsCoordinatesVec = new[] { DigitsDecimalDegrees, DigitsDecimalDegrees, DigitsMillimeters };
    static readonly int[] DigitsMillimetersVec = new[] { DigitsMillimeters, DigitsMillimeters, DigitsMillimeters };
    
    public static void GetPositionAndRotation(IEnumerable<ITransformProvider> transformables, CoordinateSpaces coordinateType, out VbVector3d position, out VbVector3d rotation)
    {
        var first = true;
        position = default;
        rotation = default;
        // Lat/long rounds latitude and longitude to 6 places and altitude to 3; grid rounds all
        // three axes to 3.
        var positionDigits = coordinateType == CoordinateSpaces.Coordinates ? DigitsCoordinatesVec : DigitsMillimetersVec;

        foreach (var transformable in transformables)
        {
            foreach (var (_pos, _rot) in transformable.GetPositionAndRotation(coordinateType))
            {
                //This will also cut extra epsilon amounts that can occur from floating point limits
                //For example when an object is rotated 360, 0, 0, it can sometimes instead be reported as Pitch:609.743910017626E-09, Heading:-1.16925285155531E-15, Roll:359.999999999999
                var pos = Round(_pos, positionDigits);
                var rot = Round(_rot, DigitsMillimetersVec);

                //Position is floating point collapsed to 6 decimal in degrees (11cm) or 3 in millimeters. Generally fine for our element x1000 coordinates to avoid floating point issues
                for (int i = 0; i < 3; i++)
                {
                    // After rounding, 359.999999999999 becomes 360, which is shown as 0, so a full
                    // turn and no turn read the same.
                    if (rot[i] == 360)
                    {
                        rot[i] = 0;
                    }
                }
                
                if (first)
                {
                    first = false;
                    position = pos;
                    rotation = rot;
                }
                else
                {
                    // Any axis that differs between objects becomes NaN, marking a mixed value;
                    // e.g. X 1.000 and 2.000 give NaN while a shared Y 5.000 stays 5.000.
                    position = AreEqualOrNan(position, pos);
                    rotation = AreEqualOrNan(rotation, rot);
                }
            }
        }
        
    }

    static VbVector3d Round(VbVector3d a, int[] digits)
    {
        a.x = Math.Round(a.x, digits[0]);
        a.y = Math.Round(a.y, digits[1]);
        a.z = Math.Round(a.z, digits[2]);
        return a;
    }
    
    static VbVector3d AreEqualOrNan(VbVector3d a, VbVector3d b)
    {
        a.x = AreEqualOrNan(a.x, b.x);
        a.y = AreEqualOrNan(a.y, b.y);
        a.z = AreEqualOrNan(a.z, b.z);
        return a;
    }

    /// <summary>
    /// NaN never equals anything, so once an axis is mixed it stays NaN for every later object.
    /// </summary>
    static double AreEqualOrNan(double a, double b)
    {
        if (a != b)
        {
            return double.NaN;
        }

        return a;
    }
}
