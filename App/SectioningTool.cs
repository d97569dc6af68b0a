/*
 * Base sectioning tool: placing it at a point with a normal, showing and hiding, hit testing rays
 * against its colliders and raising a cancel event. The placed flag gates both Show and HitTest.
 */
using System;
using VALVIDEX.Utility;
using UnityEngine;

public class SectioningTool : MonoBehaviour, ISectioningTool
{
    [field: SerializeField]
    public Collider[] Colliders { get; private set; }

    public bool IsPlaced { get; private set; } = false;

    public bool IsBeingPlaced { get; set; } = false;

    public bool IsActive => gameObject.activeSelf;

    public event Action OnToolCancelled = () => { };

    public virtual string SelectableName => "Section";

    public virtual string SelectableType => "Tool";

    public virtual void ResetTool()
    {
        gameObject.SetActive(false);
        // Returns the tool to the origin. Because IsPlaced is false afterwards, Show will not
        // reactivate it.
        gameObject.transform.SetPositionAndRotation(default, default);
        IsPlaced = false;
    }

    public bool TryCancel()
    {
        OnToolCancelled?.Invoke();
        return true;
    }

    public void RemoveToolCancelledListeners()
    {
        OnToolCancelled = null;
    }

    public bool HitTest(Ray ray)
    {
        var hit = VBRaycastHit.Default;
        // Each collider may replace the hit only with a closer one. An unplaced tool, or one
        // without colliders, never hits.
        if (IsPlaced && Colliders.Length > 0)
        {
            foreach (var col in Colliders)
                hit.TryReCastCloser(ray, col);
        }

        return hit.IsValid;
    }

    public virtual void Place(Vector3 pos, Vector3 dir)
    {
        IsPlaced = true;
        gameObject.SetActive(true);

        var transform = this.transform;
        transform.position = pos;
        // The tool's local up axis is the plane normal.
        transform.up = dir;
    }

    public virtual void Show()
    {
        if (IsPlaced) gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
