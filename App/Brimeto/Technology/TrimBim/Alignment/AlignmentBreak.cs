namespace Brimeto.Technology.TrimBim.Alignment
{
    /// <summary>
    /// Immutable record of a break point along an alignment, on either the horizontal or the
    /// vertical curve.
    /// </summary>
    public class AlignmentBreak
    {
        public AlignmentBreak(double distance, bool isVertical, bool hasCurve, int curveIndex)
        {
            Distance = distance;
            IsVertical = isVertical;
            HasCurve = hasCurve;
            CurveIndex = curveIndex;
        }

        #region Public Properties

        /// <summary>
        /// Distance of the alignment break.
        /// </summary>
        public double Distance { get; }

        /// <summary>
        /// Flag if the break is on the vertical alignment.
        /// </summary>
        public bool IsVertical { get; }

        /// <summary>
        /// Flag if there is curve between the breaks.
        /// </summary>
        public bool HasCurve { get; }

        /// <summary>
        /// The index of the curve segment to which the break belongs.
        /// </summary>
        public int CurveIndex { get; }

        #endregion Public Properties
    }
}
