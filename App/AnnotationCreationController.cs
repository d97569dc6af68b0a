/*
 * Selects an annotation right after the user creates it. Create stores the guid returned by the
 * data controller. When Annotations later reports an item with that key, the item is added to the
 * annotation selection. Any selection change in between drops the pending guid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AnnotationCreationController : IAnnotationCreationController, IDisposable
{
    public readonly IAnnotationDataController AnnotationDataController;
    public readonly AnnotationController.IObjectSelection AnnotationObjectSelection;
    public readonly IAnnotations Annotations;
    public readonly ISelection Selection;
    /// <summary>
    /// Guid awaiting its OnItemAdded event; null when no creation is pending.
    /// </summary>
    private string _createdGuid;
    public AnnotationCreationController(
        IAnnotationDataController annotationDataController,
        AnnotationController.IObjectSelection annotationObjectSelection,
        IAnnotations annotations,
        ISelection selection)
    {
        AnnotationDataController = annotationDataController;
        AnnotationObjectSelection = annotationObjectSelection;
        Annotations = annotations;
        Selection = selection;

        Annotations.OnItemAdded += OnAnnotationAdded;
        Selection.OnCollectionModified += OnSelectionChanged;
    }

    public void Dispose()
    { 
        Annotations.OnItemAdded -= OnAnnotationAdded;
        Selection.OnCollectionModified -= OnSelectionChanged;
    }

    public void Create(int taskId, VbPosition position)
    {
        _createdGuid = AnnotationDataController.Create(taskId, position, null, null);
    }

    private void OnAnnotationAdded(KeyValuePair<string, AnnotationPC> newAnnotationPair)
    {
        // Matches by key, so annotations added by other means are not auto-selected.
        if (_createdGuid == newAnnotationPair.Key)
        {
            AnnotationObjectSelection.Add(newAnnotationPair.Value);
            _createdGuid = null;
        }
    }

    /// <summary>
    /// Clears the pending guid on any selection change, so a change between Create and the add
    /// event stops the auto-select.
    /// </summary>
    private void OnSelectionChanged()
    {
        _createdGuid = null;
    }
}
