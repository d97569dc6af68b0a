/*
 * Draws short vertical ticks at whole-unit dates across a date range, places text labels under
 * them, and moves a thin marker to the current time. Range and current-time changes come from the
 * injected stream timeline. A new range, or a resize, picks a time scale and marks the mesh dirty.
 * OnPopulateMesh then rebuilds the ticks, records each tick's fraction and date in
 * MajorPositionsDates and raises _updateTexts. LateUpdate rebuilds the labels from that list, so
 * the labels depend on a mesh rebuild having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using Zenject;

namespace VALVIDEX.Programme.UI
{
    public class TimelineBoundsView : MaskableGraphic
    {
        [field: SerializeField]
        public RectTransform ParentRect { get; private set; }

        [field: SerializeField]
        public RectTransform ContentRect { get; private set; }

        [field: SerializeField]
        public TMP_Text TemplateLabel { get; private set; }

        /// <summary>
        /// Caps how fine the marks can get: enum values grow from Years to Seconds, so a larger
        /// value means finer marks. The default Max sits above all of them, so it never caps
        /// anything.
        /// </summary>
        [field: SerializeField]
        public TimeScale MaxTimeScale { get; private set; } = TimeScale.Max;

        [field: Header("Pick")]
        [field: SerializeField]
        public RectTransform Pick { get; private set; }

        /// <summary>
        /// Checked for null in Awake and OnDestroy, so without it the view is driven only through
        /// SetDateRange.
        /// </summary>
        [Inject] private readonly IStreamTimeline _streamTimeline;

        private DateTimePeriod DateRange;
        private readonly float _lineWidth = 2f;
        private bool _updateTexts;
        private TimeScale _currentTimeScale;
        private readonly ActivePrefabPool<TMP_Text> Labels = new ActivePrefabPool<TMP_Text>();
        /// <summary>
        /// Pairs each tick's x, as a fraction of ContentRect's width, with its date; filled by
        /// OnPopulateMesh and read by the label pass and the month check.
        /// </summary>
        private readonly List<(float, DateTime)> MajorPositionsDates = new List<(float, DateTime)>();

        /// <summary>
        /// Needs finish strictly after start, so an empty or reversed range draws nothing and moves
        /// no marker, and CalculatePosition never sees a zero span.
        /// </summary>
        private bool DatesValid => DateRange.FinishDateTime > DateRange.StartDateTime;

        protected override void Awake()
        {
            base.Awake();

            if (TemplateLabel != null)
            {
                Labels.Prefab = TemplateLabel;
            }

            if (_streamTimeline != null)
            {
                _streamTimeline.StreamDateRange.InvokeAndRegisterOnValueChangedTo(SetDateRange);
                _streamTimeline.CurrentDateTime.InvokeAndRegisterOnValueChangedTo(CurrentDateTimeChanged);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Re-runs the scale check so that a range which arrived while inactive, when the check
            // returns early, is drawn once the view is enabled.
            OnRectTransformDimensionsChange();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Labels.ReleaseAllAndClear();

            if (_streamTimeline != null)
            {
                _streamTimeline.StreamDateRange.OnValueChangedTo -= SetDateRange;
                _streamTimeline.CurrentDateTime.OnValueChangedTo -= CurrentDateTimeChanged;
            }
        }

        private void LateUpdate()
        {
            UpdateLabelsIfNeeded();
        }

        public void SetDateRange(DateTimePeriod range)
        {
            DateRange = range;
            OnRectTransformDimensionsChange();
        }

        private void CurrentDateTimeChanged(DateTime dateTime)
        {
            if (!DatesValid) return;
            SetPickAnchors(DateRange.InverseLerp(dateTime));
        }

        private void SetPickAnchors(double normalizedPos)
        {
            float parentWidth = Pick.parent.GetComponent<RectTransform>().rect.width;
            // Turns a two-unit marker width into an anchor fraction of the parent. With a parent
            // 400 wide this is 0.005, so a time at 0.5 gives anchors 0.4975 to 0.5025, clamped
            // into 0..1 at the ends.
            float desiredWidth = 2f / parentWidth;

            float newMinX = Mathf.Clamp01((float)normalizedPos - desiredWidth / 2);
            float newMaxX = Mathf.Clamp01((float)normalizedPos + desiredWidth / 2);

            Pick.anchorMin = new Vector2(newMinX, Pick.anchorMin.y);
            Pick.anchorMax = new Vector2(newMaxX, Pick.anchorMax.y);
        }

        private void UpdateLabelsIfNeeded()
        {
            if (!_updateTexts) return;

            Labels.ReleaseAllAndClear();

            // First pass: the widest label text in its plain form, plus 10 units of padding, sets
            // one spacing that every label uses.
            var largestWidth = float.MinValue;
            foreach (var (x, dateTime) in MajorPositionsDates)
            {
                var labelText = GetLabelText(_currentTimeScale, dateTime, false);
                var width = TemplateLabel.GetPreferredValues(labelText).x;
                width += 10f;
                if (width > largestWidth)
                    largestWidth = width;
            }

            var monthList = new HashSet<int>();
            var lastDrawPos = 0f;

            var contentWidth = ContentRect.rect.width;
            var halfLargestWidth = largestWidth * 0.5f;
            foreach (var (x, date) in MajorPositionsDates)
            {
                var drawPos = x * contentWidth;
                var checkDrawPos = drawPos - halfLargestWidth;

                // Skips a label whose left edge would reach the previous label's right edge; a
                // lastDrawPos of 0 means nothing has been drawn yet. With a widest label of 60,
                // ticks at 0, 40 and 80 get labels at 0 and 80, because 40 minus 30 is 10, which
                // is under the previous edge of 30.
                if (!(lastDrawPos == 0) && lastDrawPos >= checkDrawPos)
                    continue;

                var isFirstOrClosest = false;
                // Only at day scale does one label per month number get the month name, and only a
                // mark that passes IsFirstOrClosestMarkForMonth; the set is keyed by month alone,
                // not by year.
                if (_currentTimeScale == TimeScale.Days && !monthList.Contains(date.Month))
                {
                    isFirstOrClosest = IsFirstOrClosestMarkForMonth(date);
                    if (isFirstOrClosest)
                        monthList.Add(date.Month);
                }

                lastDrawPos = drawPos + halfLargestWidth;

                var text = Labels.Acquire(ContentRect);
                text.rectTransform.anchorMin = new Vector2(x, 0);
                text.rectTransform.anchorMax = new Vector2(x, 0);
                text.SetText(GetLabelText(_currentTimeScale, date, isFirstOrClosest));
            }

            _updateTexts = false;
        }

        /// <summary>
        /// True for the 1st of a month, or for the earliest recorded mark with the same month
        /// number on or after that 1st. With a day-scale range starting Mar 14, Mar 14 gets the
        /// month name and Mar 15 does not.
        /// </summary>
        private bool IsFirstOrClosestMarkForMonth(DateTime currentDate)
        {
            if (currentDate.Day == 1)
                return true;

            var firstOfMonth = new DateTime(currentDate.Year, currentDate.Month, 1);
            var closestMark = MajorPositionsDates
                .Where(mark => mark.Item2.Month == currentDate.Month && mark.Item2 >= firstOfMonth)
                .OrderBy(mark => (mark.Item2 - firstOfMonth).Duration())
                .FirstOrDefault();

            // currentDate itself passes the filter, so a match always exists.
            return currentDate == closestMark.Item2;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (!gameObject.activeInHierarchy || !DatesValid) return;

            var parentRect = ParentRect.GetWorldRect();
            var contentRect = ContentRect.GetWorldRect();

            if (parentRect.width == 0f || contentRect.width == 0f) return; // Don't go here before layouts have been executed

            _currentTimeScale = CalculateTimeScaleClamped(DateRange.StartDateTime, DateRange.FinishDateTime);
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// With MaxTimeScale at Days, a 30-minute range that computes as Minutes is raised to Days.
        /// </summary>
        private TimeScale CalculateTimeScaleClamped(DateTime start, DateTime end)
        {
            var scale = CalculateTimeScale(start, end);
            return scale > MaxTimeScale ? MaxTimeScale : scale;
        }

        private static TimeScale CalculateTimeScale(DateTime start, DateTime end)
        {
            var timeSpan = end - start;

            // A 60-day span gives Months and a 2-day span gives Days. Exactly 90 minutes is not
            // over 1.5 hours, so it gives Minutes.
            if (timeSpan.TotalDays > 547.5) return TimeScale.Years; // year and a half.
            if (timeSpan.TotalDays > 45) return TimeScale.Months;
            if (timeSpan.TotalDays > 1.5) return TimeScale.Days;
            if (timeSpan.TotalHours > 1.5) return TimeScale.Hours;
            if (timeSpan.TotalMinutes > 1.5) return TimeScale.Minutes;

            return TimeScale.Seconds;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            if (!DatesValid) return;

            MajorPositionsDates.Clear();
            vh.Clear();

            var width = rectTransform.rect.width;
            var height = rectTransform.rect.height;
            // Offset from the pivot to the rect's bottom-left corner; a pivot of (0.5, 0.5) on a
            // 200x30 rect gives (-100, -15), which is added to every vertex.
            var bottomLeft = new Vector2(0, 0) - rectTransform.pivot;
            bottomLeft.x *= width;
            bottomLeft.y *= height;

            var dates = GetAllMajorMarks(_currentTimeScale);
            for (var i = 0; i < dates.Count; i++)
            {
                // The position uses this graphic's width, but the stored fraction divides by
                // ContentRect's width, so labels line up with ticks only when the two widths
                // match.
                var position = CalculatePosition(dates[i], width);
                MajorPositionsDates.Add((position / ContentRect.rect.width, dates[i]));
                var halfHeight = height / 2;
                var lineHeight = height / 3f;
                AddQuad(
                    vh,
                    bottomLeft,
                    new Vector2((position) - _lineWidth / 2, halfHeight - lineHeight / 2),
                    new Vector2((position) + _lineWidth / 2, halfHeight + lineHeight / 2),
                    new Vector2((position - _lineWidth / 2) / width, 0),
                    new Vector2((position + _lineWidth / 2) / width, 1)
                );
            }

            _updateTexts = true;
        }

        /// <summary>
        /// The fraction of the range in ticks, times width; 2.5 days into a 10-day range on an
        /// 800-wide rect gives 200. Dates before the start give negative values.
        /// </summary>
        private float CalculatePosition(DateTime date, float width)
            => (float)(date - DateRange.StartDateTime).Ticks / (DateRange.FinishDateTime - DateRange.StartDateTime).Ticks * width;

        private List<DateTime> GetAllMajorMarks(TimeScale timeScale)
        {
            var result = new List<DateTime>();
            // Floors the start to its unit, so the first mark can fall before the start, and the
            // loop adds one mark past the finish. Months from Mar 15 to May 10 gives Mar 1, Apr 1,
            // May 1 and Jun 1.
            var mark = GetNextMajorMark(DateRange.StartDateTime, timeScale, false);
            result.Add(mark);

            while (mark <= DateRange.FinishDateTime)
            {
                mark = GetNextMajorMark(mark, timeScale);
                result.Add(mark);
            }

            return result;
        }

        private DateTime GetNextMajorMark(DateTime date, TimeScale timeScale, bool isNext = true)
        {
            // A modifier of 0 floors the date to the start of its unit, and 1 floors it and then
            // adds one unit: 10:37 at hour scale gives 10:00 or 11:00. Max throws.
            var modifier = isNext ? 1 : 0;

            return timeScale switch
            {
                TimeScale.Years => new DateTime(date.Year, 1, 1).AddYears(modifier),
                TimeScale.Months => new DateTime(date.Year, date.Month, 1).AddMonths(modifier),
                TimeScale.Days => new DateTime(date.Year, date.Month, date.Day).AddDays(modifier),
                TimeScale.Hours => new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0).AddHours(modifier),
                TimeScale.Minutes => new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0)
                    .AddMinutes(modifier),
                TimeScale.Seconds => new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second)
                    .AddSeconds(modifier),
                _ => throw new ArgumentOutOfRangeException(nameof(timeScale), timeScale, null)
            };
        }

        public enum TimeScale
        {
            Years,
            Months,
            Days,
            Hours,
            Minutes,
            Seconds,
            /// <summary>
            /// Sits above every real scale; it has no label format and no mark step.
            /// </summary>
            Max = int.MaxValue,
        }

        /// <summary>
        /// Day labels show the month only for marks chosen by IsFirstOrClosestMarkForMonth ("Mar
        /// 01" versus "14"); minute and second scales show only that one field.
        /// </summary>
        private string GetLabelText(TimeScale scale, DateTime dateTime, bool isFirstOrClosest)
        {
            return scale switch
            {
                TimeScale.Years => $"{dateTime:yyyy}",
                TimeScale.Months => $"{dateTime:MMM}",
                TimeScale.Days => isFirstOrClosest ? $"{dateTime:MMM dd}" : $"{dateTime:dd}",
                TimeScale.Hours => $"{dateTime:h:mm tt}",
                TimeScale.Minutes => $"{dateTime:mm}",
                TimeScale.Seconds => $"{dateTime:ss}",
                _ => string.Empty
            };
        }

        private void AddQuad(VertexHelper vh, Vector2 position, Vector2 bottomLeftCorner, Vector2 topRightCorner,
            Vector2 uvBottomLeft, Vector2 uvTopRight)
        {
            var vertCount = vh.currentVertCount;
            // Corners run bottom-left, bottom-right, top-right, top-left, each shifted by position
            // and tinted with the graphic's color; the two triangles share the diagonal from
            // vertex 0 to vertex 2.
            vh.AddVert(bottomLeftCorner + position, color, uvBottomLeft);
            vh.AddVert(new Vector2(topRightCorner.x, bottomLeftCorner.y) + position, color,
                new Vector2(uvTopRight.x, uvBottomLeft.y));
            vh.AddVert(topRightCorner + position, color, uvTopRight);
            vh.AddVert(new Vector2(bottomLeftCorner.x, topRightCorner.y) + position, color,
                new Vector2(uvBottomLeft.x, uvTopRight.y));

            vh.AddTriangle(vertCount, vertCount + 1, vertCount + 2);
            vh.AddTriangle(vertCount + 2, vertCount + 3, vertCount);
        }
    }
}
