/*
 * Holds history entries and announces newly created ones.
 */
using System.Collections.Generic;
using System;

public interface IHistoryDataController
{
	event Action<HistoryData> OnHistoryCreate;
	List<HistoryData> HistoryDataList { get; }
}
