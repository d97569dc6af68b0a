/*
 * Builds a property search set from BIM properties, operation options and a behaviour type, and
 * reports apply, update, remove, reset, cancel, dispose and behaviour changes.
 */
using System;
using UnityEngine;

public interface ISearchSetEditorController
{
    event Action<PropertySearchSet> OnApply;
    event Action<PropertySearchSet> OnUpdate;
    event Action OnRemove;
    event Action OnReset;
    event Action OnCancel;
    event Action OnDisposed;   
    event Action<TaskIfcBehaviourType> OnBehaviourType;

    /// <summary>
    /// The search set the controller has built.
    /// </summary>
    PropertySearchSet BuiltSearchSet { get; }

    /// <summary>
    /// Takes the options, the behaviour type and an existing search set together in one call.
    /// </summary>
    void Filter(IBimPropertiesHandler bimPropertiesHandler, string[] operationOptions, TaskIfcBehaviourType behaviourType, PropertySearchSet hasPropertySearchSet);
    void SetSaveButtonInteractable(bool isInteractable);
    void SetRefreshButtonInteractable(bool isInteractable);
    void ResetView();
}
