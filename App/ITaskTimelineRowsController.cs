/*
 * Disposable controller that focuses the rows on a given programme task.
 */
using VALVIDEX.Controller;

public interface ITaskTimelineRowsController : System.IDisposable
{
	void FocusTask(ProgrammeTask task);
}
