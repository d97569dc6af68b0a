/*
 * ProjectTimeScaleView gives a TimeScaleView the injected project's date range and then follows
 * changes to the view bounds. TimeScaleView draws a time ruler. On a resize or a new range it
 * finds the visible part of the range from how ParentRect overlaps ContentRect, picks a unit from
 * the visible span and marks the mesh dirty. OnPopulateMesh then adds tick quads for each major
 * mark, with minor ticks between them, records each major mark's position and sets a flag.
 * LateUpdate sees the flag and lays out the labels, dropping any that would overlap. The visible
 * dates, the current scale and the total duration must be computed before the mesh is built,
 * because OnPopulateMesh reads them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes sure a TimeScaleView is present, so the GetComponent call in OnValidate can find it.
/// </summary>
[RequireComponent(typeof(TimeScaleView))]
public class ProjectTimeScaleView : MonoBehaviour
{
    [field: SerializeField] public TimeScaleView TimeScaleView { get; private set; }
    [Inject] public readonly IProjectTimeline ProjectTimeline;
    [Inject] public readonly ITimeSpanView TimeSpanView;

    private void OnValidate()
    {
        TimeScaleView = GetComponent<TimeScaleView>();
    }

    private void Start()
    {
        // Without an injected timeline, no range is set and no subscription is made.
        if (ProjectTimeline == null)
        {
            return;
        }

        TimeScaleView.SetDateRange(ProjectTimeline.ProjectDateRange);
        // From here on, every change to the view bounds replaces the ruler's range.
        TimeSpanView.ViewBounds.OnValueChangedTo += TimeScaleView.SetDateRange;
    }

    private void OnDestroy()
    {
        TimeSpanView.ViewBounds.OnValueChangedTo -= TimeScaleView.SetDateRange;
    }
}

public class TimeScaleView : MaskableGraphic
{
    /// <summary>
    /// Order matters: a higher value is a finer unit, so "timeScale &gt; MaxTimeScale" limits how
    /// fine the ruler can get, and the default Max never limits it.
    /// </summary>
    public enum TimeScale
    {
        Years,
        Months,
        Days,
        Hours,
        Minutes,
        Seconds,
        Max = int.MaxValue
    }

    /// <summary>
    /// Number of equal parts between neighbouring major marks; the inner loop draws one fewer minor
    /// tick than this, for example 11 ticks for 12 parts.
    /// </summary>
    private static readonly Dictionary<TimeScale, int> MinorMarksMap = new()
    {
        { TimeScale.Years, 12 },
        { TimeScale.Months, 4 },
        { TimeScale.Days, 2 },
        { TimeScale.Hours, 12 },
        { TimeScale.Minutes, 6 },
        { TimeScale.Seconds, 5 }
    };

    /// <summary>
    /// Scratch arrays overwritten by every AddQuad call and shared by all instances.
    /// </summary>
    private static readonly Vector2[] Vertices = new Vector2[4];
    private static readonly Vector2[] UVs = new Vector2[4];

    // measurements
    private float _lineWidth = 2;
    /// <summary>
    /// Added to the parent edges in world units before they are normalised, which widens the
    /// visible range slightly.
    /// </summary>
    private float _contentBuffer = 0.1f;
    [field: SerializeField] public TimeScale MaxTimeScale { get; private set; } = TimeScale.Max;

    // references
    [field: SerializeField] public RectTransform ParentRect { get; private set; }
    [field: SerializeField] public RectTransform ContentRect { get; private set; }
    [field: SerializeField] public TMP_Text TemplateLabel { get; private set; }
    [field: SerializeField] public bool HideTimeLabels { get; private set; }
    [field: SerializeField] public TMP_Text LeftTimeLabel { get; private set; }
    [field: SerializeField] public TMP_Text RightTimeLabel { get; private set; }
    private DateTime _startDate;
    private DateTime _finishDate;
    private DateTime _visibleStart;
    private DateTime _visibleFinish;
    private bool _updateTexts;
    private TimeScale _currentTimeScale;
    private TimeSpan _totalDuration;

    // cache
    private readonly ActivePrefabPool<TMP_Text> Labels = new();
    private readonly List<(float, DateTime)> MajorPositionsDates = new();

    /// <summary>
    /// A range that is empty or reversed turns off all drawing and layout.
    /// </summary>
    private bool DatesValid => _finishDate > _startDate;

    protected override void Awake()
    {
        base.Awake();

        if (TemplateLabel != null)
        {
            Labels.Prefab = TemplateLabel;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Recomputes on enable, because the dimension handler returns early while the object is
        // inactive.
        OnRectTransformDimensionsChange();
    }

    public void SetDateRange(DateTimePeriod range)
    {
        _startDate = range.StartDateTime;
        _finishDate = range.FinishDateTime;
        OnRectTransformDimensionsChange();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Labels.ReleaseAllAndClear();
    }

    private void LateUpdate()
    {
        UpdateLabelsIfNeeded();
    }

    private void UpdateLabelsIfNeeded()
    {
        if (_updateTexts)
        {
            Labels.ReleaseAllAndClear();
            SetTimeSpanLabels(_currentTimeScale, _visibleStart, _visibleFinish);

            // Calculate the maximum label width and anchor positions
            var maxLabelWidth = float.MinValue;

            foreach (var (_, date) in MajorPositionsDates)
            {
                var dateLabel = GetLabelText(_currentTimeScale, date);
                // The preferred text width plus a margin of 10; the widest label decides the
                // spacing for every label.
                var labelWidth = TemplateLabel.GetPreferredValues(dateLabel).x + 10;

                if (labelWidth > maxLabelWidth)
                    maxLabelWidth = labelWidth;
            }

            float prevClamp = 0;
            var parentWidth = ContentRect.rect.width;
            var maxLabelWidthDiv2 = maxLabelWidth * 0.5f;

            // Use maxLabelWidth to space the labels
            foreach (var (normalizedPos, date) in MajorPositionsDates)
            {
                var anchorPos = normalizedPos * parentWidth;
                var anchorPosClampMin = anchorPos - maxLabelWidthDiv2;

                // Skips a label whose left edge would overlap the last placed label: with a width
                // of 60 (half 30) and marks at 100 and 150, the first sets prevClamp to 130 and
                // the second's left edge at 120 is dropped.
                if (prevClamp != 0 && prevClamp >= anchorPosClampMin)
                {
                    continue;
                }

                prevClamp = anchorPos + maxLabelWidthDiv2;
                var textLabel = Labels.Acquire(ContentRect);
                // The position is a fraction of ContentRect's width, so equal min and max anchors
                // pin the label to its tick.
                textLabel.rectTransform.anchorMin = new Vector2(normalizedPos, textLabel.rectTransform.anchorMin.y);
                textLabel.rectTransform.anchorMax = new Vector2(normalizedPos, textLabel.rectTransform.anchorMax.y);
                textLabel.SetText(GetLabelText(_currentTimeScale, date));
            }

            _updateTexts = false;
        }
    }



    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        if (!gameObject.activeInHierarchy || !DatesValid)
        {
            return;
        }

        var parentRect = ParentRect.GetWorldRect();
        var contentRect = ContentRect.GetWorldRect();

        if (parentRect.width == 0 || contentRect.width == 0)
        {
            return;
        }

        // Content starting at 0 and 1000 wide, with the parent spanning 250..500, gives about 0.25
        // and 0.5; Clamp01 keeps the result inside the content.
        var normalisedLeft = Mathf.Clamp01((parentRect.xMin - contentRect.xMin - _contentBuffer) / contentRect.width);
        var normalisedRight = Mathf.Clamp01((parentRect.xMax - contentRect.xMin + _contentBuffer) / contentRect.width);

        _totalDuration = _finishDate - _startDate;

        // For a 100-day range, those fractions make the visible dates run from day 25 to day 50.
        _visibleStart = _startDate.AddTicks((long)(_totalDuration.Ticks * normalisedLeft));
        _visibleFinish = _startDate.AddTicks((long)(_totalDuration.Ticks * normalisedRight));

        // A 25-day span is over 1.5 days but not over 45, so the Days scale is chosen.
        _currentTimeScale = CalculateTimeScaleClamped(_visibleStart, _visibleFinish);

        // Marking the vertices dirty makes Unity call OnPopulateMesh again.
        SetVerticesDirty();
        SetMaterialDirty();
    }

    private TimeScale CalculateTimeScaleClamped(DateTime start, DateTime end)
    {
        var timeScale = CalculateTimeScale(start, end);
        if (timeScale > MaxTimeScale)
        {
            timeScale = MaxTimeScale;
        }

        return timeScale;
    }

    private static TimeScale CalculateTimeScale(DateTime start, DateTime end)
    {
        var diff = end - start;
        // Each limit is 1.5 of the unit: over 547.5 days gives Years, over 45 days gives Months,
        // and so on down to Seconds.
        if (diff.TotalDays > 365 * 1.5)
            return TimeScale.Years;
        if (diff.TotalDays > 30 * 1.5)
            return TimeScale.Months;
        if (diff.TotalDays > 1.5)
            return TimeScale.Days;
        if (diff.TotalHours > 1.5)
            return TimeScale.Hours;
        if (diff.TotalMinutes > 1.5)
            return TimeScale.Minutes;

        return TimeScale.Seconds;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        if (!DatesValid)
        {
            return;
        }

        MajorPositionsDates.Clear();
        vh.Clear();

        var width = rectTransform.rect.width;
        var height = rectTransform.rect.height;
        // Moves the origin from the pivot to the rect's lower-left corner: with pivot (0.5,0.5)
        // and size 200×40, bottomLeft is (-100,-20).
        var bottomLeft = new Vector2(0f, 0f) - rectTransform.pivot;
        bottomLeft.x *= width;
        bottomLeft.y *= height;

        var allMajorMarks = GetAllMajorMarks(_currentTimeScale);
        var minorMarks = _currentTimeScale >= MaxTimeScale ? 0 : MinorMarksMap[_currentTimeScale];
        // The step is the first interval's width divided by the number of parts, and it is
        // negative, so minor ticks step leftwards from each major mark into the interval before
        // it; every interval uses the first interval's width.
        var minorMarkWidth = _currentTimeScale >= MaxTimeScale
            ? 0
            : (CalculatePosition(allMajorMarks[0], width) -
               CalculatePosition(GetNextMajorMark(allMajorMarks[0], _currentTimeScale), width)) / minorMarks;

        for (var i = 0; i < allMajorMarks.Count; i++)
        {
            var texturePos = CalculatePosition(allMajorMarks[i], width);
            // Stored as a fraction of ContentRect's width, not of this graphic's width, for the
            // label anchors.
            MajorPositionsDates.Add((texturePos / ContentRect.rect.width, allMajorMarks[i]));

            // Major ticks are a fifth of the height; minor ticks below are an eighth.
            AddQuad(vh, bottomLeft,
                new Vector2(texturePos - _lineWidth / 2, 0),
                new Vector2(texturePos + _lineWidth / 2, height / 5),
                new Vector2((texturePos - _lineWidth / 2) / width, 0),
                new Vector2((texturePos + _lineWidth / 2) / width, 1));

            for (var j = 1; j < minorMarks; j++)
            {
                var pos = texturePos + minorMarkWidth * j;
                AddQuad(vh, bottomLeft,
                    new Vector2(pos - _lineWidth / 2, 0),
                    new Vector2(pos + _lineWidth / 2, height / 8),
                    new Vector2((pos - _lineWidth / 2) / width, 0),
                    new Vector2((pos + _lineWidth / 2) / width, 0.5f));
            }
        }

        // Label layout waits for LateUpdate, after the mesh has produced the positions.
        _updateTexts = true;
    }

    private float CalculatePosition(DateTime date, float width)
    {
        var ticks = (float)(date - _startDate).Ticks;
        // The position is the share of the total range that has passed by this date, times the
        // width.
        return ticks / _totalDuration.Ticks * width;
    }

    private List<DateTime> GetAllMajorMarks(TimeScale timeScale)
    {
        var major = new List<DateTime>();
        // Rounding down makes the first mark no later than the visible start, and the loop adds
        // one mark past the visible finish, so there are always at least two marks.
        var firstMark = GetNextMajorMark(_visibleStart, timeScale, false);
        major.Add(firstMark);
        while (firstMark <= _visibleFinish)
        {
            firstMark = GetNextMajorMark(firstMark, timeScale);
            major.Add(firstMark);
        }

        return major;
    }

    private DateTime GetNextMajorMark(DateTime date, TimeScale timeScale, bool isNext = true)
    {
        var isNextInt = isNext ? 1 : 0;
        switch (timeScale)
        {
            case TimeScale.Years:
                // Each case floors to the start of the unit, so under Hours 14:33:20 becomes
                // 14:00:00, and then adds one unit when isNext is true.
                return new DateTime(date.Year, 1, 1).AddYears(isNextInt);
            case TimeScale.Months:
                return new DateTime(date.Year, date.Month, 1).AddMonths(isNextInt);
            case TimeScale.Days:
                return new DateTime(date.Year, date.Month, date.Day).AddDays(isNextInt);
            case TimeScale.Hours:
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0).AddHours(isNextInt);
            case TimeScale.Minutes:
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0).AddMinutes(isNextInt);
            case TimeScale.Seconds:
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second).AddSeconds(isNextInt);
            default:
                throw new ArgumentOutOfRangeException(nameof(timeScale), timeScale, null);
        }
    }

    private void SetTimeSpanLabels(TimeScale scale, DateTime start, DateTime finish)
    {
        // The side labels are hidden at the Years scale or when HideTimeLabels is set.
        LeftTimeLabel.gameObject.SetActive(!HideTimeLabels && scale != TimeScale.Years);
        RightTimeLabel.gameObject.SetActive(!HideTimeLabels && scale != TimeScale.Years);

        if (scale == TimeScale.Years)
        {
            return;
        }

        string browserStart, browserFinish;
        switch (scale)
        {
            case TimeScale.Months:
                browserStart = $"{start:yyyy}";
                browserFinish = $"{finish:yyyy}";
                break;
            case TimeScale.Days:
                browserStart = $"{start:MMM yyyy}";
                browserFinish = $"{finish:MMM yyyy}";
                break;
            case TimeScale.Hours:
                browserStart = $"{start:ddd dd MMM yyyy}";
                browserFinish = $"{finish:ddd dd MMM yyyy}";
                break;
            case TimeScale.Minutes:
                browserStart = $"{start:h:00:tt ddd dd MMM yyyy}";
                browserFinish = $"{finish:h:00:tt ddd dd MMM yyyy}";
                break;
            case TimeScale.Seconds:
                browserStart = $"{start:h:mm:tt ddd dd MMM yyyy}";
                browserFinish = $"{finish:h:mm:tt ddd dd MMM yyyy}";
                break;
            default:
                browserStart = "";
                browserFinish = "";
                break;
        }

        LeftTimeLabel.SetText(browserStart);
        RightTimeLabel.SetText(browserFinish);
    }

    private string GetLabelText(TimeScale scale, DateTime dateTime)
    {
        switch (scale)
        {
            case TimeScale.Years:
                return $"{dateTime:yyyy}";
            case TimeScale.Months:
                return $"{dateTime:MMM}";
            case TimeScale.Days:
                return $"{dateTime:MMM dd}";
            case TimeScale.Hours:
                return $"{dateTime:h:mm:tt}";
            case TimeScale.Minutes:
                return $"{dateTime:mm}";
            case TimeScale.Seconds:
                return $"{dateTime:ss}";
            default:
                return string.Empty;
        }
    }

    private void AddQuad(VertexHelper vh, Vector2 bottomLeft, Vector2 corner1, Vector2 corner2, Vector2 uv1, Vector2 uv2)
    {
        // Indices start at the current count, so each quad is added after the ones already in the
        // mesh.
        var currentIndex = vh.currentVertCount;

        // Corners run bottom-left, top-left, top-right, bottom-right; corner1.y is ignored because
        // every quad starts at bottomLeft.y.
        Vertices[0] = new Vector2(bottomLeft.x + corner1.x, bottomLeft.y);
        Vertices[1] = new Vector2(bottomLeft.x + corner1.x, bottomLeft.y + corner2.y);
        Vertices[2] = new Vector2(bottomLeft.x + corner2.x, bottomLeft.y + corner2.y);
        Vertices[3] = new Vector2(bottomLeft.x + corner2.x, bottomLeft.y);

        UVs[0] = new Vector2(uv1.x, 0);
        UVs[1] = uv1;
        UVs[2] = uv2;
        UVs[3] = new Vector2(uv2.x, 0);

        var vert = new UIVertex { color = color };
        for (var i = 0; i < Vertices.Length; i++)
        {
            vert.position = Vertices[i];
            vert.uv0 = UVs[i];
            vh.AddVert(vert);
        }

        // Two triangles that share the 0–2 diagonal cover the quad.
        vh.AddTriangle(currentIndex, currentIndex + 1, currentIndex + 2);
        vh.AddTriangle(currentIndex, currentIndex + 2, currentIndex + 3);
    }
}
