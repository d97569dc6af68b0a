namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// The kinds of transition curve a <see cref="HorizontalTransitionArcSegment"/> can follow.
    /// </summary>
    public enum HorizontalTransitionCurveType
    {
        BiquadraticParabola,
        BlossCurve,
        ClothoidCurve,
        CosineCurve,
        CubicParabola,
        SineCurve
    }
}
