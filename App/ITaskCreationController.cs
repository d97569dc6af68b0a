/*
 * Disposable controller that creates a task between a start date and a finish date.
 */
using System;

public interface ITaskCreationController : IDisposable
{
	void CreateTask(DateTime startDate, DateTime finishDate);
}
