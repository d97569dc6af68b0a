/*
 * Abstract base that connects a BIM links view to the active task. The constructor subscribes to
 * task changes and to the Add events of the search-set and manual link editors. Each Add is
 * forwarded to an abstract handler along with the editor that fired it. Dispose removes the same
 * subscriptions, so overrides must call base.Dispose.
 */
using System;
using VALVIDEX.Controller;

public abstract class BimLinksViewController : IDisposable
{
    public readonly IBimLinksView View;
    public readonly IActiveTask ActiveTask;

    public BimLinksViewController( IActiveTask activeTask, IBimLinksView view)
    {
        View = view;
        ActiveTask = activeTask;
        ActiveTask.OnValueChangedTo += OnCurrentTaskChanged;
        
        View.SearchSetLinksEditor.OnAdd += SearchSetEditor;
        View.ManualLinksEditor.OnAdd += ManualEditor;
    }

    private void SearchSetEditor()
    {
        OnEditorChanged(View.SearchSetLinksEditor);
    }

    protected abstract void OnCurrentTaskChanged(ProgrammeTask programmeTask);

    private void ManualEditor()
    {
        OnEditorChanged(View.ManualLinksEditor);
    }

    protected abstract void OnEditorChanged(object editor);

    public virtual void Dispose()
    {
        ActiveTask.OnValueChangedTo -= OnCurrentTaskChanged;
        View.SearchSetLinksEditor.OnAdd -= SearchSetEditor;
        View.ManualLinksEditor.OnAdd -= ManualEditor;
    }
}
