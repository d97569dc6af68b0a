/*
 * A history panel that raises add, sort and filter events, builds filter and history item views
 * from data, and updates a description.
 */
using System.Net.NetworkInformation;
using System;

public interface IHistoryView
{
	event Action OnHistoryAdd;
    event Action<int, int, int> OnSortHistory;
    event Action<string> OnFilterHistory;
	void ChangeDescription(HistoryData historyData);
	HistoryFilterItemView AddFilterView(string filterWord);
	HistoryItemView AddHistoryItem(HistoryData data);
	void SetFilterPanel();
}
