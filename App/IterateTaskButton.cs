/*
 * A button that steps the active task backward or forward through the programme's task list,
 * following TaskDirection. It re-checks whether it can be clicked after each click, each change to
 * the task list and each change of active task, and disables itself when the step would leave the
 * list.
 */
using UnityEngine;
using UnityEngine.UI;

public class IterateTaskButton : MonoBehaviour
{
    /// <summary>
    /// Offset added to the active task's index: -1 targets the previous task and 1 the next one.
    /// </summary>
    [Range(-1, 1)]
    public int TaskDirection = 0;

    [Zenject.Inject]
    public readonly IActiveTask ActiveTask;
    [Zenject.Inject]
    public readonly IProgrammeTasks ProgrammeTasks;

    [field: SerializeField]
    public Button Button
    {
        get;
        private set;
    }

    protected virtual void OnEnable()
    {
        if (ActiveTask == null || ProgrammeTasks == null)
        {
            return;
        }

        Button.onClick.AddListener(IterateTask);
        ProgrammeTasks.AllCakeTasks.OnCollectionModified += CheckInteractibility;
        ActiveTask.OnValueChanged += CheckInteractibility;
        CheckInteractibility();
    }

    protected virtual void OnDisable()
    {
        if (ActiveTask == null || ProgrammeTasks == null)
        {
            return;
        }
        Button.onClick.RemoveListener(IterateTask);
        ProgrammeTasks.AllCakeTasks.OnCollectionModified -= CheckInteractibility;
        ActiveTask.OnValueChanged -= CheckInteractibility;
    }

    private void IterateTask()
    {
        ActiveTask.SelectNextTask(ProgrammeTasks.AllCakeTasks, TaskDirection);
        CheckInteractibility();
    }

    private void CheckInteractibility()
    {
        // Example: with 5 tasks, the active task at index 4 and direction 1, the target is 5,
        // outside 0..4, so the button is disabled. IndexOf gives -1 when the active task is not in
        // the list, so direction 1 then targets index 0.
        int value = ProgrammeTasks.AllCakeTasks.IndexOf(ActiveTask.Value) + TaskDirection;
        Button.SetInteractable(value >= 0 && value < ProgrammeTasks.AllCakeTasks.Count);
    }
}
