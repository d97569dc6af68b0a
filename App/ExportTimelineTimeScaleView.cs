/*
 * Draws the tick marks of an export timeline ruler as a UI mesh and places pooled text labels on
 * them. SetDateRange stores the period, picks a TimeScale from its length, writes the two end
 * labels and marks the graphic dirty. Unity then calls OnPopulateMesh, which floors the start to a
 * major mark, steps marks across the range, splits each gap into as many minor marks as label
 * width allows, and adds a thin quad for each mark. The positions and dates it collects go into
 * two lists that UpdateLabels reads later to rebuild the labels.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExportTimelineTimeScaleView : MaskableGraphic
{
	/// <summary>
	/// Ordered from coarsest to finest. Code adds 1 to a scale to get the next finer one for minor
	/// labels, so the order of the members matters.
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

	[field: SerializeField]
	public RectTransform ContentRect { get; private set; }

	[field: SerializeField]
	public TMP_Text TemplateLabel { get; private set; }

	[field: SerializeField]
	public TMP_Text LeftTimeLabel { get; private set; }

	[field: SerializeField]
	public TMP_Text RightTimeLabel { get; private set; }

	private float _lineWidth = 1f;

	private DateTimePeriod _timelineDateRange;

	private TimeScale _currentTimeScale;

	/// <summary>
	/// Pool of label instances cloned from TemplateLabel. Every rebuild releases all of them before
	/// acquiring new ones.
	/// </summary>
	private readonly ActivePrefabPool<TMP_Text> Labels = new ActivePrefabPool<TMP_Text>();

	/// <summary>
	/// Each entry holds a mark's x as a fraction of ContentRect's width, used as a label anchor,
	/// and the date that mark stands for.
	/// </summary>
	private readonly List<(float, DateTime)> MajorPositionsDates = new List<(float, DateTime)>();

	private readonly List<(float, DateTime)> MinorPositionsDates = new List<(float, DateTime)>();

	/// <summary>
	/// False for an empty or reversed period, including the default one before SetDateRange is
	/// called. In that case OnPopulateMesh draws nothing.
	/// </summary>
	private bool DatesValid => _timelineDateRange.FinishDateTime > _timelineDateRange.StartDateTime;

	private TimeSpan TotalDuration => _timelineDateRange.FinishDateTime - _timelineDateRange.StartDateTime;

	protected override void Awake()
	{
		base.Awake();
		if (Application.isPlaying && TemplateLabel != null)
		{
			Labels.Prefab = TemplateLabel;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Labels.ReleaseAllAndClear();
	}

	/// <summary>
	/// Returns the chosen scale so callers can pick matching formats for their own labels.
	/// </summary>
	public TimeScale SetDateRange(DateTimePeriod range)
	{
		_timelineDateRange = range;
		DateTime startDateTime = range.StartDateTime;
		DateTime finishDateTime = range.FinishDateTime;
		_currentTimeScale = CalculateTimeScale(startDateTime, finishDateTime);
		string labelFormat = GetLabelFormat(_currentTimeScale);
		LeftTimeLabel.SetText(TrimDot(startDateTime.ToString(labelFormat)));
		RightTimeLabel.SetText(TrimDot(finishDateTime.ToString(labelFormat)));
		// Marking the vertices dirty makes Unity call OnPopulateMesh again, which recomputes the
		// marks and schedules the label rebuild.
		SetVerticesDirty();
		SetMaterialDirty();
		return _currentTimeScale;
	}

	/// <summary>
	/// Picks the coarsest unit whose threshold the span exceeds. For example, 45 days gives
	/// TotalDays 45 &gt; 30 and so Months, and 90 minutes gives Hours. A zero or negative span
	/// falls through to Seconds.
	/// </summary>
	private static TimeScale CalculateTimeScale(DateTime start, DateTime end)
	{
		TimeSpan timeSpan = end - start;
		if (timeSpan.TotalDays > 365.0)
		{
			return TimeScale.Years;
		}
		if (timeSpan.TotalDays > 30.0)
		{
			return TimeScale.Months;
		}
		if (timeSpan.TotalDays > 1.0)
		{
			return TimeScale.Days;
		}
		if (timeSpan.TotalHours > 1.0)
		{
			return TimeScale.Hours;
		}
		if (timeSpan.TotalMinutes > 1.0)
		{
			return TimeScale.Minutes;
		}
		return TimeScale.Seconds;
	}

	private string GetLabelFormat(TimeScale scale)
	{
		return scale switch
		{
			TimeScale.Years => "ddd dd MMM yy", 
			TimeScale.Months => "ddd dd MMM yy", 
			TimeScale.Days => "ddd dd MMM yy - HH:00", 
			TimeScale.Hours => "ddd dd MMM yy - HH:mm:ss", 
			TimeScale.Minutes => "ddd dd MMM yy - HH:mm:ss", 
			TimeScale.Seconds => "ddd dd MMM yy - HH:mm:ss", 
			_ => "", 
		};
	}

	/// <summary>
	/// Set when OnPopulateMesh inserts an extra major mark at the left edge. UpdateLabels clears it
	/// after skipping the finer-format label for that one mark.
	/// </summary>
	private bool _addedInitialMajor;

	/// <summary>
	/// Rebuilds all labels from the two position lists. Majors are top-aligned and use the current
	/// scale's text; minors are bottom-aligned and use the next finer scale's text.
	/// </summary>
	private void UpdateLabels()
	{
		Labels.ReleaseAllAndClear();
		foreach (var item in MajorPositionsDates)
		{
			var (position, date) = item;
			AddMajorLabel(position, date);
			// Only when minor marks exist does each major also get a bottom label in the finer
			// format, which keeps that row continuous across the majors.
			if (MinorPositionsDates.Count <= 0)
			{
				continue;
			}
			if (_addedInitialMajor)
			{
				_addedInitialMajor = false;
			}
			else
			{
				AddMinorLabel(position, date);
			}
		}
		foreach (var minorItem in MinorPositionsDates)
		{
			var (minorPosition, minorDate) = minorItem;
			AddMinorLabel(minorPosition, minorDate);
		}
		void AddMajorLabel(float pos, DateTime labelDate)
		{
			TMP_Text label = CreateLabel(pos);
			label.alignment = TextAlignmentOptions.Top;
			label.SetText(TrimDot(GetLabelText(_currentTimeScale, labelDate)));
		}
		void AddMinorLabel(float pos, DateTime labelDate)
		{
			TMP_Text label = CreateLabel(pos);
			label.alignment = TextAlignmentOptions.Bottom;
			// For Seconds, the next value matches no case in GetLabelText, so the minor text is
			// empty.
			label.SetText(TrimDot(GetLabelText(_currentTimeScale + 1, labelDate)));
		}
		TMP_Text CreateLabel(float pos)
		{
			TMP_Text label = Labels.Acquire(ContentRect);
			// Only the x anchors change and the template's vertical anchors are kept, so pos must
			// be a 0..1 fraction of ContentRect.
			label.rectTransform.anchorMin = new Vector2(pos, label.rectTransform.anchorMin.y);
			label.rectTransform.anchorMax = new Vector2(pos, label.rectTransform.anchorMax.y);
			return label;
		}
	}

	/// <summary>
	/// Removes every period; for example, "Dec." becomes "Dec".
	/// </summary>
	private string TrimDot(string text)
	{
		return text.Replace(".", "");
	}

	/// <summary>
	/// Rebuilds the whole ruler mesh. x runs from 0 at the range start to the rect width at its
	/// finish, offset by the pivot so the quads sit inside the rect.
	/// </summary>
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		if (!DatesValid)
		{
			return;
		}
		// Resetting state here keeps marks from an earlier pass out of the new label set.
		_addedInitialMajor = false;
		MajorPositionsDates.Clear();
		MinorPositionsDates.Clear();
		vh.Clear();
		float width = base.rectTransform.rect.width;
		float height = base.rectTransform.rect.height;
		Vector2 origin = new Vector2(0f, 0f) - base.rectTransform.pivot;
		origin.x *= width;
		origin.y *= height;
		// The minimum spacing between minor marks is the width of the widest label at the finer
		// scale, plus padding.
		float textLength = GetTextLength(_currentTimeScale + 1);
		List<DateTime> allMajorMarks = GetAllMajorMarks(_currentTimeScale);
		if (allMajorMarks.Count > 0)
		{
			DateTime date = allMajorMarks[0];
			float firstPosition = CalculatePosition(date, width);
			// The first mark is already floored, so flooring it again returns the same date and
			// step is zero. The test then reduces to firstPosition < 0, which is true when the
			// first mark lies before the range start. In that case an extra major dated at that
			// mark is pinned at the left edge.
			TimeSpan step = GetNextMajorMark(date, _currentTimeScale, isNext: false) - date;
			if (firstPosition > 2f * CalculatePosition(date.Add(step), width))
			{
				MajorPositionsDates.Add((0f, date));
				AddQuad(vh, origin, new Vector2(0f - _lineWidth / 2f, 0f), new Vector2(0f + _lineWidth / 2f, height), new Vector2(0f, 0f), new Vector2(0f, 1f));
				_addedInitialMajor = true;
			}
		}
		for (int i = 0; i < allMajorMarks.Count; i++)
		{
			float majorPosition = CalculatePosition(allMajorMarks[i], width);
			// Stored as a fraction of ContentRect's width, while the quad uses this graphic's own
			// width.
			MajorPositionsDates.Add((majorPosition / ContentRect.rect.width, allMajorMarks[i]));
			AddQuad(vh, origin, new Vector2(majorPosition - _lineWidth / 2f, 0f), new Vector2(majorPosition + _lineWidth / 2f, height), new Vector2((majorPosition - _lineWidth / 2f) / width, 0f), new Vector2((majorPosition + _lineWidth / 2f) / width, 1f));
			// The last mark has no following mark, so no minor marks are placed after it.
			if (i + 1 >= allMajorMarks.Count)
			{
				continue;
			}
			float majorSpacing = CalculatePosition(allMajorMarks[i + 1], width) - majorPosition;
			// j starts at 1 because j = 0 would sit on the major mark. minorCount parts therefore
			// give minorCount - 1 minor marks.
			int minorCount = CalculateMinorMarksCount(majorSpacing, _currentTimeScale, textLength);
			for (int j = 1; j < minorCount; j++)
			{
				DateTime minorDate = AddMinorDate(allMajorMarks[i], j, minorCount);
				float minorPosition = CalculatePosition(minorDate, width);
				// Minor marks outside 0..width are skipped; major quads are added without this
				// check.
				if (!(minorPosition >= width) && !(minorPosition < 0f))
				{
					MinorPositionsDates.Add((minorPosition / ContentRect.rect.width, minorDate));
					// Minor ticks are a fixed 15 units tall and use the lower half of the v range.
					AddQuad(vh, origin, new Vector2(minorPosition - _lineWidth / 2f, 0f), new Vector2(minorPosition + _lineWidth / 2f, 15f), new Vector2((minorPosition - _lineWidth / 2f) / width, 0f), new Vector2((minorPosition + _lineWidth / 2f) / width, 0.5f));
				}
			}
		}
		// Labels are built outside mesh population by handing UpdateLabels to DelayCall.AddUnique.
		DelayCall.AddUnique(UpdateLabels);
	}

	/// <summary>
	/// Maps time to x linearly. A date halfway through the period gives 0.5 * width, and dates
	/// before the start give negative values.
	/// </summary>
	private float CalculatePosition(DateTime date, float width)
	{
		return (float)(date - _timelineDateRange.StartDateTime).Ticks / (float)TotalDuration.Ticks * width;
	}

	/// <summary>
	/// Starts at the start date floored to the scale unit and keeps adding marks until one passes
	/// the finish, so the last mark lies after FinishDateTime. For example, Months for 15 Jan to 20
	/// Mar yields 1 Jan, 1 Feb, 1 Mar and 1 Apr.
	/// </summary>
	private List<DateTime> GetAllMajorMarks(TimeScale timeScale)
	{
		List<DateTime> list = new List<DateTime>();
		DateTime nextMajorMark = GetNextMajorMark(_timelineDateRange.StartDateTime, timeScale, isNext: false);
		list.Add(nextMajorMark);
		while (nextMajorMark <= _timelineDateRange.FinishDateTime)
		{
			nextMajorMark = GetNextMajorMark(nextMajorMark, timeScale);
			list.Add(nextMajorMark);
		}
		return list;
	}

	/// <summary>
	/// With isNext false this floors date to the start of its unit; with true it returns the next
	/// unit boundary. For example, Hours turns 14:37:20 into 14:00 or 15:00.
	/// </summary>
	private DateTime GetNextMajorMark(DateTime date, TimeScale timeScale, bool isNext = true)
	{
		int offset = (isNext ? 1 : 0);
		return timeScale switch
		{
			TimeScale.Years => new DateTime(date.Year, 1, 1).AddYears(offset), 
			TimeScale.Months => new DateTime(date.Year, date.Month, 1).AddMonths(offset), 
			TimeScale.Days => new DateTime(date.Year, date.Month, date.Day).AddDays(offset), 
			TimeScale.Hours => new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0).AddHours(offset), 
			TimeScale.Minutes => new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0).AddMinutes(offset), 
			TimeScale.Seconds => new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second).AddSeconds(offset), 
			_ => throw new ArgumentOutOfRangeException("timeScale", timeScale, null), 
		};
	}

	/// <summary>
	/// fitCount is how many label widths fit between two majors, snapped down to a fixed set of
	/// counts for the scale. For example, Years with 200 units of spacing and a 30-unit minimum
	/// gives fitCount 6, so 6 parts and a mark every 2 months.
	/// </summary>
	private int CalculateMinorMarksCount(float majorSpacing, TimeScale timeScale, float minSpacing)
	{
		int fitCount = Mathf.FloorToInt(majorSpacing / minSpacing);
		return timeScale switch
		{
			TimeScale.Years => (fitCount >= 12) ? 12 : ((fitCount >= 6) ? 6 : ((fitCount >= 2) ? 2 : 1)), 
			TimeScale.Months => (fitCount >= 31) ? 31 : ((fitCount >= 15) ? 15 : ((fitCount >= 7) ? 7 : Mathf.Clamp(fitCount, 1, 4))), 
			TimeScale.Days => (fitCount >= 24) ? 24 : ((fitCount >= 12) ? 12 : ((fitCount >= 6) ? 6 : ((fitCount >= 4) ? 4 : Mathf.Clamp(fitCount, 1, 2)))), 
			TimeScale.Hours => (fitCount >= 12) ? 12 : ((fitCount >= 6) ? 6 : ((fitCount >= 4) ? 4 : Mathf.Clamp(fitCount, 1, 2))), 
			TimeScale.Minutes => (fitCount >= 30) ? 30 : Mathf.Clamp(fitCount, 1, 12), 
			TimeScale.Seconds => Mathf.Clamp(fitCount, 1, 12), 
			_ => 1, 
		};
	}

	/// <summary>
	/// Splits one major interval into minorMarksCount equal parts and returns the date of part
	/// number count. Years uses whole months. Months uses the real length of the major's month, so
	/// 30 days over 15 parts gives a mark every 2 days.
	/// </summary>
	private DateTime AddMinorDate(DateTime majorDate, int count, int minorMarksCount)
	{
		return _currentTimeScale switch
		{
			TimeScale.Years => majorDate.AddMonths(12 / minorMarksCount * count), 
			TimeScale.Months => majorDate.AddDays((double)DateTime.DaysInMonth(majorDate.Year, majorDate.Month) / (double)minorMarksCount * (double)count), 
			TimeScale.Days => majorDate.AddHours(24.0 / minorMarksCount * count), 
			TimeScale.Hours => majorDate.AddMinutes(60.0 / minorMarksCount * count), 
			TimeScale.Minutes => majorDate.AddSeconds(60.0 / minorMarksCount * count), 
			TimeScale.Seconds => majorDate.AddMilliseconds(1000.0 / minorMarksCount * count), 
			_ => throw new ArgumentOutOfRangeException("_currentTimeScale", _currentTimeScale, null), 
		};
	}

	/// <summary>
	/// Measures sample text for the scale by writing it into TemplateLabel, which overwrites the
	/// template's text, then adds 8 units of padding.
	/// </summary>
	private float GetTextLength(TimeScale scale)
	{
		string text = "";
		switch (scale)
		{
		case TimeScale.Months:
			text = "Dec.";
			break;
		case TimeScale.Days:
			text = "Mon 31";
			break;
		case TimeScale.Hours:
			text = "23:00";
			break;
		case TimeScale.Minutes:
			text = "00:59";
			break;
		case TimeScale.Seconds:
			text = "00:59";
			break;
		}
		TemplateLabel.SetText(text);
		return TemplateLabel.preferredWidth + 8f;
	}

	private string GetLabelText(TimeScale scale, DateTime dateTime)
	{
		return scale switch
		{
			TimeScale.Years => $"{dateTime:yyyy}", 
			TimeScale.Months => $"{dateTime:MMM}", 
			TimeScale.Days => $"{dateTime:ddd dd}", 
			TimeScale.Hours => $"{dateTime:HH:00}", 
			TimeScale.Minutes => $"{dateTime:mm}", 
			TimeScale.Seconds => $"{dateTime::ss}", 
			_ => string.Empty, 
		};
	}

	/// <summary>
	/// Scratch buffers shared by all instances and refilled on every AddQuad call.
	/// </summary>
	private static readonly Vector2[] Vertices = new Vector2[4];

	private static readonly Vector2[] UVs = new Vector2[4];

	/// <summary>
	/// Adds a rectangle from x corner1.x to corner2.x and y 0 to corner2.y, offset by bottomLeft;
	/// corner1.y is not read. The bottom vertices get v 0 and the top ones take the v of uv1 and
	/// uv2.
	/// </summary>
	private void AddQuad(VertexHelper vh, Vector2 bottomLeft, Vector2 corner1, Vector2 corner2, Vector2 uv1, Vector2 uv2)
	{
		int currentVertCount = vh.currentVertCount;
		Vertices[0] = new Vector2(bottomLeft.x + corner1.x, bottomLeft.y);
		Vertices[1] = new Vector2(bottomLeft.x + corner1.x, bottomLeft.y + corner2.y);
		Vertices[2] = new Vector2(bottomLeft.x + corner2.x, bottomLeft.y + corner2.y);
		Vertices[3] = new Vector2(bottomLeft.x + corner2.x, bottomLeft.y);
		UVs[0] = new Vector2(uv1.x, 0f);
		UVs[1] = uv1;
		UVs[2] = uv2;
		UVs[3] = new Vector2(uv2.x, 0f);
		UIVertex vertex = new UIVertex { color = color };
		Vector2[] vertices = Vertices;
		for (int i = 0; i < vertices.Length; i++)
		{
			vertex.position = vertices[i];
			vertex.uv0 = UVs[i];
			vh.AddVert(vertex);
		}
		// Two triangles over the four new vertices, indexed from the vertex count taken before
		// they were added so earlier quads stay intact.
		vh.AddTriangle(currentVertCount, currentVertCount + 1, currentVertCount + 2);
		vh.AddTriangle(currentVertCount, currentVertCount + 2, currentVertCount + 3);
	}
}
