/// <summary>
/// Pairs a timeline label with its bar, both fixed at construction.
/// </summary>
public class TimelineItem<TLabel, TBar>
{
    public readonly TLabel Label;
    public readonly TBar Bar;

    public TimelineItem(TLabel label, TBar bar)
    {
        Label = label;
        Bar   = bar;
    }
}
