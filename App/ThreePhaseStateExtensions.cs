/// <summary>
/// Filters a flag by a three-phase state: Off passes everything, Positive passes true, and Negative
/// passes false. Any other state throws.
/// </summary>
public static class ThreePhaseStateExtensions
{
    public static bool Filter(this ThreePhaseState state, bool value) =>
        state switch
        {
            ThreePhaseState.Off => true,
            ThreePhaseState.Positive => value,
            ThreePhaseState.Negative => !value,
            _ => throw Unhandled.GetUnhandledException(state),
        };
}
