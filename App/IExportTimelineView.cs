/*
 * A timeline export view that is given a date range and a first keyframe date and can be switched
 * on or off.
 */
using System;

public interface IExportTimelineView {
	void SetRange(DateTimePeriod dateTimePeriod, DateTime firstKeyframeDate);
	void SetViewActive(bool isActive);
}
