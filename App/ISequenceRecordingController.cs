/*
 * Exports a named sequence as a recording. CanExport is the check, StartExport takes an error
 * callback, and StopExport can delete the file.
 */
using System;

public interface ISequenceRecordingController
{
	bool IsExporting { get; }
	bool IsWaitingCapture { get; }
	bool CanExport();
	void StartExport(string sequenceName, Action onError);
	void StopExport(bool deleteFile);
}
