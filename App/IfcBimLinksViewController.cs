/*
 * Shows a task's IFC link summary in the BIM links panel and lets the user select the linked IFC
 * instances. On each active-task change it clears the panel and hides the select button when the
 * task has no IFC links. Otherwise it shows the button and adds three summary rows. Pressing
 * select finds the linked model by name, makes it the selection and replaces its sub-selection
 * with the linked instance ids.
 */
using System.Collections.Generic;

public class IfcBimLinksViewController : BimLinksViewController
{
    public readonly ISubSelection SubSelection;
    public readonly ISelection Selection;
    public readonly IProjectObjectManager ProjectObjectManager;

    private VALVIDEX.Controller.ProgrammeTask _task;

    public IfcBimLinksViewController(IActiveTask activeTask, IBimLinksView view, ISubSelection subSelection, 
        ISelection selection, IProjectObjectManager projectObjectManager) : base (activeTask, view)
    {
        SubSelection = subSelection;
        Selection = selection;
        ProjectObjectManager = projectObjectManager;

        View.IFCLinksEditor.OnSelect += SelectLinkedInstances;

        // Runs the task-change handler once so that a task already active at construction is
        // shown.
        if (ActiveTask.Value != null)
        {
            OnCurrentTaskChanged(activeTask.Value);
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        View.IFCLinksEditor.OnSelect -= SelectLinkedInstances;
    }

    protected override void OnCurrentTaskChanged(VALVIDEX.Controller.ProgrammeTask task)
    {
        // Clears every row the view tracks, including search-set and manual rows, not only IFC
        // ones.
        View.ClearBimLinkItems();

        if (task != _task)
        {
            _task = task;
        }

        if (task == null || !_task.HasIfcLinks)
        {
            View.IFCLinksEditor.CanSelect = false;
            return;
        }

        View.IFCLinksEditor.CanSelect = true;
        AddIFCLinks(task.IfcLinks);
    }

    protected override void OnEditorChanged(object editor)
    {
    }

    private void AddIFCLinks(TaskIfcBimLinks ifcLinks)
    {
        View.AddIFCItem("Model Name", ifcLinks.ModelName);
        View.AddIFCItem("Behaviour Type", ifcLinks.BehaviourType.ToString());
        View.AddIFCItem("Instance Count", ifcLinks.IfcProducts.Count.ToString());
    }

    private void SelectLinkedInstances()
    {
        // If the model is not found by name nothing happens; if it is found but has no
        // sub-selectable, the model is still selected but no instances are.
        if (_task.HasIfcLinks && ProjectObjectManager.TryFindProjectObject(_task.IfcLinks.ManagedModelName, out var projectObject))
        {
            IReadOnlyList<int> linkedInstances = _task.IfcLinks.GetLinkedInstances(projectObject);
            Selection.SetContents(projectObject);

            if (SubSelection.TryGet(projectObject, out var subSelectable))
            {
                subSelectable.SelectedIds.ApplySelection(SelectionType.Replace, linkedInstances);               
            }
        }
    }
}
