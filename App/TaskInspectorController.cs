/*
 * Keeps an inspector view pointed at the active task. Each change schedules a deferred
 * RefreshView, which passes the task to the view as its only target.
 */
using VALVIDEX.Controller;
using System;
using VALVIDEX;

public class TaskInspectorController : IDisposable
{
    public readonly IInspectorView InspectorView;
    public readonly IActiveTask ActiveTask;

    public TaskInspectorController(IInspectorView inspectorView, IActiveTask activeTask)
    {
        InspectorView = inspectorView;
        ActiveTask = activeTask;

        // Also runs the handler at once, so the view shows the current task from the start.
        ActiveTask.InvokeAndRegisterOnValueChanged(OnTaskChanged);
    }

    public void Dispose()
    {
        ActiveTask.OnValueChanged -= OnTaskChanged;
    }

    private void OnTaskChanged()
    {
        DelayCall.AddUnique(RefreshView);
    }

    private void RefreshView()
    {
        if (InspectorView.IsNullOrDestroyed()) return;

        var targets = ObjectPool.AcquireList<object>();
        targets.Add(ActiveTask.Value);
        InspectorView.SetTargets(targets);
        ObjectPool.Release(targets);
    }
}
