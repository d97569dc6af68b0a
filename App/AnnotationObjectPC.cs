/*
 * Defines the scene-object contract for an annotation and a Unity component that implements it on
 * top of AnnotationObjectBase. The component keeps a typed AnnotationPC reference in step with the
 * base class's annotation and links the data back to itself through AnnotationPC.Object. Raycast
 * hits pass through IsHitVisible, which records whether the anchor or the panel was hit. Select
 * turns that record into the transform exposed by Transform, and Deselect clears it. Visibility
 * changes go through SetActive, which raises OnActivated or OnHidden before the GameObject changes
 * state. The explicit interface members forward to the base class.
 */
using System;
using VALVIDEX.Utility;
using Lorsania;
using UnityEngine;
using Quanovia.Runtime.Features.Annotations;

/// <summary>
/// Scene selection is handed to the annotation data through the default ISceneSelectable.Selectable
/// member below.
/// </summary>
public interface IAnnotationObject : IComponent, IHasTransform, ISceneSelectable, ISelectable,
    IPointerTool, IHasMesh, IProxy<ITransformableObject>
{
    event Action<IAnnotationObject> OnHidden;
    event Action<IAnnotationObject> OnActivated;
    event Action<IAnnotationObject> OnDestroyed;

    Transform PanelTransform { get; }
    Transform AnchorTransform { get; }
    GameObject Anchor { get; }
    Transform Transform { get; }
    Renderer AnchorRenderer { get; }
    Collider PanelCollider { get; }
    SpriteRenderer CenterPanelSpriteRenderer { get; }
    SpriteRenderer BackgroundSpriteRenderer { get; }
    Collider[] Colliders { get; }
    bool IsPlaceholderAnnotation { get; }
    AnnotationPC Annotation { get; set; }

    void Render(UnityEngine.Rendering.CommandBuffer commandBuffer, Material material);
    void SetCamera(Camera camera);
    void SetActive(bool active);
    void UpdateBoardContent();
    void SetPreviewContent(AnnotationData previewData);
    void UpdatePosition();
    void SetLookAtTarget(Transform target, bool isVR);
    void Select();
    void Deselect();
    Vector3 GetPosition();

    // Explicit interface implementation for ISceneSelectable
    ISelectable ISceneSelectable.Selectable => Annotation;
}

/// <summary>
/// An execution order of 1000 makes Unity run this component's event functions after components
/// with a lower order value.
/// </summary>
[DefaultExecutionOrder(1000)]
public class AnnotationObjectPC : AnnotationObjectBase, IAnnotationObject
{
    [field: Header("Colliders")]
    [field: SerializeField] public Collider AnchorCollider { get; private set; }
    [field: SerializeField] public Collider PanelCollider { get; private set; }

    [SerializeField] bool _isPlaceholderAnnotation;
    public override bool IsPlaceholderAnnotation => _isPlaceholderAnnotation;

    AnnotationPC _annotation;
    /// <summary>
    /// Hides the base property. The setter writes both the typed field and the base, so the two
    /// never disagree.
    /// </summary>
    public new AnnotationPC Annotation
    {
        get => _annotation;
        set
        {
            _annotation = value;
            base.Annotation = value;
        }
    }

    /// <summary>
    /// Runs when the base annotation changes. The cast throws if the base holds something other
    /// than an AnnotationPC. The back-link is set before the base handler runs.
    /// </summary>
    protected override void OnAnnotationChanged()
    {
        _annotation = (AnnotationPC)base.Annotation;
        if (_annotation != null)
        {
            _annotation.Object = this;
        }
        base.OnAnnotationChanged();
    }

    Transform _selectedTransform;
    Transform _hitTransform;

    /// <summary>
    /// The selected transform takes priority, then the last hit, then the object's own transform.
    /// Unity's bool conversion also treats destroyed transforms as absent.
    /// </summary>
    public Transform Transform => _selectedTransform ? _selectedTransform : (_hitTransform ? _hitTransform : transform);
    public GameObject Anchor => AnchorCollider.gameObject;

    public Collider[] Colliders { get; private set; }
    Renderer[] _renderers = new Renderer[0];
    /// <summary>
    /// When the GameObject is inactive this returns an empty array, so hidden annotations
    /// contribute no renderers.
    /// </summary>
    public Renderer[] Renderers => gameObject.activeSelf ? _renderers : Array.Empty<Renderer>();

    public string SelectableName => _annotation.SelectableName;
    public string SelectableType => _annotation.SelectableType;
    ITransformableObject IProxy<ITransformableObject>.Proxy => _annotation;

    /// <summary>
    /// Colliders stays null and Renderers stays empty until Awake builds them from the serialized
    /// references.
    /// </summary>
    protected virtual void Awake()
    {
        Colliders = new Collider[] { AnchorCollider, PanelCollider };
        _renderers = new Renderer[] { AnchorRenderer, BackgroundSpriteRenderer, CenterPanelSpriteRenderer };
    }

    /// <summary>
    /// Breaks the data-to-object link so AnnotationPC stops reaching a destroyed object.
    /// Placeholder annotations do not raise OnDestroyed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (Annotation != null)
        {
            _annotation.Object = null;
            base.Annotation = null;
        }

        if (!IsPlaceholderAnnotation)
        {
            OnDestroyed?.Invoke(this);
        }
    }

    /// <summary>
    /// Nothing is raised when the state is unchanged. Because the events fire before
    /// gameObject.SetActive, listeners still see the old active state.
    /// </summary>
    public void SetActive(bool active)
    {
        if (gameObject.activeSelf == active)
        {
            return;
        }

        // Must send once before actually setting active/inactive
        if (active)
        {
            OnActivated(this);
        }
        else
        {
            OnHidden(this);
        }

        gameObject.SetActive(active);
    }

    /// <summary>
    /// The empty default handlers let these events be invoked without a null check.
    /// </summary>
    public event Action<IAnnotationObject> OnHidden = (_) => { };
    public event Action<IAnnotationObject> OnActivated = (_) => { };
    public event Action<IAnnotationObject> OnDestroyed = (_) => { };

    public bool TryCancel()
    {
        OnToolCancelled?.Invoke();
        return true;
    }

    /// <summary>
    /// Setting the event to null also removes the default handler; TryCancel uses ?. so it still
    /// works afterwards.
    /// </summary>
    public void RemoveToolCancelledListeners() => OnToolCancelled = null;
    public event Action OnToolCancelled = () => { };

    /// <summary>
    /// If nothing was hit, the whole object is selected. Otherwise the hit part is selected: the
    /// object's own transform for the anchor, or PanelTransform for the panel.
    /// </summary>
    public void Select()
    {
        if (_hitTransform == null)
        {
            _selectedTransform = transform;
        }
        else
        {
            _selectedTransform = _hitTransform;
        }
    }

    /// <summary>
    /// Clears both selection and hit state and restores the anchor collider to a uniform scale of
    /// 2.
    /// </summary>
    public void Deselect()
    {
        _selectedTransform = null;
        _hitTransform = null;
        if (AnchorCollider != null)
        {
            AnchorCollider.transform.localScale = Vector3.one * 2f;
        }
    }

    /// <summary>
    /// Works only while active. It fills in the hit's renderer through the ref parameter and
    /// remembers which part was hit for a later Select.
    /// </summary>
    public bool IsHitVisible(ref VBRaycastHit hit)
    {
        if (gameObject.activeSelf)
        {
            if (hit.Collider == AnchorCollider)
            {
                hit.Renderer = AnchorRenderer;
                _hitTransform = transform;
                return true;
            }
            else if (hit.Collider == PanelCollider)
            {
                hit.Renderer = PanelRenderer;
                _hitTransform = PanelTransform;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Placeholders skip sizing entirely. The panel collider is set to the text size plus 2 on each
    /// axis, so a 40×10 text area gives a 42×12×1 collider.
    /// </summary>
    protected override void SetAnnotationPanelSize()
    {
        if (IsPlaceholderAnnotation)
        {
            return;
        }

        base.SetAnnotationPanelSize();

        if (PanelCollider != null)
        {
            var textSize = Text.rectTransform.sizeDelta;
            PanelCollider.transform.localScale = new Vector3(textSize.x + 2f, textSize.y + 2f, 1);
        }
    }

    Transform IAnnotationObject.PanelTransform => base.PanelTransform;
    Transform IAnnotationObject.AnchorTransform => base.AnchorTransform;
    Renderer IAnnotationObject.AnchorRenderer => base.AnchorRenderer;
    SpriteRenderer IAnnotationObject.CenterPanelSpriteRenderer => base.CenterPanelSpriteRenderer;
    SpriteRenderer IAnnotationObject.BackgroundSpriteRenderer => base.BackgroundSpriteRenderer;
    void IAnnotationObject.Render(UnityEngine.Rendering.CommandBuffer commandBuffer, Material material) => base.Render(commandBuffer, material);
    void IAnnotationObject.SetCamera(Camera camera) => base.SetCamera(camera);
    void IAnnotationObject.UpdateBoardContent() => base.UpdateBoardContent();
    void IAnnotationObject.SetPreviewContent(AnnotationData previewData) => base.SetPreviewContent(previewData);
    void IAnnotationObject.UpdatePosition() => base.UpdatePosition();
    void IAnnotationObject.SetLookAtTarget(Transform target, bool isVR) => base.SetLookAtTarget(target, isVR);
    Vector3 IAnnotationObject.GetPosition() => base.GetPosition();
}
