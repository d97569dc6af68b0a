/*
 * Keeps IStreamTimelineRows in step with IStreamTimelineItems, one row per item label. Any change
 * to the items schedules a refresh through DelayCall instead of running it immediately. The
 * refresh reuses rows by label, creates missing rows, drops rows whose label no longer has an
 * item, and publishes the result sorted by LabelName.
 */
using System;
using System.Collections.Generic;

public class StreamTimelineRowsController : IDisposable
{
    /// <summary>
    /// This is the cache of rows by label, so each label keeps the same row object across
    /// refreshes.
    /// </summary>
    private readonly Dictionary<StreamTimelineLabel, StreamTimelineRow> Rows =
        new Dictionary<StreamTimelineLabel, StreamTimelineRow>();

    public readonly IStreamTimelineRows StreamTimelineRows;
    public readonly IStreamTimelineItems StreamTimelineItems;
    public readonly IStreamedObjectSelection StreamedObjectSelection;

    public StreamTimelineRowsController(
        IStreamTimelineRows streamTimelineRows,
        IStreamTimelineItems streamTimelineItems,
        IStreamedObjectSelection streamedObjectSelection)
    {
        StreamTimelineRows = streamTimelineRows;
        StreamTimelineItems = streamTimelineItems;
        StreamedObjectSelection = streamedObjectSelection;

        StreamTimelineItems.OnCollectionModified += DelayedRefreshRows;

        DelayedRefreshRows();
    }

    public void Dispose()
    {
        StreamTimelineItems.OnCollectionModified -= DelayedRefreshRows;
    }

    private void DelayedRefreshRows()
    {
        // AddUnique queues RefreshRows for later, so changes that arrive in a burst go through
        // DelayCall rather than each refreshing inline.
        DelayCall.AddUnique(RefreshRows);
    }

    private void RefreshRows()
    {
        // The dictionary starts with every published row. Each live item removes its label, so
        // what remains are rows to delete. Duplicate labels in AllRows would make Add throw.
        var newRows = ObjectPool.AcquireDictionary<StreamTimelineLabel, StreamTimelineRow>();

        foreach (var row in StreamTimelineRows.AllRows)
        {
            newRows.Add(row.Label, row);
        }

        foreach (var item in StreamTimelineItems.Values)
        {
            newRows.Remove(item.Label);
            
            if (!Rows.TryGetValue(item.Label, out var row))
            {
                Rows.Add(item.Label, row = CreateRow(item));
            }

            RefreshRow(row, item);
        }

        foreach (var newRow in newRows.Values)
        {
            Rows.Remove(newRow.Label);
        }

        var sortedRows = ObjectPool.AcquireList<StreamTimelineRow>();
        sortedRows.AddRange(Rows.Values);
        
        sortedRows.Sort((a, b) => a.Label.LabelName.CompareTo(b.Label.LabelName));

        // When SetContents returns false, the modification event is raised by hand so listeners
        // still redraw the refreshed bars.
        if (!StreamTimelineRows.AllRows.SetContents(sortedRows, inOrder: true))
        {
            StreamTimelineRows.AllRows.InvokeCollectionModified();
        }
        
        ObjectPool.Release(newRows);
        ObjectPool.Release(sortedRows);
    }

    private StreamTimelineRow CreateRow(StreamTimelineItem item)
    {
        return new StreamTimelineRow
        {
            Label = item.Label,
            Bars = { item.Bar },
        };
    }

    /// <summary>
    /// Each row holds exactly the item's single bar, and LastBarEnd tracks that bar's right edge.
    /// </summary>
    private void RefreshRow(StreamTimelineRow row, StreamTimelineItem item)
    {
        row.Bars.Clear();
        row.Bars.Add(item.Bar);
        row.LastBarEnd = item.Bar.Area.max;
    }
}
