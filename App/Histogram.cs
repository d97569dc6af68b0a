/// <summary>
/// Holds the normalised per-day values that the histogram view draws.
/// </summary>
public class Histogram : IHistogram
{
    public IEventfulList<float> NormalisedList { get; } = new EventfulList<float>();
}
