/*
 * Represents one location marker in the scene as a selectable, transformable object. Assigning
 * Marker detaches the previous marker's name and transform events and its selection pairing. It
 * then shows the new marker's name and transform and subscribes to both. When a user finishes
 * moving the object, the new transform is written back to the marker, through the current
 * undo/redo group if one is open.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class LocationMarkerView : MonoBehaviour, ILocationMarkerView
{
    [field: SerializeField]
    public float Size { get; private set; } = 0.05f;

    [field: SerializeField]
    public TMP_Text LabelText { get; private set; }

    [field: SerializeField]
    public Collider Collider { get; private set; }    
    
    [field: SerializeField]
    public Renderer Renderer { get; private set; }    

    public ISelectable Selectable => Marker;
    public string SelectableName => name;
    public string SelectableType => "Location Marker";
    public Feature Feature => Features.LocationMarkers;
    public bool IsHitVisible(ref VBRaycastHit hit)
    {
        // Only hits on this marker's own collider count, and such a hit is given this view's
        // renderer.
        if (hit.Collider == Collider)
        {
            hit.Renderer = Renderer;
            return true;
        }

        return false;
    }
    
    private ILocationMarker _marker;

    public ILocationMarker Marker
    {
        get => _marker;
        set
        {
            ClearMarker();
            _marker = value;
            SetMarker();
        }
    }

    private void SetNameText(string name)
    {
        LabelText.text = name;
    }

    public void ApplyTransform(VbTransform transform)
    {
        _marker.Transform.Apply(this.transform);
        TransformableUtils.Transformed(this);
    }

    protected virtual void OnDestroy()
    {
        // Unsubscribing here stops a longer-lived marker from calling into a destroyed view.
        ClearMarker();
    }

    private void ClearMarker()
    {
        if (_marker == null)
            return;

        _marker.OnNameChanged -= SetNameText;
        _marker.OnTransformChanged -= ApplyTransform;

        // The pairing is removed only when an ISelectableTransformables service resolves.
        Injector.TryResolve<ISelectableTransformables>()?.Pairs.Remove(_marker);
    }

    private void SetMarker()
    {
        if (_marker == null)
            return;

        SetNameText(_marker.Name);
        ApplyTransform(_marker.Transform);

        _marker.OnNameChanged += SetNameText;
        _marker.OnTransformChanged += ApplyTransform;

        Injector.TryResolve<ISelectableTransformables>()?.Pairs.Add(_marker, this);
    }

    void ITransformableObject.BeginTransforming()
    {
    }

    void ITransformableObject.EndTransforming()
    {
        var newTransform = transform.From();
        var marker = Marker;
        var undoRedoGroup = IUndoRedoGroup.Current;

        if (undoRedoGroup != null)
        {
            // The setter is recorded so that undo and redo replay it. The group is added to the
            // undo history only if it is not already there.
            undoRedoGroup.AddAndDoSetValue(marker.Transform, newTransform, UpdateTransform);

            var undoRedo = Injector.TryResolve<IUndoRedo>();

            if (!undoRedo.Contains(undoRedoGroup))
                undoRedo.Add(undoRedoGroup);
        }
        else
            UpdateTransform(newTransform);

        return;

        bool UpdateTransform(VbTransform value)
        {
            var markers = Injector.TryResolve<ILocationMarkers>();

            // Returns false without changing anything when the marker has been removed, for
            // example when undoing after a deletion.
            if (markers == null || !markers.AllMarkers.Contains(marker))
                return false;

            marker.Transform = value;
            return true;
        }
    }

    void ITransformableObject.OnTransformed()
    {
    }

    

}
