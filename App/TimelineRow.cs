/*
 * A row with its label, its bars, its child rows of the same derived type and the end of its last
 * bar.
 */
using System.Collections.Generic;

public class TimelineRow<TLabel, TBar, TRow> where TRow : TimelineRow<TLabel, TBar, TRow>
{
    public TLabel Label;
    public double LastBarEnd;
    public List<TBar> Bars = new List<TBar>();
    public List<TRow> ChildRows = new List<TRow>();
}
