public partial class TaskFilterSettingsViewController
{
    public readonly ITaskFilter TaskFilter;
    public readonly ITaskFilterSettingsView TaskFilterSettingsView;
    public readonly IProjectDataStructureFilterController PDSFilterController;
    
    /// <summary>
    /// Subscribes to the view's button event and to the PDS controller's close event. The PDS
    /// controller keeps a reference to the view through its handler until Dispose is called.
    /// </summary>
    public TaskFilterSettingsViewController(ITaskFilter taskFilter, ITaskFilterSettingsView taskFilterSettingsView, IProjectDataStructureFilterController pdsFilterController)
    {
        TaskFilter               = taskFilter;
        TaskFilterSettingsView   = taskFilterSettingsView;
        PDSFilterController      = pdsFilterController;

        TaskFilterSettingsView.OnPDSFilterButtonClicked      += OnPDSFilterButtonClicked;
        // Closing the PDS view calls the view's toggle update directly, without passing through
        // this controller.
        PDSFilterController. OnPDSViewClosed                 += TaskFilterSettingsView.UpdatePDSFilterToggleDisplayState;
    }

    public void Dispose()
    {
        // Removes the same method groups the constructor added, so each subscription is undone.
        TaskFilterSettingsView.OnPDSFilterButtonClicked      -= OnPDSFilterButtonClicked;
        PDSFilterController. OnPDSViewClosed                 -= TaskFilterSettingsView.UpdatePDSFilterToggleDisplayState;
    }

    /// <summary>
    /// Opens the filter editor on the task filter's set; applying it replaces that set.
    /// </summary>
    private void OnPDSFilterButtonClicked() =>
        PDSFilterController.EditFilter(TaskFilter.PdsFilterSetList.Value, set => TaskFilter.PdsFilterSetList.Value = set, null);
}
