/// <summary>
/// Units an animated value can use; Percentage and Percent share value 0.
/// </summary>
public enum AnimationUnitType
{
    Percentage = 0,
    Percent = 0,
    Meters = 1,
    Degrees = 2,
    Tonnes = 3,
}
