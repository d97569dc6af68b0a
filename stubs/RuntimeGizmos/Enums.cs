// Stand-in for the RuntimeGizmos mode enums: what the gizmo does, where it pivots, how it centres
// several targets, its space and the axes it may move along.
using System;

namespace RuntimeGizmos
{
    public enum TransformType
    {
        Move,
        Rotate,
        Pan,
        Position = Move,
        Rotation = Rotate,
    }

    public enum TransformPivot
    {
        Pivot,
        Center,
    }

    public enum CenterType
    {
        All,
        Solo,
        Each,
    }

    public enum TransformSpace
    {
        World,
        Local,
    }

    [Flags]
    public enum AxisMask
    {
        X = 1,
        Y = 2,
        Z = 4,
    }
}
