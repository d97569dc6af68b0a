/*
 * Unity view that mirrors the injected ground anchor in the scene. Awake subscribes to the
 * anchor's position changes and starts the object hidden. The object is shown only while the
 * position is valid. Showing registers the anchor and this view as a pair with the selectable
 * transformables, and hiding removes that pair. When a user transform ends, the object's world
 * position is written back into the anchor's position value.
 */
using System.Collections.Generic;
using VALVIDEX.Utility;
using UnityEngine;
using Zenject;

/// <summary>
/// Displays a View publishing anchor and keeps track of its transform.
/// </summary>
public interface IArGroundAnchorView : ITransformableObject, ISelfSceneSelectableObject
{
    
}

public class ArGroundAnchorView : MonoBehaviour, IArGroundAnchorView
{
    [Inject] public readonly IArGroundAnchor ArGroundAnchor;

    public Feature Feature => Features.ArGroundAnchor;
    public string SelectableName => ArGroundAnchor.SelectableName;
    public string SelectableType => ArGroundAnchor.SelectableType;
    public ISelectable Selectable => ArGroundAnchor;
    Transform IHasTransform.transform => transform;
    
    public bool IsHitVisible(ref VBRaycastHit hit)
    {
        return gameObject.activeSelf;
    }

    protected virtual void Awake()
    {
        ArGroundAnchor.Position.OnValueChangedFromTo += OnPositionChanged;
        Hide();
    }

    protected virtual void OnDestroy()
    {
        ArGroundAnchor.Position.OnValueChangedFromTo -= OnPositionChanged;
        Injector.TryResolve<ISelectableTransformables>()?.Pairs.Remove(ArGroundAnchor);
    }

    private void OnPositionChanged(VbPosition from, VbPosition to)
    {
        var selection = Injector.TryResolve<IGroundAnchorSelection>();
        if (from.IsValid != to.IsValid)
        {
            // When validity flips, a selected anchor is taken out of the selection first. It is
            // put back only if the new position is valid, so the selection is left without an
            // anchor that has just been hidden.
            bool hadSelectedArGroundAnchor = selection?.Remove(ArGroundAnchor) == true;
            Hide();
            if (!to.IsValid) return;                                       
        
            Show();
            if (hadSelectedArGroundAnchor) selection?.Add(ArGroundAnchor);
        }

        // Also reached when validity did not change; an invalid-to-invalid change does nothing.
        if (!to.IsValid) return;
        transform.position = to.ToWorldPosition();
        TransformableUtils.Transformed(this);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Injector.TryResolve<ISelectableTransformables>()?.Pairs.TryAdd(ArGroundAnchor, this);
    }

    public void Hide()
    {
        // Uses Unity's overloaded null check, which is true once the component is destroyed, so a
        // late call does not touch a destroyed GameObject.
        if (this == null)
            return;

        gameObject.SetActive(false);
        Injector.TryResolve<ISelectableTransformables>()?.Pairs.Remove(ArGroundAnchor);
    }

    void ITransformableObject.BeginTransforming()
    {
    }

    void ITransformableObject.EndTransforming()
    {
        // Only the end of a transform commits to the anchor; the world position is converted back
        // to a VbPosition.
        ArGroundAnchor.Position.Value = transform.position.ToVbPosition();
    }

    void ITransformableObject.OnTransformed()
    {
    }
}
