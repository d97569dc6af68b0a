/*
 * Keeps one BimCvsSettings per model and routes visualisation, programme and per-frame calls to
 * them. A static Instance exposes the library; it is set in the constructor and cleared in
 * Dispose. Changes in the visualisation store reach every model: deletions remove the task and
 * other changes update it. TryAddOrMarkBimTask creates a model's settings lazily and then marks or
 * creates the task's entry. Apply runs each model for a date and passes the resulting transparency
 * to the visibility controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IBimCvsSettingsLibrary
{
    void Apply(DateTime dateTime);
    bool TryAddOrMarkBimTask(IProjectObjectCommon bimCommon, VALVIDEX.Controller.ProgrammeTask task, HashSet<int> currentInstanceIds, bool regatherLinks);
    bool TryRemoveBim(IProjectObjectCommon bim);
    bool TryRemoveTask(VALVIDEX.Controller.ProgrammeTask task);
    bool TryResetTask(VALVIDEX.Controller.ProgrammeTask task);
    bool TryApplyToBimMaterial(IProjectObjectCommon bim, Material material);
    
    static IBimCvsSettingsLibrary Instance { get; protected set; }
}

/// <summary>
/// Centralized library for BimCvsSettings.
/// This needs to know about CVS settings validity (removed Bim and/or tasks) so does that here.
/// It also depends on IBimLinkVisualisations so creates bimSettings from missed messages if made late.
/// Sets visibility for Bims using CVS.
/// </summary>
public class BimCvsSettingsLibrary : IBimCvsSettingsLibrary, IDisposable
{
    public readonly IBimLinkVisualisations Visualisations;
    public readonly IModelVisibilityController ModelVisibility;
    
    private readonly Dictionary<IProjectObjectCommon, BimCvsSettings> _bimToSettings = new Dictionary<IProjectObjectCommon, BimCvsSettings>();

    public BimCvsSettingsLibrary(IBimLinkVisualisations visualisations, IModelVisibilityController modelVisibility)
    {
        Visualisations = visualisations;
        Visualisations.OnValueChanged += OnVisualisationChanged;
        ModelVisibility = modelVisibility;

        // Assigned per construction, so the most recently constructed library is the one exposed.
        IBimCvsSettingsLibrary.Instance = this;
    }

    public void Dispose()
    {
        IBimCvsSettingsLibrary.Instance = null;
        Visualisations.OnValueChanged -= OnVisualisationChanged;
            
        foreach (BimCvsSettings settings in _bimToSettings.Values)
        {
            settings.Dispose();
        }
        _bimToSettings.Clear();
    }

    private void OnVisualisationChanged(BimLinkVisualisationSetData data)
    {
        // Deleted is set by BimLinkVisualisations when a visible entry is removed.
        if (data.Deleted)
        {
            foreach (BimCvsSettings bimSettings in _bimToSettings.Values)
            {
                bimSettings.TryRemoveTask(data.TaskId);
            }
        }
        else
        {
            foreach (BimCvsSettings bimSettings in _bimToSettings.Values)
            {
                bimSettings.TryUpdateTask(data);
            }
        }
    }

    public void Apply(DateTime dateTime)
    {
        foreach ((IProjectObjectCommon bim, BimCvsSettings bimSettings) in _bimToSettings)
        {
            bimSettings.Apply(dateTime, out bool isTransparent);
            
            // Transparency is recomputed on each Apply and forwarded per model.
            ModelVisibility.TryForceProjectObjectTransparency((IProjectObject)bim, this, isTransparent);
        }
    }

    public bool TryAddOrMarkBimTask(IProjectObjectCommon bimCommon, VALVIDEX.Controller.ProgrammeTask task, HashSet<int> currentInstanceIds, bool regatherLinks)
    {
        IProjectObject bim = (IProjectObject)bimCommon;
        
        // A model gets settings only when the task has BIM links, stored visualisation data exists
        // and TryCreateFor succeeds. Otherwise the call returns false and nothing is stored.
        if (!_bimToSettings.TryGetValue(bim, out BimCvsSettings bimSettings))
        {
            if (!task.HasBimLinks || !Visualisations.TryGet(task.UniqueId, out BimLinkVisualisationSetData _) || !BimCvsSettings.TryCreateFor(bim, out bimSettings))
                return false;

            _bimToSettings[bim] = bimSettings;
        }

        // An existing task entry is marked first; only when that fails is a new CvsTask built from
        // the currently stored data.
        if (bimSettings.TryMarkTask(task.UniqueId, currentInstanceIds, regatherLinks))
            return true;

        if (task.HasBimLinks && Visualisations.TryGet(task.UniqueId, out BimLinkVisualisationSetData data))
        {
            bimSettings.GetOrCreateAndMarkSettings(new CvsTask(task, data), currentInstanceIds, regatherLinks);
            return true;
        }

        return false;
    }

    public bool TryRemoveBim(IProjectObjectCommon bim)
    {
        if (!_bimToSettings.TryGetValue(bim, out BimCvsSettings bimSettings))
            return false;

        // Disposed and forgotten; a later TryAddOrMarkBimTask for this model creates new settings.
        bimSettings.Dispose();
        _bimToSettings.Remove(bim);

        return true;
    }
    
    public bool TryRemoveTask(VALVIDEX.Controller.ProgrammeTask task)
    {
        bool result = false;
        
        foreach (BimCvsSettings bimSetting in _bimToSettings.Values)
        {
            // The non-short-circuit OR visits every model, and the result is true if any model
            // removed the task.
            result |= bimSetting.TryRemoveTask(task.UniqueId);
        }

        return result;
    }

    public bool TryResetTask(VALVIDEX.Controller.ProgrammeTask task)
    {
        bool result = false;
        
        foreach (BimCvsSettings bimSettings in _bimToSettings.Values)
        {
            result |= bimSettings.TryResetTask(task.UniqueId);
        }

        return result;
    }

    public bool TryApplyToBimMaterial(IProjectObjectCommon bim, Material material)
    {
        if (!_bimToSettings.TryGetValue(bim, out BimCvsSettings bimSettings))
        {
            return false;
        }
        
        // Returns true whenever the model has settings, whatever ApplyToMaterial does.
        bimSettings.ApplyToMaterial(material);
        return true;
    }
}
