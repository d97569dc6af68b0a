using System;
using System.Collections.Generic;

/// <summary>
/// A point converted into a target coordinate reference system by the offset endpoint.
/// </summary>
[Serializable]
public class TransformResult
{
    public List<Coordinate> results;

    [Serializable]
    public class Coordinate
    {
        public double x;
        public double y;
        public double z;
    }
}
