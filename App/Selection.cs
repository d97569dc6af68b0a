/*
 * Set of selected items published statically when constructed; a scene unload empties it, and
 * Dispose unsubscribes, empties and unpublishes it.
 */
using VALVIDEX.Controller;
using VALVIDEX.Utility;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Selection : EventfulHashSet<ISelectable>, ISelection
{
    public static ISelection Instance { get; private set; }

    public Selection()
    {
        // The most recently constructed selection replaces any earlier published one.
        Instance = this;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    public void Dispose()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        Clear();
        Instance = null;
    }

    private void OnSceneUnloaded(Scene scene)
    {
        Clear();
    }
}
