/*
 * Keeps the on-screen history list in step with the history data and with the user's filter and
 * sort choices. Each new history record arrives through the data controller's creation event and
 * becomes a row from the view. Filter chips raised by the view feed a shared list of lowercased
 * terms, and a row is shown only when its description contains every term. Sorting reorders the
 * tracked rows by object type, object id and event path, then destroys and rebuilds all rows in
 * that order. The constructor subscribes three handlers and Dispose removes those same three.
 */
using System.Collections.Generic;
using System.Linq;
using Lorsania;
using UnityEngine;

public class HistoryController : IHistoryController, System.IDisposable
{
    public readonly IHistoryDataController DataController;
    public readonly IHistoryView HistoryView;
    /// <summary>
    /// Rows currently shown, in display order; sorting reassigns this list, and ClearAndRepopulate
    /// empties and refills it.
    /// </summary>
    private List<HistoryItemView> _historyItemViews = new();
    private readonly List<HistoryFilterItemView> FilterItemViews = new();
    /// <summary>
    /// Active filter terms, lowercased; the list may hold duplicates, and each removal drops only
    /// one copy.
    /// </summary>
    private readonly List<string> FilterTermList = new();
    public HistoryController(IHistoryDataController dataController, IHistoryView historyView)
    {
        DataController = dataController;
        HistoryView = historyView;

        // Only records created after this subscription become rows; records created earlier stay
        // in the data list until an all-None sort rebuilds from that list.
        DataController.OnHistoryCreate += AddHistoryItem;
        HistoryView.OnSortHistory += SortHistories;
        HistoryView.OnFilterHistory += AddFilterItem;
    }

    public void Dispose()
    {
        DataController.OnHistoryCreate -= AddHistoryItem;
        HistoryView.OnSortHistory -= SortHistories;
        HistoryView.OnFilterHistory -= AddFilterItem;
    }

    private void AddHistoryItem(HistoryData historyData)
    {
        var historyItemView = HistoryView.AddHistoryItem(historyData);
        // Binding here means every row, including rows rebuilt after a sort, forwards its clicks
        // to the description box.
        BindHistoryItemViewSelected(historyItemView);
        _historyItemViews.Add(historyItemView);
        // A new row starts visible only if its lowercased description contains every active term;
        // with no terms All returns true, so the row is shown. For example, terms "cube" and
        // "moved" show a row whose description is "Cube 12 was moved on ...".
        var description = historyData.Description.ToLower();
        historyItemView.gameObject.SetActive(FilterTermList.All(term => description.Contains(term)));
    }

    public void AddFilterItem(string filter)
    {
        var historyFilterItemView = HistoryView.AddFilterView(filter);
        BindFilterItemView(historyFilterItemView);
        FilterItemViews.Add(historyFilterItemView);
        // The chip is switched on without raising its selected event, so the term is added
        // directly on the next line; otherwise the new filter would not apply until the chip was
        // toggled.
        historyFilterItemView.SetInitialState(true);
        AddFilterTerm(historyFilterItemView);
    }
    public void BindHistoryItemViewSelected(HistoryItemView historyItemView)
    {
        historyItemView.OnChangeDescriptionBox += ChangeDescriptionBox;
    }

    public void BindFilterItemView(HistoryFilterItemView historyFilterItemView)
    {
        historyFilterItemView.OnFilterSelected += AddFilterTerm;
        historyFilterItemView.OnFilterUnselected += RemoveFilterTerm;
        historyFilterItemView.OnFilterDeleted += DeleteFilterTerm;
    }

    /// <summary>
    /// Shows the clicked row's full record in the view's description area.
    /// </summary>
    void ChangeDescriptionBox(HistoryItemView historyItemView)
    {
        HistoryView.ChangeDescription(historyItemView.historyData);
    }

    /// <summary>
    /// Integer codes from the view are cast to this enum: 0 is None, 1 is Ascending and 2 is
    /// Descending.
    /// </summary>
    public enum SortBy
    {
        None,
        Ascending,
        Descending,

    }

    /// <summary>
    /// Destroys every current row and rebuilds one row per entry in the given order; rows rebuilt
    /// this way are shown or hidden according to the active filter terms.
    /// </summary>
    private void ClearAndRepopulate(List<HistoryData> historyDatas)
    {
        // Object.Destroy takes effect at the end of the frame, so the old rows vanish then; the
        // list is cleared at once, so only the rebuilt rows are tracked.
        foreach (var historyItemView in _historyItemViews)
        {
            Object.Destroy(historyItemView.gameObject);
        }
        _historyItemViews.Clear();

        foreach (var historyData in historyDatas)
        {
            AddHistoryItem(historyData);
        }
    }

    private void AddFilterTerm(HistoryFilterItemView historyFilterItemView)
    {
        // Lowercased to match the lowercased descriptions, which makes matching case-insensitive.
        FilterTermList.Add(historyFilterItemView.filterTerm.ToLower());
        FilterHistories();
    }

    void RemoveFilterTerm(HistoryFilterItemView historyFilterItemView)
    {
        // Removes the first matching copy; if the term is absent nothing changes, but every row is
        // still re-evaluated.
        FilterTermList.Remove(historyFilterItemView.filterTerm.ToLower());
        FilterHistories();
    }

    void DeleteFilterTerm(HistoryFilterItemView historyFilterItemView)
    {
        // Unlike unselecting, deleting also forgets the chip and destroys its object; because
        // Destroy is deferred, the object still exists when SetFilterPanel runs.
        FilterItemViews.Remove(historyFilterItemView);
        FilterTermList.Remove(historyFilterItemView.filterTerm.ToLower());

        Object.Destroy(historyFilterItemView.gameObject);
        HistoryView.SetFilterPanel();

        FilterHistories();
    }

    /// <summary>
    /// Applies the same rule as AddHistoryItem to all existing rows: a row stays active while each
    /// term is found in its lowercased description. The loop stops at the first missing term, and
    /// with no terms the flag stays true.
    /// </summary>
    public void FilterHistories()
    {
        foreach (var historyItem in _historyItemViews)
        {
            var historyItemDescription = historyItem.historyData.Description.ToLower();
            var containsFilterWord = true;

            for (var i =0; i< FilterTermList.Count; i++)
            {
                if (historyItemDescription.Contains(FilterTermList[i]))
                {
                    containsFilterWord = true;
                }
                else
                {
                    containsFilterWord = false;
                    break;
                }
            }

            historyItem.gameObject.SetActive(containsFilterWord);
        }
    }


    /// <summary>
    /// Each argument is cast to SortBy, so 0, 1 and 2 are the meaningful values. Key priority is
    /// fixed: object type first, then object id, then event path, and any key set to None is
    /// skipped. The branches cover all 26 combinations in which at least one key is not None.
    /// </summary>
    public void SortHistories(int objectTypeOrder, int objectIdOrder, int eventPathOrder)
    {
        SortBy byObjectType = (SortBy)objectTypeOrder;
        SortBy byObjectId = (SortBy)objectIdOrder;
        SortBy byEventPath = (SortBy)eventPathOrder;

        // Single-key cases use OrderBy or OrderByDescending; LINQ sorting is stable, so rows with
        // equal keys keep their current relative order.
        if (byObjectType == SortBy.Ascending && byObjectId == SortBy.None && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.Ascending && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectId).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.None && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.Ascending && byEventPath == SortBy.Ascending)
        {
            // Later keys only break ties left by earlier ones; types "a", "a", "b" with ids "2",
            // "1", "3" come out as a/1, a/2, b/3.
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenBy(x => x.historyData.ObjectId).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.Ascending && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenBy(x => x.historyData.ObjectId).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.Ascending && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectId).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.None && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.None && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.Descending && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectId).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.None && byEventPath == SortBy.Descending)
        {
           _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.Descending && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.ObjectId).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.Descending && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.ObjectId).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.Descending && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectId).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.None && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.Ascending && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenBy(x => x.historyData.ObjectId).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.Descending && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.ObjectId).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.Ascending && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenBy(x => x.historyData.ObjectId).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.Descending && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.ObjectId).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.Descending && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.ObjectId).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.Ascending && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenBy(x => x.historyData.ObjectId).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.Descending && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectId).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.None && byObjectId == SortBy.Ascending && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectId).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.None && byEventPath == SortBy.Descending)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.None && byEventPath == SortBy.Ascending)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenBy(x => x.historyData.EventPath).ToList();
        }
        else if (byObjectType == SortBy.Ascending && byObjectId == SortBy.Descending && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderBy(x => x.historyData.ObjectType).ThenByDescending(x => x.historyData.ObjectId).ToList();
        }
        else if (byObjectType == SortBy.Descending && byObjectId == SortBy.Ascending && byEventPath == SortBy.None)
        {
            _historyItemViews = _historyItemViews.OrderByDescending(x => x.historyData.ObjectType).ThenBy(x => x.historyData.ObjectId).ToList();
        }

        // Only the data order is taken from the sorted rows; ClearAndRepopulate then discards the
        // rows themselves.
        var orderedHistoryData = new List<HistoryData>();
        // With all three keys None, the data controller's list is passed as it is, restoring
        // arrival order and including any records that never had a row. Codes outside 0 to 2 match
        // no branch and reach the else, which keeps the current row order.
        if(byObjectType == SortBy.None && byObjectId == SortBy.None && byEventPath == SortBy.None)
        {
            orderedHistoryData = DataController.HistoryDataList;
        }
        else
        {
            foreach (var item in _historyItemViews)
            {
                orderedHistoryData.Add(item.historyData);
            }
        }

        // Rebuilding creates new rows; each new row applies the active filters as it is added.
        ClearAndRepopulate(orderedHistoryData);
    }

}
