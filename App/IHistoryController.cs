/// <summary>
/// Adds history filter words and sorts histories by three order settings.
/// </summary>
public interface IHistoryController
{
	void AddFilterItem(string filter);
	void SortHistories(int objectTypeOrder, int objectIdOrder, int eventPathOrder);
}
