/// <summary>
/// Time granularities ordered from coarsest to finest, day down to second.
/// </summary>
public enum DateTimeTrim
{
	Day,
	Hour,
	Minute,
	Second
}
