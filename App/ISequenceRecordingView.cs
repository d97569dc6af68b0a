/*
 * Popup showing a sequence name and export progress as a percentage with remaining time, plus a
 * cancel event.
 */
using System;

public interface ISequenceRecordingView : IPopup
{
	event Action OnCancel;

	void SetHeader(string sequenceName);
	void SetProgress(float percentage, TimeSpan remainingTime);
}
