/// <summary>
/// A three-way state of Off, Positive or Negative, where the default value is Off.
/// </summary>
public enum ThreePhaseState
{
    Off,
    Positive,
    Negative
}
