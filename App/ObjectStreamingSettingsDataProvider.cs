/*
 * Fills the Info panel when the inspector targets are stream objects. One object gets identifying
 * fields plus actions that depend on its Active flag. Several objects get no fields and bulk
 * Activate/Deactivate actions. Each ProvideData call first detaches the previous _updateAction
 * from its events. It then stores a new closure that rebuilds the actions when the watched events
 * fire. Activate and Deactivate pass through FeatureEnforcer under the LiveAsBuilt feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;
using UnityEngine.Events;

public class ObjectStreamingSettingsDataProvider : IInspectorDataProvider
{
    public readonly IInbuiltModels InbuiltModels;
    public readonly ISensGridModels Models;
    public readonly IStreamObjectFollower Follower;
    public readonly IStreamedObjectDeleteController DeleteController;
    
    /// <summary>
    /// The same delegate instance must be used to subscribe and unsubscribe, so it is kept until
    /// the next ProvideData call.
    /// </summary>
    private Action _updateAction;
    /// <summary>
    /// Set only when exactly one stream object is targeted; its Active event holds _updateAction.
    /// </summary>
    private StreamObject _currentObject;
    public Feature Feature => Features.LiveAsBuilt;
    /// <summary>
    /// These fields are replaced with the result of WithAction bound to the current object on every
    /// refresh.
    /// </summary>
    public NamedAction _activateAction = new("Activate", null);
    public NamedAction _deactivateAction = new("Deactivate", null);
    public NamedAction _focusAction = new("Focus", null);
    public NamedAction _followAction = new("Follow", null);
    public NamedAction _unfollowAction = new("Unfollow", null);

    public ObjectStreamingSettingsDataProvider(IInbuiltModels inbuiltModels, ISensGridModels models, IStreamObjectFollower follower,
        IStreamedObjectDeleteController deleteController)
    {
        InbuiltModels = inbuiltModels;
        Models = models;
        Follower = follower;
        DeleteController = deleteController;
    }
        
    public void ProvideData(InspectorData data)
    {
        // Unhook from the previous single object first, or the old closure would keep rebuilding
        // actions for an object no longer shown.
        if (_currentObject != null)
        {
            _currentObject.Active.OnValueChanged -= _updateAction;
            _currentObject = null;
        }

        // Removed and cleared on every call so at most one collection subscription survives
        // between selections.
        Models.ActiveObjects.OnCollectionModified -= _updateAction;
        _updateAction = null;
        if (data.Targets.TryConvertAll(out List<StreamObject> streamObjects))
        {
            // The early return skips the ActiveObjects subscription: a single object listens only
            // to its own Active flag.
            if (streamObjects.Count == 1)
            {
                _currentObject = streamObjects[0];
                var infoSettings = GatherInfoSettings( data, _currentObject);
                SetSingleSelectionActions(infoSettings, _currentObject);
                _updateAction = () => SetSingleSelectionActions(infoSettings, _currentObject);
                _currentObject.Active.OnValueChanged += _updateAction;
                return;
            }
            else
            {
                // With several objects the per-object Info rows are cleared, and the actions are
                // recomputed whenever ActiveObjects is modified.
                var infoSettings = data.GetOrCreate<ObjectStreamingInfoData>();
                infoSettings.Value.Info = null;
                SetMultiSelectionActions(infoSettings, streamObjects);
                _updateAction = () => SetMultiSelectionActions(infoSettings, streamObjects);
            }
            
            Models.ActiveObjects.OnCollectionModified += _updateAction;
        }
    }

    /// <summary>
    /// Collects rows in a pooled list and copies them with ToArray, because the pooled list is
    /// disposed when the method returns. The three Ids are always added, while the text fields are
    /// added only when non-blank.
    /// </summary>
    private EventfulValue<ObjectStreamingInfoData> GatherInfoSettings(InspectorData data, StreamObject streamedObject)
    {
        var infoSettings = data.GetOrCreate<ObjectStreamingInfoData>();
        using var infoFields = PooledList<EventfulField>.Acquire();
        
        infoFields.Add(EventfulField.Create("Tenant Id", streamedObject.TenantId.ToString()));
        infoFields.Add(EventfulField.Create("Project Id", streamedObject.ProjectId.ToString()));
        infoFields.Add(EventfulField.Create("Instrument Id", streamedObject.InstrumentId.ToString()));

        AddIfHasValue(infoFields, "Name", streamedObject.InstruDisplayName);
        AddIfHasValue(infoFields, "Device Serial Num", streamedObject.InstruName);
        AddIfHasValue(infoFields, "Setup By", streamedObject.SetupBy);
        AddIfHasValue(infoFields, "Model", streamedObject.Model);
        AddIfHasValue(infoFields, "Plant Number", streamedObject.PlantNumber);
        AddIfHasValue(infoFields, "Plant Type", streamedObject.PlantType);
        AddIfHasValue(infoFields, "Site Name", streamedObject.SiteName);
        AddIfHasValue(infoFields, "Notes", streamedObject.Notes);
            
        infoSettings.Value.Info = infoFields.ToArray();

        return infoSettings;
    }

    /// <summary>
    /// Null, empty or whitespace-only values add no row, so Notes of "  " is skipped.
    /// </summary>
    private static void AddIfHasValue(PooledList<EventfulField> infoFields, string heading, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }
            
        infoFields.Add(EventfulField.Create(heading, value));
    }

    /// <summary>
    /// An active object gets Deactivate (a delete request), Focus, and whichever of Follow/Unfollow
    /// matches the follower's current state; an inactive one gets only Activate.
    /// </summary>
    private void SetSingleSelectionActions(ObjectStreamingInfoData infoSettings, StreamObject streamedObject)
    {
        if (streamedObject.Active.Value)
        {
            _deactivateAction = _deactivateAction.WithAction(() => DeleteController.RequestDelete(streamedObject));
            _focusAction = _focusAction.WithAction(() => Follower.FocusObject(streamedObject));
            _followAction = _followAction.WithAction(() => FollowCurrentObject(streamedObject));
            _unfollowAction = _unfollowAction.WithAction(() => UnfollowCurrentObject(streamedObject));

            var followOrUnfollowAction = Follower.IsFollowingObject(streamedObject) ? _unfollowAction : _followAction;
                
            // Only Deactivate and Activate go through the feature check; Focus and Follow/Unfollow
            // are added as built.
            FeatureEnforcer.Enforce(Feature, ref _deactivateAction);
            infoSettings.Actions.SetContents(new [] { _deactivateAction, _focusAction, followOrUnfollowAction});
        }
        else
        {
            _activateAction = _activateAction.WithAction(() => Models.SetActive(streamedObject, true));
            FeatureEnforcer.Enforce(Feature, ref _activateAction);
            infoSettings.Actions.SetContents(new [] { _activateAction});
        }
    }
        
    private void SetMultiSelectionActions(ObjectStreamingInfoData infoSettings, List<StreamObject> streamObjects)
    {
        // Example: 3 selected with 3 active shows Deactivate only, 0 active shows Activate only,
        // and 1 of 3 shows both.
        var activeCount = streamObjects.Where(obj => obj.Active.Value).Count();
        var allActive = activeCount == streamObjects.Count;
        var noneActive = activeCount == 0;
        _activateAction = _activateAction.WithAction(() =>
        {
            // Only inactive objects are passed to SetActive; already active ones are left alone.
            foreach (var streamedObject in streamObjects)
            {
                if (!streamedObject.Active.Value)
                {
                    Models.SetActive(streamedObject, true);
                }
            }
        });
        
        FeatureEnforcer.Enforce(Feature, ref _activateAction);
        
        // The whole list goes to the delete controller in one request.
        _deactivateAction = _deactivateAction.WithAction(() => DeleteController.RequestDelete(streamObjects));
        FeatureEnforcer.Enforce(Feature, ref _deactivateAction);

        if (allActive)
        {
            infoSettings.Actions.SetContents(new [] { _deactivateAction });
        }
        else if (noneActive)
        {
            infoSettings.Actions.SetContents(new [] { _activateAction });
        }
        else
        {
            infoSettings.Actions.SetContents(new [] { _activateAction, _deactivateAction });
        }
    }

    /// <summary>
    /// No follower event is subscribed here, so _updateAction is called by hand to swap Follow for
    /// Unfollow (and back in UnfollowCurrentObject).
    /// </summary>
    private void FollowCurrentObject(StreamObject streamedObject)
    {
        Follower.Follow(streamedObject);
        _updateAction();
    }

    private void UnfollowCurrentObject(StreamObject streamedObject)
    {
        Follower.Unfollow(streamedObject);
        _updateAction();
    }
}
