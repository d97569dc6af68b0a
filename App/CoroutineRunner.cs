/*
 * Runs registered callbacks on each Update and LateUpdate of this component. Each set is copied
 * into a pooled list before running, and an exception from one callback is logged without stopping
 * the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineRunner : MonoBehaviour, IGlobalCoroutineRunner
{
    ///////// Actions /////////
    private readonly HashSet<Action> UpdateActions = new();
    private readonly HashSet<Action> LateUpdateActions = new();

    /// <summary>
    /// Stored in sets, so adding the same delegate twice still runs it once per frame.
    /// </summary>
    public void AddUpdateAction(Action update) => UpdateActions.Add(update);
    public void RemoveUpdateAction(Action update) => UpdateActions.Remove(update);

    public void AddLateUpdateAction(Action update) => LateUpdateActions.Add(update);
    public void RemoveLateUpdateAction(Action update) => LateUpdateActions.Remove(update);

    private void Update() => RunActions(UpdateActions);

    private void LateUpdate() => RunActions(LateUpdateActions);

    private static void RunActions(HashSet<Action> actionsToRun)
    {
        if (actionsToRun.Count == 0) return;
        var actions = ObjectPool.AcquireList<Action>();
        // Iterating a copy lets callbacks add or remove actions without altering the set being
        // enumerated.
        actions.AddRange(actionsToRun);
        foreach (var action in actions)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        ObjectPool.Release(actions);
    }
}
