/*
 * Keeps the active AR view's visibility sets in step with the loaded project objects and what they
 * show. SetVisibilitySets either captures the current scene or first applies the given sets to the
 * scene. It then subscribes to visibility, load and removal events, each of which queues a
 * deferred recapture through DelayCall. StopTrackingAndClear removes those subscriptions, drops
 * any queued recapture and empties the sets. Each capture rebuilds the list from the scene,
 * reusing existing set objects by GUID, and then recomputes the view's filter mode and value.
 * Quality changes go through undo/redo, and both directions queue a recapture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;

/// <summary>
/// Keeps track and updates the active Visibility Sets <br/>
/// while ensuring the currently loaded ProjectObjects match the <see cref="ActiveArView"/>
/// </summary>
public interface IVisibilitySetCoordinator
{
    void SetVisibilitySets(List<VisibilitySet> visibilitySets);
    void StopTrackingAndClear();
    void OnVisibilitySetQuality(List<VisibilitySet> sets, VisibilitySetQuality quality);
}

public class VisibilitySetCoordinator : IVisibilitySetCoordinator
{
    public const string UnsupportedHeading = "Unsupported Models";
    public const string UnsupportedDisplayName =
        "The following models aren't supported in LorsaniaMaps:";
    public const string DontShowAgainKey = "_dontShowAgain";
    public const string DontShowAgainDisplayName = "Don't show this message again.";
    public const string AcceptLabel = "Accept";
    

    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IProjectObjectController ProjectObjectController;
    public readonly IActiveArView ActiveArView;
    public readonly IUndoRedo UndoRedo;

    public static string UnsupportedObjectInfo(IProjectObject projectObject) => $"\t{projectObject.Data.ModelFileName}";

    public VisibilitySetCoordinator(IProjectObjectManager projectObjectManager, IProjectObjectController projectObjectController
        , IActiveArView activeArView, IUndoRedo undoRedo)
    {
        this.ProjectObjectManager = projectObjectManager;
        this.ProjectObjectController = projectObjectController;
        this.ActiveArView = activeArView;
        this.UndoRedo = undoRedo;
        
        // A global quality change is applied to every current set through the same undoable path
        // as per-set changes.
        ActiveArView.CurrentFilterModeValueQuality.OnValueChangedTo += OnGlobalQualitySet;
    }

    /// <summary>
    /// Brimeto models, non-project objects and objects without BIM properties are never published.
    /// </summary>
    private static bool CanPublishObject(IProjectObject projectObject) 
        => projectObject.BimPropertiesHandler is not null && !projectObject.Data.IsTrimBim() && !projectObject.Data.IsNonProjectObject;
    
    private void OnGlobalQualitySet(VisibilitySetQuality quality)
    {
        // ToList takes a snapshot, so the undo entry keeps the sets that existed at this moment.
        OnVisibilitySetQuality(ActiveArView.CurrentVisibilitySets.ToList(), quality);
    }

    public void OnVisibilitySetQuality(List<VisibilitySet> sets, VisibilitySetQuality quality)
    {
        // UndoRedo for each set
        List<(VisibilitySet set, float state, float performanceMetric)> originalStates = new ();
        // Records each set's simplify value and metric before the change, for the undo delegate.
        foreach (VisibilitySet set in sets)
        {
            originalStates.Add((set, set.simplify.Value, set.performanceMetric));
        }
        
        // The entry is built with undo first and redo second, and Do() is called on it before it
        // is handed to UndoRedo.
        UndoRedo.Add(
            new UndoRedoDelegates(
                () =>
                {
                    // Undo restores the recorded values and reports whether any set was still
                    // non-null.
                    bool anything = false;
                    foreach ((VisibilitySet set, float state, float performanceMetric) in originalStates)
                    {
                        if (set != null)
                        {
                            set.simplify = state;
                            set.performanceMetric = performanceMetric;
                            anything = true;
                        }
                    }

                    if (anything) DelayedVisibilitySetsChanged();
                    return anything;
                },
                () =>
                {
                    // Redo applies the new quality to each set and recomputes its metric.
                    bool anything = false;
                    foreach (VisibilitySet set in sets)
                    {
                        if (set != null)
                        {
                            set.simplify = quality.ToFloat();
                            // p is null when no loaded project object has the set's GUID.
                            var p = ProjectObjectManager.ProjectObjects.FirstOrDefault(x => x.Data.GUID == set.projectObjectGUID);
                            set.performanceMetric = ArUtilities.GetPerformanceMetricValue(set, p, null);
                            anything = true;
                        }
                    }

                    if (anything) DelayedVisibilitySetsChanged();
                    return anything;
                }
            ).Do()
        );
    }

    /// <summary>
    /// Assign a new set of Visibility Sets
    /// </summary>
    /// <param name="visibilitySets">The new Visibility Sets, or null if synchronizing scene to publish project visibility sets</param>
    public void SetVisibilitySets(List<VisibilitySet> visibilitySets)
    {
        // Null means the scene is the source of truth; a list means the scene must first be made
        // to match that list.
        if (visibilitySets is null)
            ///Capturing - published project does not have any visibility sets
            CaptureAndRefreshVisibilitySets();
        else
            ///Setting - published project already has visibility sets
            SetAndRefreshVisibilitySets(visibilitySets);

        // These subscriptions are removed in StopTrackingAndClear.
        ModelLinker.OnVisibilityChanged += DelayedCaptureAndRefreshVisibilitySets; // Set Visibility Masks (isolateBy)
        ProjectObjectController.OnProjectObjectLoaded += DelayedCaptureAndRefreshVisibilitySets;
        ProjectObjectController.OnProjectObjectRemoved += DelayedCaptureAndRefreshVisibilitySets;
    }

    /// <summary>
    /// Stop auto-updating of Visibility Sets <br/>
    /// and clears them
    /// </summary>
    public void StopTrackingAndClear()
    {
        ModelLinker.OnVisibilityChanged -= DelayedCaptureAndRefreshVisibilitySets;
        ProjectObjectController.OnProjectObjectLoaded -= DelayedCaptureAndRefreshVisibilitySets;
        ProjectObjectController.OnProjectObjectRemoved -= DelayedCaptureAndRefreshVisibilitySets;
        // Cancels a pending capture so it cannot refill the sets after they are cleared.
        DelayCall.UniqueCalls.Remove(CaptureAndRefreshVisibilitySets);
        ActiveArView.CurrentVisibilitySets.Clear();
    }

    //For times when we may be updating a lot (isolate by, select in schedule etc)
    private void DelayedVisibilitySetsChanged()
    {
        // Queues the same delegate as the event handlers, so the Remove in StopTrackingAndClear
        // cancels this as well.
        DelayCall.AddUnique(CaptureAndRefreshVisibilitySets);
    }
    
    /// <summary>
    /// The project object argument is ignored; the whole scene is recaptured.
    /// </summary>
    private void DelayedCaptureAndRefreshVisibilitySets(IProjectObject _)
    {
        DelayCall.AddUnique(CaptureAndRefreshVisibilitySets);
    }

    private void CaptureAndRefreshVisibilitySets()
    {
        // A copy of the current sets is passed so their simplify values can be carried into the
        // rebuilt list.
        RefreshViewVisibilitySets(CaptureSceneVisibility(ActiveArView.CurrentVisibilitySets.ToList()));
    }

    private void SetAndRefreshVisibilitySets(List<VisibilitySet> visibilitySets)
    {
        SetSceneVisibility(visibilitySets);
        // After applying the sets, the scene is captured back, with the supplied sets as the
        // source of simplify values.
        RefreshViewVisibilitySets(CaptureSceneVisibility(visibilitySets));
    }

    private void RefreshViewVisibilitySets(List<VisibilitySet> visibilitySets)
    {
        // The modified event is raised explicitly once after the contents are replaced.
        ActiveArView.CurrentVisibilitySets.SetContents(visibilitySets, false);
        ActiveArView.CurrentVisibilitySets.InvokeCollectionModified();
        
        // Filter mode and value are derived from all sets together.
        ProjectFilterMode filterMode = ArUtilities.GetPerformanceMetric(visibilitySets, out float filterValue);
        ActiveArView.CurrentFilterModeValue.Value = filterValue;
        ActiveArView.CurrentFilterMode.ForceSetValue(filterMode);
    }

    private void SetSceneVisibility(List<VisibilitySet> visibilitySets)
    {
        var projectObjects = ProjectObjectManager.ProjectObjects;
        for (int i = 0; i < projectObjects.Count; i++)
        {
            var projectObject = projectObjects[i];
            // Objects that can't be published are always hidden under the controller mask.
            if (!CanPublishObject(projectObject))
            {
                projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
                continue;
            }
            var matchingSet = visibilitySets?.Find(x => x.projectObjectGUID == projectObject.Data.GUID);
            // Objects that have no matching set are hidden.
            if (matchingSet is null)
            {
                projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
                continue;
            }

            var solidEntityIds = matchingSet.visibleEntityIds;
            // Null entity ids mean the whole object is shown; capture produces this when every
            // instance is visible and the model has no entity ids.
            if (solidEntityIds is null)
            {
                projectObject.ModelLinker.UnHide(ProjectObjectModelLinker.VisibilityMaskForController);
                continue;
            }
            // Entity ids are mapped to instance ids in a pooled list, which is released after the
            // mask is set.
            var solidInstanceIds = ObjectPool.AcquireList<int>();
            projectObject.ModelLinker.EntityIdsToInstanceIds(solidEntityIds, solidInstanceIds);
            projectObject.ModelLinker.SetInstancesShown(ProjectObjectModelLinker.VisibilityMaskForController, solidInstanceIds, true);
            ObjectPool.Release(solidInstanceIds);
        }
    }
    
    private List<VisibilitySet> CaptureSceneVisibility(List<VisibilitySet> currentVisibilitySets)
    {
        // Stays null when no object yields a set, so callers can receive null rather than an empty
        // list.
        List<VisibilitySet> visibilitySets = null;
        var projectObjects = ProjectObjectManager.ProjectObjects;
        for (int i = 0; i < projectObjects.Count; i++)
        {
            var projectObject = projectObjects[i];
            // Unpublishable objects still get a set: the existing one if present, otherwise a new
            // one marked IsUnsupported. This keeps them in the list for display.
            if (!CanPublishObject(projectObject))
            {
                projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
                VisibilitySet set = null;
                VisibilitySet existingSet = ActiveArView.CurrentVisibilitySets.FirstOrDefault(x => x.projectObjectGUID == projectObject.Data.GUID);
                if (existingSet != null)
                {
                    set = existingSet;
                }
                else
                {
                    set = new VisibilitySet
                    {
                        projectObjectName = projectObject.Data.ModelFileName,
                        projectObjectGUID = projectObject.Data.GUID,
                        IsUnsupported = true,
                    };
                }
                visibilitySets ??= new List<VisibilitySet>();
                visibilitySets.Add(set);
                continue;
            }
            var solidInstanceIds = projectObject.ModelLinker.VisibilityMaskSet.GetOnInstances();
            // A publishable object with nothing visible gets no set.
            if (solidInstanceIds.Count <= 0)  continue;

            var instanceCount = projectObject.ModelLinker.InstanceCount;
            var data = projectObject.Data;
            var isAll = false;
            List<int> solidEntityIds;
            // For example, 120 of 120 instances visible sets isAll and copies all entity ids. 30
            // of 120 maps those instances to a deduplicated set of entity ids.
            if (solidInstanceIds.Count == instanceCount)
            {
                ///Shorthand - All instances are shown, just capture all EntityIds
                isAll = true;
                solidEntityIds = data.EntityIds is { Count: > 0 } ? new List<int>(data.EntityIds) : null;
            }
            else
            {
                var entityIds = new HashSet<int>();
                projectObject.ModelLinker.InstanceIdsToEntityIds(solidInstanceIds, entityIds);
                solidEntityIds = entityIds.ToList();
            }
            
            visibilitySets ??= new List<VisibilitySet>();
            // Looks in the view's current sets, not the parameter, and updates a found set in
            // place so the same object is kept.
            var visibilitySet = ActiveArView.CurrentVisibilitySets.FirstOrDefault(x => x.projectObjectGUID == projectObject.Data.GUID);
            if (visibilitySet is not null)
            {
                visibilitySet.type = data.GetModelType();
                visibilitySet.pivotMode = data.PivotMode;
                visibilitySet.pivotOffset = data.PivotOffset;
                visibilitySet.localPivotPosition = data.LocalPivotPosition;
                visibilitySet.transform = data.Transform;
                visibilitySet.visibleEntityIds = solidEntityIds;
                visibilitySet.isAll = isAll;
            }
            else
            {
                visibilitySet = new VisibilitySet(data.GetModelType(), data.ModelFileName, data.GUID, data.ModelUrn, data.PivotMode, data.PivotOffset,
                    data.LocalPivotPosition, data.Transform, solidEntityIds, 1, isAll, 0);
            }

            // Carries over simplify from the set in the given list that Matches; in the
            // SetAndRefresh path, that is the supplied list.
            if (!currentVisibilitySets.IsNullOrEmpty())
            {
                var currentSet = currentVisibilitySets.Find(x => x.Matches(visibilitySet));
                if (currentSet != null)
                {
                    visibilitySet.simplify = currentSet.simplify;
                }
            }
            
            // The visible fraction is computed in float; 30 of 120 gives 0.25, whereas integer
            // division would give 0.
            visibilitySet.performanceMetric = ArUtilities.GetPerformanceMetricValue(visibilitySet.Quality,(float)solidInstanceIds.Count/instanceCount, projectObject);
            visibilitySets.Add(visibilitySet);
        }

        return visibilitySets;
    }


}
