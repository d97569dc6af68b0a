/*
 * Stores the visible visualisation settings per task id, plus a backup layer for temporary
 * overrides. Override saves the prior value once and shows the new settings; Restore puts the
 * saved value back. While a backup exists, Set and Delete change only the backup, so the override
 * stays visible. OnValueChanged fires whenever the visible settings change, and carries Deleted
 * set to true on removal.
 */
using System;
using System.Collections.Generic;

public class BimLinkVisualisations : IBimLinkVisualisations
{
    public event Action<BimLinkVisualisationSetData> OnValueChanged;

    /// <summary>
    /// Template cloned by Get for tasks without stored settings.
    /// </summary>
    private static readonly BimLinkVisualisationSetData Default = new() { Style = BimLinkVisualisationStyle.None, ColorMode = BimLinkVisualisationColorMode.Tint };
    private readonly Dictionary<int, BimLinkVisualisationSetData> TaskIdToSettings = new Dictionary<int, BimLinkVisualisationSetData>();
    private readonly Dictionary<int, BimLinkVisualisationSetData> TaskIdToBackup = new Dictionary<int, BimLinkVisualisationSetData>();

    public void Set(BimLinkVisualisationSetData settings)
    {
        if (TaskIdToBackup.ContainsKey(settings.TaskId))
        {
            TaskIdToBackup[settings.TaskId] = settings;
        }
        else
        {
            TaskIdToSettings[settings.TaskId] = settings; // Backup is null/missing so we can notify and handle it.
            OnValueChanged?.Invoke(settings);
        }
    }

    public void Delete(int taskId)
    {
        // With an override active, this drops the saved value. A later Restore then finds no
        // backup and returns, so the override stays visible.
        if (TaskIdToBackup.Remove(taskId, out BimLinkVisualisationSetData _))
            return;

        if (TaskIdToSettings.Remove(taskId, out BimLinkVisualisationSetData settings))
        {
            settings.Deleted = true; // Indicate deletion
            OnValueChanged?.Invoke(settings); // Handle.
        }
    }

    public void Override(BimLinkVisualisationSetData settings)
    {
        // If we've already added a backup for this taskId then don't alter due to some Set/Delete typeoperations
        if (!TaskIdToBackup.ContainsKey(settings.TaskId))
        {
            TaskIdToSettings.TryGetValue(settings.TaskId, out BimLinkVisualisationSetData backup);
            // backup is null when the task had no settings; Restore then deletes the entry instead
            // of setting it.
            TaskIdToBackup[settings.TaskId] = backup;
        }

        TaskIdToSettings[settings.TaskId] = settings;
        OnValueChanged?.Invoke(settings);
    }

    public void Restore(int taskId)
    {
        if (!TaskIdToBackup.Remove(taskId, out BimLinkVisualisationSetData backup))
            return;

        if (backup == null)
        {
            Delete(taskId);
            return;
        }

        Set(backup);
    }

    public BimLinkVisualisationSetData Get(string programmeId, int taskId)
    {
        if (!TaskIdToSettings.TryGetValue(taskId, out BimLinkVisualisationSetData settings))
        {
            // A stored entry is returned as the stored instance itself. A missing one gets a fresh
            // clone that is not added to the store.
            settings = Default.Clone();
            settings.ProgrammeId = programmeId;
            settings.TaskId = taskId;
        }

        return settings;
    }
    
    public bool TryGet(int taskId, out BimLinkVisualisationSetData data) => TaskIdToSettings.TryGetValue(taskId, out data);

    public void Clear()
    {
        // Leaves TaskIdToBackup as it is and raises no OnValueChanged.
        TaskIdToSettings.Clear();
    }
}
