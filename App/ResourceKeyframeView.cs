/*
 * Draws one timeline row's keyframes as diamonds and the spans between them as bars, and turns
 * left-button presses on them into clicks or drags. Controller picks an assignment for each
 * updated row, fills the view's KeyframeDates and converts those dates into positions across the
 * visible time span, which SetContent copies into the view. MeshGenerator builds vertices from
 * these index-aligned lists, and Raycaster maps a pointer back to a keyframe or interpolation
 * index using the same lists and binary search, so positions must be in ascending order.
 * MeshGenerator stores the row's drawing origin in _basePosition and Raycaster reads it, so hit
 * tests use the origin from the latest mesh rebuild. A pixel drag offset is shared between the
 * pointer handlers and the mesh so that selected keyframes are drawn shifted until release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VALVIDEX.Controller;

[RequireComponent(typeof(CanvasRenderer))]
public class ResourceKeyframeView : MaskableGraphic, IResourceKeyframeView, IPointerDownHandler, IPointerUpHandler,  IDragHandler
{
    /// <summary>
    /// Called once per visible keyframe while the mesh is built. The returned state supplies the
    /// colour and says whether the keyframe is selected and may be dragged, so it must be assigned
    /// before a view with content is drawn.
    /// </summary>
    public Func<DateTime, KeyFrameState> GetKeyframeState;

    [field: SerializeField, Header("Dimensions"), Tooltip("Total size of the keyframe diamonds")]
    public float KeyframeSize { get; private set; }
    
    [field: SerializeField, Tooltip("Padding within the Keyframe Size to draw the border")]
    public float KeyframeBorderSize { get; private set; }
    
    [field: SerializeField, Tooltip("Total height of the interpolation lines")]
    public float InterpolationSize { get; private set; }
    
    [field: SerializeField, Tooltip("Padding within the Interpolation Size to draw the border")]
    public float InterpolationBorderSize { get; private set; }
    
    /// <summary>
    /// Added to both the keyframe and the interpolation hit tolerance, so the clickable area is
    /// larger than what is drawn.
    /// </summary>
    [field: SerializeField]
    public float RaycastPadding { get; private set; }
    
    [field: SerializeField, Header("Colors")]
    public UIColorSet KeyframeColors { get; private set; } = UIColorSet.Default;
    
    [field: SerializeField]
    public UIColorSet InterpolationColors { get; private set; } = UIColorSet.Default;

    public ResourceTaskAssignment Assignment { get; private set; }
    public IResourceKeyframeViewEventHandler EventHandler { get; set; }

    public event Action OnContentChanged = () => {};
    public event Action<int> OnKeyframeIndexClicked = _ => {};
    
    /// <summary>
    /// Filled directly by Controller.SetContent rather than by this class's SetContent. Entry i is
    /// the date of the keyframe at NormalizedPositions[i].
    /// </summary>
    public List<DateTime> KeyframeDates { get; } = new();
    /// <summary>
    /// Ascending, with 0 and 1 at the edges of the visible span. Values outside that range belong
    /// to off-screen keyframes, which GetViewBoundsIndices culls.
    /// </summary>
    private readonly List<double> NormalizedPositions = new();
    /// <summary>
    /// Entry i being true means a bar is drawn, and can be hit, from keyframe i to keyframe i+1.
    /// </summary>
    private readonly List<bool> Interpolations = new();
    
    private RectTransform _rectTransform;
    private MeshGenerator _meshGenerator;
    private Raycaster _raycaster;
    
    private IResourceKeyframeSelection _selection;
    private Vector2 _basePosition;
    /// <summary>
    /// Horizontal offset in local units applied to selected, draggable keyframes while a drag is in
    /// progress. It is reset to 0 on press, on release and when new content arrives.
    /// </summary>
    private float _dragDelta;
    /// <summary>
    /// The hit recorded at press time decides what the release and drag handlers do. Default
    /// carries index -1.
    /// </summary>
    private Raycaster.RaycastHit _pointerDown = Raycaster.RaycastHit.Default;

    private Feature Feature => Features.ResourceTimeline;

    protected override void Awake()
    {
        base.Awake();
        
        TryGetComponent(out _rectTransform);
        _meshGenerator = new MeshGenerator(this);
        _raycaster = new Raycaster(this);
        // Without an injector no selection is resolved and no subscription is made, which is why
        // OnDestroy checks for null.
        if (Injector.Instance != null)
        {
            _selection = Injector.TryResolve<IResourceKeyframeSelection>();
            // Rebuilds the mesh whenever the selection changes, so selected styling and drag
            // offsets follow it.
            _selection.OnCollectionModified += SetDirty;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_selection != null) _selection.OnCollectionModified -= SetDirty;
    }

    /// <summary>
    /// The lists are copied rather than kept, because Controller returns them to the object pool
    /// immediately after this call.
    /// </summary>
    public void SetContent(ResourceTaskAssignment assignment, List<double> normalizedPositions, List<bool> interpolations)
    {
        Assignment = assignment;

        NormalizedPositions.Clear();
        for (int i = 0; i < normalizedPositions.Count; i++)
        {
            NormalizedPositions.Add(normalizedPositions[i]);
        }
        
        Interpolations.Clear();
        Interpolations.AddRange(interpolations);
        
        // Any moved dates are already reflected in the new positions, so a leftover offset would
        // shift them twice.
        _dragDelta = 0;
        
        SetDirty();
        OnContentChanged();
    }

    private void SetDirty()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    /// <summary>
    /// Every position is scaled by the rect width, so a resize needs a full rebuild.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        _meshGenerator.PopulateMesh(vertexHelper, _dragDelta);
    }

    /// <summary>
    /// With this override the graphic only catches pointer events over a diamond or a bar, and
    /// presses elsewhere in the rect reach whatever lies beneath it.
    /// </summary>
    public override bool Raycast(Vector2 target, Camera camera)
    {
        return _raycaster.Raycast(target, camera).type != ResourceKeyframeItemType.None;
    }

    public void OnPointerDown(PointerEventData pointer)
    {
        if (pointer.button != PointerEventData.InputButton.Left) return;
        
        _dragDelta = 0;

        _pointerDown = _raycaster.Raycast(pointer.position, pointer.pressEventCamera);
    }
    
    public void OnPointerUp(PointerEventData pointer)
    {
        // Skipping events that are already used, and then marking this one used, keeps a release
        // from being handled twice.
        if (pointer.button != PointerEventData.InputButton.Left || pointer.used) return;
        pointer.Use();

        _dragDelta = 0;
        
        // A release after a drag commits the drag only when the press landed on a keyframe.
        // Without a drag, the release counts as a click on whatever the press hit.
        if (pointer.dragging)
        {
            if (_pointerDown.type == ResourceKeyframeItemType.Keyframe) OnKeyframeDrag(pointer, release: true);
        }
        else
        {
            if (_pointerDown.type == ResourceKeyframeItemType.Keyframe)
            {
                EventHandler?.OnKeyframeClicked(this, _pointerDown.index);
                OnKeyframeIndexClicked(_pointerDown.index);
            }
            else
            {
                EventHandler?.OnInterpolationClicked(this, _pointerDown.index);
            }
        }
        
        // Clears the press so that a later drag or release cannot act on a stale hit.
        _pointerDown = Raycaster.RaycastHit.Default;
    }
    
    public void OnDrag(PointerEventData pointer)
    {
        if (pointer.button != PointerEventData.InputButton.Left) return;
        
        if (_pointerDown.type == ResourceKeyframeItemType.Keyframe) OnKeyframeDrag(pointer);
    }

    private void OnKeyframeDrag(PointerEventData pointer, bool release = false)
    {
        // Below the Full feature level the drag is ignored, so no offset is drawn and nothing is
        // moved.
        if (Feature.Level < FeatureLevel.Full)
        {
            return;
        }

        _dragDelta = pointer.position.x - pointer.pressPosition.x;
        // Measured in local rect units from the point where the press hit, so the handler can
        // divide it by the rect width. For example, 80 units on an 800-wide rect is 0.1 of the
        // visible span.
        float dragDelta = _raycaster.PointerToLocalPosition(pointer.position, pointer.pressEventCamera).x - _pointerDown.localPosition.x;
        float width = _rectTransform.rect.width;
        // The handler may shrink dragDelta by reference to keep the move within the task's dates,
        // and the adjusted value becomes the drawn offset.
        EventHandler?.OnKeyframeDrag(this, _pointerDown.index, ref dragDelta, width, release);
        _dragDelta = dragDelta;
        
        SetDirty();
    }

    public bool HasNormalizedPosition(double normalizedPosition)
    {
        // BinarySearch needs NormalizedPositions to be in ascending order and matches on exact
        // double equality.
        return (NormalizedPositions.BinarySearch(normalizedPosition) >= 0);
    }

    /// <summary>
    /// Listens for row updates and feeds each row's keyframe view from the task assignments shown
    /// in that row.
    /// </summary>
    public class Controller : IDisposable
    {
        public readonly IResourceTimelineRowsView RowsView;
        public readonly IActiveTask ActiveTask;
        public readonly ICurrentTasks CurrentTasks;
        public readonly ITimeSpanView TimeSpanView;
        public readonly IResourceTimeline ResourceTimeline;

        public Controller(IResourceTimelineRowsView rowsView, IActiveTask activeTask, ICurrentTasks currentTasks, ITimeSpanView timeSpanView, IResourceTimeline resourceTimeline)
        {
            RowsView = rowsView;
            ActiveTask = activeTask;
            CurrentTasks = currentTasks;
            TimeSpanView = timeSpanView;
            ResourceTimeline = resourceTimeline;

            RowsView.OnRowUpdated += OnRowUpdated;
        }

        public void Dispose()
        {
            RowsView.OnRowUpdated -= OnRowUpdated;
        }

        /// <summary>
        /// Takes the first assignment whose task is in the current task set, unless the active
        /// task's assignment is among them, which takes priority. For candidates A (current) and B
        /// (current and active), B is chosen. If no task is current, the view gets null.
        /// </summary>
        public void OnRowUpdated(ResourceTimelineRowView view)
        {
            ResourceTaskAssignment assignment = null;
            foreach (ResourceTaskAssignment candidate in view.Row.AssignmentToBar.Keys)
            {
                ProgrammeTask task = candidate.Task;
                if (!CurrentTasks.Contains(task)) continue;

                if (ActiveTask.Value == task)
                {
                    assignment = candidate;
                    break;
                }

                if (assignment == null) assignment = candidate;
            }

            SetContent(view.ResourceKeyframeView, assignment);
        }

        public void SetContent(IResourceKeyframeView view, ResourceTaskAssignment assignment)
        {
            // These pooled lists are released straight after view.SetContent, which is why the
            // view copies them.
            List<double> normalizedPositions = ObjectPool.AcquireList<double>(0);
            List<bool> interpolations = ObjectPool.AcquireList<bool>(0);

            // Outside animation mode the view receives empty position and interpolation lists, so
            // no keyframes are drawn.
            if (ResourceTimeline.IsAnimationMode.Value)
            {
                List<DateTime> dates = view.KeyframeDates;
                dates.Clear();
                if (assignment.HasKeyframes())
                {
                    ObjectDistribution.CollectSortedDates(assignment, dates);
                    ObjectDistribution.CollectInterpolations(assignment, dates, interpolations);
                    for (int i = 0; i < dates.Count; i++)
                    {
                        // Dates before or after the visible span give positions below 0 or above
                        // 1.
                        double position = TimeSpanView.ViewBounds.Value.InverseLerp(dates[i]);
                        normalizedPositions.Add(position);
                    }
                }
            }

            view.SetContent(assignment, normalizedPositions, interpolations);

            ObjectPool.Release(normalizedPositions);
            ObjectPool.Release(interpolations);
        }
    }
    
    public class MeshGenerator
    {
        public readonly ResourceKeyframeView View;
        
        public IResourceKeyframeSelection Selection => View._selection;
        
        public MeshGenerator(ResourceKeyframeView view)
        {
            View = view;
        }
        
        /// <summary>
        /// Draws interpolation bars first and diamonds second, and collects selected diamonds to
        /// draw last so they sit on top. In both passes, an item starting within about one screen
        /// pixel of the last drawn item is skipped, which avoids overdraw when zoomed out.
        /// </summary>
        public void PopulateMesh(VertexHelper vertexHelper, float dragDelta)
        {
            vertexHelper.Clear();
            if (View.NormalizedPositions.Count == 0) return;

            // Limits both passes to the visible indices plus one neighbour on each side.
            GetViewBoundsIndices(out var min, out var max);

            View._basePosition = CalculateBasePosition(View._rectTransform);
            Rect rect = View._rectTransform.rect;

            double lastInterpolationEnd = double.MinValue;

            // Local units per screen pixel. A rect 960 wide on a 1920-pixel screen gives 0.5.
            double pixelSize = rect.width / Screen.width;
            
            // Interpolations
            for (int index = min; index < max - 1; index++)
            {
                if (!View.Interpolations[index]) continue;

                double positionA = View.NormalizedPositions[index] * rect.width;
                double positionB = View.NormalizedPositions[index + 1] * rect.width;

                if (positionA <= lastInterpolationEnd) continue;
                lastInterpolationEnd = positionA + pixelSize;
                
                // During a drag each end moves only if its own keyframe is selected, so a bar
                // between a selected and an unselected keyframe stretches.
                if (dragDelta != 0)
                {
                    DateTime dateA = View.KeyframeDates[index];
                    DateTime dateB = View.KeyframeDates[index + 1];
                    
                    bool isDraggingA = Selection.Contains(View.Assignment, ResourceKeyframeItemType.Keyframe, dateA);
                    bool isDraggingB = Selection.Contains(View.Assignment, ResourceKeyframeItemType.Keyframe, dateB);
                    
                    if (isDraggingA) positionA += dragDelta;
                    if (isDraggingB) positionB += dragDelta;
                }
                
                DateTime date = View.KeyframeDates[index];
                // An interpolation is selected under the date of its starting keyframe, the same
                // key that OnInterpolationClicked uses.
                bool isSelected = Selection.Contains(View.Assignment, ResourceKeyframeItemType.Interpolation, date);

                // A black quad of full height with a smaller coloured quad over it leaves a border
                // of InterpolationBorderSize on the top and bottom. The quad spans plus and minus
                // size vertically.
                AddQuad(vertexHelper, View._basePosition, (float) positionA, (float) positionB, View.InterpolationSize, Color.black);
                AddQuad(vertexHelper, View._basePosition, (float) positionA, (float) positionB, View.InterpolationSize - View.InterpolationBorderSize, View.InterpolationColors.GetColor(isSelected));
            }

            // Keyframes
            List<KeyFrameState> selectedKeyframeStates = new();
            lastInterpolationEnd = double.MinValue;
            for (int index = min; index < max; index++)
            {
                DateTime date = View.KeyframeDates[index];
                double position = View.NormalizedPositions[index] * rect.width;

                KeyFrameState state = View.GetKeyframeState(date);
                state.Position = position;

                // Selected keyframes are never culled, so a selection is always visible.
                if (position <= lastInterpolationEnd && !state.IsSelected) continue;
                lastInterpolationEnd = position + pixelSize;

                // Unselected keyframes are drawn at their unshifted position.
                if (state.IsSelected && state.CanDrag) state.Position += dragDelta;

                if (state.IsSelected) selectedKeyframeStates.Add(state);
                else DrawDiamond(vertexHelper, position, state.Color);
            }

            // Selected keyframes draw on top of unselected ones for readability.
            foreach (var state in selectedKeyframeStates) DrawDiamond(vertexHelper, state.Position, state.Color, 1.2f);
        }

        /// <summary>
        /// Draws a black outer diamond and then a coloured inner one shrunk by the border.
        /// Unselected diamonds use a multiplier of 0.9 and selected ones 1.2. With KeyframeSize 10,
        /// border 2 and 1.2, the outer diamond is 12 and the inner one 9.6.
        /// </summary>
        private void DrawDiamond(VertexHelper vertexHelper, double position, Color color, float sizeMultiplier = 0.9f)
        {
            AddDiamond(vertexHelper, View._basePosition, (float) position, View.KeyframeSize * sizeMultiplier, Color.black);
            float diamondSize = (View.KeyframeSize - View.KeyframeBorderSize) * sizeMultiplier;
            AddDiamond(vertexHelper, View._basePosition, (float) position, diamondSize, color);
        }
        
        /// <summary>
        /// For example, with positions [-0.2, 0.1, 0.5, 1.3, 1.8], searching for 0 gives ~1 and
        /// searching for 1 gives ~3. Widening by one on each side gives min 0 and max 4. This keeps
        /// one off-screen neighbour on each side, so bars crossing the edges are still drawn.
        /// </summary>
        private void GetViewBoundsIndices(out int min, out int max)
        {
            min = View.NormalizedPositions.BinarySearch(0);
            max = View.NormalizedPositions.BinarySearch(1);

            if (min < 0) min = ~min;
            if (max < 0) max = ~max;
            
            min = Math.Max(min - 1, 0);
            max = Math.Min(max + 1, View.NormalizedPositions.Count);
        }
        
        /// <summary>
        /// Local coordinates are relative to the pivot, so this returns the left edge at vertical
        /// centre. With pivot (0.5, 0.5), width 200 and height 20, it gives (-100, 0).
        /// </summary>
        public static Vector2 CalculateBasePosition(RectTransform rectTransform)
        {
            Rect rect = rectTransform.rect;
            Vector2 basePosition = -rectTransform.pivot;
            basePosition.y += 0.5f;
            basePosition.x *= rect.width;
            basePosition.y *= rect.height;
            return basePosition;
        }
        
        /// <summary>
        /// Vertices go bottom-left, top-left, top-right, bottom-right and form two triangles.
        /// Indices are offset by currentVertCount so each quad appends to the existing mesh.
        /// </summary>
        private static void AddQuad(VertexHelper vertexHelper, Vector3 basePosition, float minPosition, float maxPosition, float size, Color color)
        {
            int vertexCount = vertexHelper.currentVertCount;

            Vector3 position = basePosition;
            position.x += minPosition;
            position.y -= size;
            vertexHelper.AddVert(new UIVertex { position = position, uv0 = new Vector4(0, 0), color = color });
            position.y += size * 2;
            vertexHelper.AddVert(new UIVertex { position = position, uv0 = new Vector4(0, 1), color = color });
            position.x += maxPosition - minPosition;
            vertexHelper.AddVert(new UIVertex { position = position, uv0 = new Vector4(1, 1), color = color });
            position.y -= size * 2;
            vertexHelper.AddVert(new UIVertex { position = position, uv0 = new Vector4(1, 0), color = color });
            vertexHelper.AddTriangle(vertexCount + 0, vertexCount + 1, vertexCount + 2);
            vertexHelper.AddTriangle(vertexCount + 0, vertexCount + 2, vertexCount + 3);
        }
        
        /// <summary>
        /// size is the half-diagonal. The points are bottom, left, top and right around xPosition.
        /// </summary>
        public static void AddDiamond(VertexHelper vertexHelper, Vector3 basePosition, float xPosition, float size, Color color)
        {
            int vertexCount = vertexHelper.currentVertCount;
            vertexHelper.AddVert(new UIVertex { position = basePosition + new Vector3(xPosition, -size)    , uv0 = new Vector4(0, 0), color = color });
            vertexHelper.AddVert(new UIVertex { position = basePosition + new Vector3(xPosition - size, 0) , uv0 = new Vector4(0, 1), color = color });
            vertexHelper.AddVert(new UIVertex { position = basePosition + new Vector3(xPosition, size)   , uv0 = new Vector4(1, 1), color = color });
            vertexHelper.AddVert(new UIVertex { position = basePosition + new Vector3(xPosition + size, 0), uv0 = new Vector4(1, 0), color = color });
            vertexHelper.AddTriangle(vertexCount + 0, vertexCount + 1, vertexCount + 2);
            vertexHelper.AddTriangle(vertexCount + 0, vertexCount + 2, vertexCount + 3);
        }
    }
    
    public class Raycaster
    {
        public readonly ResourceKeyframeView View;
        
        public Raycaster(ResourceKeyframeView view)
        {
            View = view;
        }

        public struct RaycastHit
        {
            public ResourceKeyframeItemType type;
            public int index;
            public Vector2 localPosition;
            
            public static RaycastHit Default = new() { index = -1 };
        }

        /// <summary>
        /// A keyframe hit takes priority over an interpolation. If neither is hit, index ends at
        /// -1.
        /// </summary>
        public RaycastHit Raycast(Vector2 target, Camera camera)
        {
            var result = new RaycastHit();

            // Returns the index of the first keyframe at or to the right of the pointer, and only
            // that keyframe and the one before it are tested.
            int next = GetNextIndex(target, camera, out result.localPosition);

            result.index = GetTargetKeyframe(result.localPosition, next);
            if (result.index >= 0)
            {
                result.type = ResourceKeyframeItemType.Keyframe;
                return result;
            }
            
            result.index = GetTargetInterpolation(result.localPosition, next);
            if (result.index >= 0)
            {
                result.type = ResourceKeyframeItemType.Interpolation;
                return result;
            }

            return result;
        }

        private int GetNextIndex(Vector2 target, Camera camera, out Vector2 localTarget)
        {
            if (View.NormalizedPositions.Count == 0)
            {
                localTarget = new Vector2();
                return -1;
            }
            
            localTarget = PointerToLocalPosition(target, camera);
            
            // The pointer x is divided by the width so it can be compared with the normalized
            // positions.
            int next = View.NormalizedPositions.BinarySearch(localTarget.x / View._rectTransform.rect.width);
            if (next < 0) next = ~next;
            return next;
        }

        /// <summary>
        /// Subtracting _basePosition puts x measured from the left edge and y from the vertical
        /// centre, the same frame the mesh uses.
        /// </summary>
        public Vector2 PointerToLocalPosition(Vector2 pointerPosition, Camera camera)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(View._rectTransform, pointerPosition, camera, out Vector2 localTarget);
            localTarget -= View._basePosition;
            return localTarget;
        }

        /// <summary>
        /// Picks whichever of the two neighbours is nearer by diamond distance, then accepts it
        /// only within KeyframeSize + RaycastPadding. With size 8 and padding 2, a point at (103,
        /// 4) against a keyframe at x 100 gives 3 + 4 = 7, which is a hit. Hit tests use the full
        /// KeyframeSize rather than the drawn multipliers.
        /// </summary>
        private int GetTargetKeyframe(Vector2 localTarget, int nextIndex)
        {
            if (View.NormalizedPositions.Count == 0) return -1;
            
            int lastIndex = nextIndex - 1;

            float width = View._rectTransform.rect.width;
            // A pointer to the right of every keyframe can only hit the last one.
            if (nextIndex >= View.NormalizedPositions.Count)
            {
                float distanceA = CalculateDiamondDistance(localTarget, View.NormalizedPositions[lastIndex] * width);
                if (distanceA <= View.KeyframeSize + View.RaycastPadding)
                    return lastIndex;
            }
            else
            {
                float distanceB = CalculateDiamondDistance(localTarget, View.NormalizedPositions[nextIndex] * width);

                // A pointer to the left of every keyframe can only hit the first one.
                if (lastIndex < 0)
                {
                    if (distanceB <= View.KeyframeSize + View.RaycastPadding)
                        return nextIndex;
                }
                else
                {
                    float distanceA = CalculateDiamondDistance(localTarget, View.NormalizedPositions[lastIndex] * width);

                    if (distanceA < distanceB)
                    {
                        if (distanceA <= View.KeyframeSize + View.RaycastPadding)
                            return lastIndex;
                    }
                    else if (distanceB <= View.KeyframeSize + View.RaycastPadding)
                        return nextIndex;
                }
            }

            return -1;
        }

        public static float CalculateDiamondDistance(Vector2 point, double position)
        {
            // Points whose summed distance along x and y is at most size lie inside a diamond with
            // half-diagonal size, matching AddDiamond.
            return Math.Abs(point.x - (float) position) + Math.Abs(point.y);
        }

        /// <summary>
        /// The binary search already places the pointer between keyframes lastIndex and nextIndex,
        /// so only the flag and the vertical distance are checked. Drag offsets are not taken into
        /// account here.
        /// </summary>
        private int GetTargetInterpolation(Vector2 localTarget, int nextIndex)
        {
            if (nextIndex <= 0 || nextIndex >= View.Interpolations.Count) return -1;

            int lastIndex = nextIndex - 1;

            if (!View.Interpolations[lastIndex]) return -1;

            if (Math.Abs(localTarget.y) <= View.InterpolationSize + View.RaycastPadding) return lastIndex;

            return -1;
        }
    }
}
