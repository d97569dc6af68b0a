/*
 * Shows the playback bounds as two bars and a curtain placed within the visible time window, and
 * lets two drag handles reshape those bounds. Changes to the playback bounds or to the view window
 * both feed OnDateRangeChanged, which turns the bounds into anchor fractions of the window. A
 * pointer-down on a handle records which end is moving. Each drag event turns the pointer into a
 * date and writes new bounds back to the playback controls.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace VALVIDEX.Programme.UI
{
    /// <summary>
    /// Dumb script to handle bar visualisation logic.
    /// </summary>
    public class TimelineBoundsVisual : MonoBehaviour
    {
        [field: Header("Rect Transforms")]
        [field: SerializeField]
        public RectTransform ViewBoundsRect { get; private set; }

        [field: SerializeField]
        public RectTransform MinBar { get; private set; }

        [field: SerializeField]
        public RectTransform MaxBar { get; private set; }

        [field: SerializeField]
        public RectTransform Curtain { get; private set; }

        [field: Header("Pointer Handlers")]
        [field: SerializeField]
        public PointerHandler MinHandle { get; private set; }

        [field: SerializeField]
        public PointerHandler MaxHandle { get; private set; }

        [Inject] private readonly IStreamTimelinePlaybackControls _playbackControls;
        [Inject] private readonly ITimeSpanView _timeSpanView;

        private bool _isCurrentlyMin;

        /// <summary>
        /// Both injected services and both handles must be set by the time Awake runs, since they
        /// are used here without checks.
        /// </summary>
        protected virtual void Awake()
        {
            _playbackControls.StreamPlaybackBounds.InvokeAndRegisterOnValueChangedTo(OnDateRangeChanged);
            _timeSpanView.ViewBounds.InvokeAndRegisterOnValueChangedTo(OnDateRangeChanged);

            MinHandle.OnPointerDown += OnBeginDragMin;
            MaxHandle.OnPointerDown += OnBeginDragMax;
            // Both handles share one drag handler; which end it moves comes from _isCurrentlyMin,
            // which pointer-down sets.
            MinHandle.OnDrag += OnHandleDragged;
            MaxHandle.OnDrag += OnHandleDragged;
        }

        protected virtual void OnDestroy()
        {
            _playbackControls.StreamPlaybackBounds.OnValueChangedTo -= OnDateRangeChanged;
            _timeSpanView.ViewBounds.OnValueChangedTo -= OnDateRangeChanged;

            MinHandle.OnPointerDown -= OnBeginDragMin;
            MaxHandle.OnPointerDown -= OnBeginDragMax;
            MinHandle.OnDrag -= OnHandleDragged;
            MaxHandle.OnDrag -= OnHandleDragged;
        }

        private void OnBeginDragMin(PointerEventData pointer)
        {
            _isCurrentlyMin = true;
        }

        private void OnBeginDragMax(PointerEventData pointer)
        {
            _isCurrentlyMin = false;
        }

        private void OnHandleDragged(PointerEventData pointer)
        {
            var rect = ViewBoundsRect.GetWorldRect();
            // Pointer x as a fraction of the window rect, clamped to 0..1, then mapped to a date
            // inside the current view bounds.
            var normalisedRatio = Mathf.Clamp01((pointer.GetWorldPosition().x - rect.x) / rect.width);
            var selectedDateTime = _timeSpanView.ViewBounds.Value.Lerp(normalisedRatio);

            var startDateTime = _playbackControls.StreamPlaybackBounds.Value.StartDateTime;
            var finishDateTime = _playbackControls.StreamPlaybackBounds.Value.FinishDateTime;

            if (_isCurrentlyMin)
            {
                // Dragging the start past the finish swaps roles: with bounds 10:00-12:00, a drag
                // to 12:30 gives 12:00-12:30 and the same drag now moves the finish. Landing
                // exactly on the finish gives a zero-length period.
                if (selectedDateTime >= finishDateTime)
                {
                    _isCurrentlyMin = false;
                    _playbackControls.StreamPlaybackBounds.Value =
                        new DateTimePeriod(finishDateTime, selectedDateTime);
                }
                else
                {
                    _playbackControls.StreamPlaybackBounds.Value =
                        new DateTimePeriod(selectedDateTime, finishDateTime);
                }
            }
            else
            {
                // Mirror case: a finish dragged to or before the start becomes the new start, and
                // the old start becomes the finish.
                if (selectedDateTime <= startDateTime)
                {
                    _isCurrentlyMin = true;
                    _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(selectedDateTime, startDateTime);
                }
                else
                {
                    _playbackControls.StreamPlaybackBounds.Value = new DateTimePeriod(startDateTime, selectedDateTime);
                }
            }
        }

        private void OnDateRangeChanged(DateTimePeriod _)
        {
            // Both anchors are fractions of the view window, so the bars move when either the
            // window or the bounds change; that is why the parameter is ignored.
            var minAnchor =
                (float)_timeSpanView.ViewBounds.Value.InverseLerp(_playbackControls.StreamPlaybackBounds.Value
                    .StartDateTime);
            var maxAnchor =
                (float)_timeSpanView.ViewBounds.Value.InverseLerp(_playbackControls.StreamPlaybackBounds.Value
                    .FinishDateTime);

            MinBar.anchorMin = new Vector2(minAnchor, MinBar.anchorMin.y);
            MinBar.anchorMax = new Vector2(minAnchor, MinBar.anchorMax.y);
            MaxBar.anchorMin = new Vector2(maxAnchor, MaxBar.anchorMin.y);
            MaxBar.anchorMax = new Vector2(maxAnchor, MaxBar.anchorMax.y);

            // The curtain stretches from the start bar to the finish bar and keeps its own
            // vertical anchors.
            Curtain.anchorMin = new Vector2(minAnchor, Curtain.anchorMin.y);
            Curtain.anchorMax = new Vector2(maxAnchor, Curtain.anchorMax.y);
        }
    }
}
