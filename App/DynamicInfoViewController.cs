/*
 * Base for controllers that redraw an info view whenever the active task changes. The constructor
 * subscribes OnCurrentTaskChanged, and Dispose unsubscribes it.
 */
using System;
using VALVIDEX.Controller;

public abstract class DynamicInfoViewController : IDisposable
{
	public readonly IActiveTask ActiveTask;
	public readonly IDynamicInfoView View;

	public DynamicInfoViewController(IActiveTask activeTask, IDynamicInfoView view)
	{
		View = view;
		ActiveTask = activeTask;

		ActiveTask.OnValueChangedTo += OnCurrentTaskChanged;
	}

	protected abstract void OnCurrentTaskChanged(ProgrammeTask task);

	public virtual void Dispose()
	{
		ActiveTask.OnValueChangedTo -= OnCurrentTaskChanged;
	}
}
