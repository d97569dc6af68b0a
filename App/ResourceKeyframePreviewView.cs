/*
 * Draws a preview keyframe diamond at a 0–1 position along a row and reports left clicks on it to
 * the event handler. Set stores whether a preview is allowed and where it sits; visibility is
 * recomputed from that and from the real keyframes, so the diamond only appears where no real
 * keyframe exists. OnPopulateMesh stores the base and local positions that Raycast and
 * PointerToLocalPosition then reuse, so hit testing follows the most recent mesh build. Hits are
 * limited to the diamond shape plus padding rather than the whole rectangle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class ResourceKeyframePreviewView : MaskableGraphic, IPointerDownHandler, IPointerUpHandler
{
    [field: Header("References")]
    [field: SerializeField]
    public ResourceKeyframeView KeyframeView { get; private set; }

    [field: Header("Dimensions")]
    [field: SerializeField]
    public float KeyframeSize { get; private set; }
    [field: SerializeField]
    public float KeyframeBorderSize { get; private set; }
    [field: SerializeField]
    public float RaycastPadding { get; private set; }

    [field: Header("Colors")]
    [field: SerializeField]
    public UIColorSet KeyframeColors { get; private set; } = UIColorSet.Default;

    /// <summary>
    /// Assigned by the event handler when the row updates, and called without a null check in
    /// OnPointerUp, so it must be set before the preview can be clicked.
    /// </summary>
    public IResourceKeyframePreviewEventHandler EventHandler { get; set; }

    private bool _canShow;
    private bool _isShowing;
    private double _normalizedPosition;
    private double _localPosition;
    private RectTransform _rectTransform;
    private Vector2 _basePosition;
    
    protected override void Awake()
    {
        base.Awake();
        
        TryGetComponent(out _rectTransform);
        // Recomputing when the keyframe view's content changes hides the preview once a real
        // keyframe appears at its position.
        KeyframeView.OnContentChanged += UpdateIsShowing;
    }

    public void Set(bool show, double normalizedPosition)
    {
        _canShow = show;
        _normalizedPosition = normalizedPosition;
        UpdateIsShowing();
        
        // The mesh is dirtied even when visibility is unchanged, because the position may have
        // moved and the diamond must be redrawn there.
        SetDirty();
    }

    private void UpdateIsShowing()
    {
        // Shows only when allowed and the keyframe view has no keyframe at this normalized
        // position.
        var showing = _canShow && false == KeyframeView.HasNormalizedPosition(_normalizedPosition);
        if (_isShowing != showing)
        {
            _isShowing = showing;
            SetDirty();
        }
    }

    private void SetDirty()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        // Clearing first means a hidden preview produces an empty mesh.
        vertexHelper.Clear();
        if (false == _isShowing)
            return;

        _basePosition = ResourceKeyframeView.MeshGenerator.CalculateBasePosition(_rectTransform);
        // For example, a position of 0.5 on a rect 200 units wide places the diamond 100 units
        // from the base position.
        _localPosition = _normalizedPosition * _rectTransform.rect.width;
        ResourceKeyframeView.MeshGenerator.AddDiamond(vertexHelper, _basePosition, (float)_localPosition, KeyframeSize, Color.black);
        // The fill diamond is smaller by the border size and is drawn over the black one, which
        // leaves a black rim; for a size of 10 and a border of 2, the fill uses 8.
        ResourceKeyframeView.MeshGenerator.AddDiamond(vertexHelper, _basePosition, (float)_localPosition, KeyframeSize - KeyframeBorderSize, KeyframeColors.GetColor(false));
    }

    public override bool Raycast(Vector2 target, Camera camera)
    {
        if (false == _isShowing)
            return false;

        // A hit needs a diamond distance within KeyframeSize plus RaycastPadding, measured against
        // the position from the last mesh build.
        return ResourceKeyframeView.Raycaster.CalculateDiamondDistance(PointerToLocalPosition(target, camera), _localPosition) <= KeyframeSize + RaycastPadding;
    }

    public Vector2 PointerToLocalPosition(Vector2 pointerPosition, Camera camera)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, pointerPosition, camera, out var localPosition);
        localPosition -= _basePosition;
        return localPosition;
    }

    /// <summary>
    /// Left empty because Unity's event system only sends pointer-up events to an object that also
    /// handles pointer-down.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData pointer)
    {
        if (false == _isShowing)
            return;

        // Drags that end over the preview and non-left buttons are ignored, so neither creates a
        // keyframe.
        if (pointer.dragging || pointer.button != PointerEventData.InputButton.Left)
            return;

        EventHandler.OnPreviewClicked(KeyframeView.Assignment, _normalizedPosition);
    }
}
