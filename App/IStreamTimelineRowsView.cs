/*
 * Rows view that can refresh all rows and raises an event with an updated row.
 */
using System;

public interface IStreamTimelineRowsView
{
	event Action<StreamTimelineRowView> OnRowUpdated;

	void RefreshAll();
}
