/*
 * Adds collapse, show and focus callbacks, plus observable open state and opacity, to the scene
 * hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public interface ISceneHierarchyPC : ISceneHierarchy
{
    /// <summary>
    /// These callbacks are settable properties, not events, so assigning one replaces any handler
    /// set earlier.
    /// </summary>
    Action OnCollapseAllPressed { get; set; }
    Action OnShow { get; set; }    
    Action FocusLastSelectedNode { get; set; }
    EventfulValue<bool> IsOpen { get; }
    EventfulValue<float> Opacity { get; set; }
}
