/*
 * Keeps a screen-space label for each location marker and moves the labels every frame to follow
 * the markers through the camera. SetLabels or AddLabel create labels from the template, subscribe
 * them to name changes and store them in MarkerToLabel; RemoveLabel and ClearLabels undo both
 * steps. The component stays enabled only while labels exist, so LateUpdate does no work
 * otherwise. SeparateOverlappingLabels pushes label panels apart within the root canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LocationMarkerLabelsView : MonoBehaviour, ILocationMarkerLabelsView
{
    [field: SerializeField]
    public Camera Camera { get; set; }

    [field: SerializeField]
    public RectTransform LabelParent { get; set; }

    [field: SerializeField]
    public LocationMarkerItem LabelTemplate { get; private set; }

    [field: SerializeField]
    public ToggleGroup ToggleGroup { get; private set; }

    public bool LabelsAreVisible
    {
        get => LabelParent.gameObject.activeSelf;
        set => LabelParent.gameObject.SetActive(value);
    }

    public Dictionary<ILocationMarker, LocationMarkerItem> MarkerToLabel { get; } = new();
    private Canvas _rootCanvas;

    protected virtual void OnValidate()
    {
        // The component turns itself off whenever it is edited in the editor; AddLabel turns it
        // back on.
        enabled = false;
    }

    protected virtual void Awake()
    {
        // The root canvas bounds are the area that overlapping labels are separated within.
        _rootCanvas = GetComponentInParent<Canvas>().rootCanvas;
    }

    public void SetLabels(List<ILocationMarker> markers, Action<ILocationMarker> onClick)
    {
        ClearLabels();

        if (markers.Count > 0)
        {
            foreach (var marker in markers)
            {
                AddLabel(marker, onClick);
            }

            // Update the positions immediately so there aren't 1 frame labels appearing
            // in random locations
            LateUpdate();
        }
    }

    public virtual void AddLabel(ILocationMarker location, Action<ILocationMarker> onClick)
    {
        var label = Instantiate(LabelTemplate, LabelParent, false);
        label.SetLabel(location.Name);
        label.SetToggleGroup(ToggleGroup);

        location.OnNameChanged += label.SetLabel;

        if (onClick != null)
        {
            // The closure binds onClick to this marker, giving one listener per label.
            label.MainToggle.onValueChanged.AddListenerOnTrue(() => onClick(location));
        }

        // Dictionary.Add throws if this marker already has a label.
        MarkerToLabel.Add(location, label);
        enabled = true;
    }

    public void RemoveLabel(ILocationMarker location)
    {
        if (!MarkerToLabel.TryGetValue(location, out var label))
            return;

        location.OnNameChanged -= label.SetLabel;

        Destroy(label.gameObject);
        MarkerToLabel.Remove(location);

        if (MarkerToLabel.Count == 0)
        {
            enabled = false;
        }
    }

    public void ClearLabels()
    {
        // Subscriptions are removed before destroying, so name changes no longer reach destroyed
        // labels. The values are copied to a list before the objects are destroyed.
        enabled = false;
        // Removes the marker name subscriptions, then destroys the label objects.
        foreach (var (marker, label) in MarkerToLabel)
        {
            marker.OnNameChanged -= label.SetLabel;
        }
        MarkerToLabel.Values.ToList().DestroyAllAndClear();
        MarkerToLabel.Clear();
    }

    protected virtual void LateUpdate()
    {
        if (Camera == null)
        {
            // Falls back to the main camera whenever none is set.
            Camera = Camera.main;
        }

        if (MarkerToLabel.Count == 0) 
        {
            return;
        }

        UpdateLabelPositions();
    }

    private void UpdateLabelPositions()
    {
        foreach (var (marker, label) in MarkerToLabel)
        {
            var worldPosition = marker.Transform.Position.ToWorldPosition();
            var vpPos = Camera.WorldToViewportPoint(worldPosition);

            var gameObject = label.gameObject;
            var isActive = gameObject.activeSelf;

            // Viewport z is the depth in front of the camera. A negative value means the marker is
            // behind the camera, so the label hides; exactly zero leaves it as it was.
            if (vpPos.z < 0.0f && isActive)
            {
                gameObject.SetActive(false);
            }
            else if (vpPos.z > 0.0f && !isActive)
            {
                gameObject.SetActive(true);
            }

            var rect = LabelParent.rect;
            // Viewport coordinates run from 0 to 1, so scaling by the parent's size maps them into
            // the parent. For example, (0.5, 0.25) in an 800 by 600 parent gives (400, 150).
            worldPosition = new Vector3(vpPos.x * rect.width, vpPos.y * rect.height);

            label.transform.localPosition = worldPosition;
        }
    }

    private void SeparateOverlappingLabels()
    {
        var initialPositions = ObjectPool.AcquireList<Rect>();
        var rects = ObjectPool.AcquireList<Rect>();
        
        foreach (var locationMarkerItem in MarkerToLabel.Values)
        {
            // Each panel is reset to the template's offset, so every separation starts from the
            // unmoved layout.
            locationMarkerItem.Panel.localPosition = LabelTemplate.Panel.localPosition;
            var labelRect = locationMarkerItem.Panel.GetWorldRect();
            
            initialPositions.Add(labelRect);
            rects.Add(labelRect);
        }

        var parentRect = _rootCanvas.GetComponent<RectTransform>().GetWorldRect();
        RectSeparator.SeparateFully(rects, parentRect);

        var index = 0;
        
        // Both loops enumerate the same unmodified dictionary, so the index pairs each label with
        // its own rects.
        foreach (var label in MarkerToLabel.Values)
        {
            var initialRect = initialPositions[index];
            var labelRect = rects[index];
            index++;

            // Only the separator's displacement is applied, and it is applied in world space.
            var direction = labelRect.position - initialRect.position;

            if (!direction.Equals(default(Vector2)))
            {
                label.Panel.Translate(direction, Space.World);
            }
        }
        
        ObjectPool.Release(initialPositions);
        ObjectPool.Release(rects);
    }
}
