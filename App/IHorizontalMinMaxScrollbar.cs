/*
 * A horizontal range scrollbar with min and max handles that reports clicks and exposes normalised
 * bounds.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public interface IHorizontalMinMaxScrollbar
{
	event Action<PointerEventData> OnBarClick;
	event Action<PointerEventData> OnMinHandleClick;
	event Action<PointerEventData> OnMaxHandleClick;

	IReadOnlyEventfulValue<Range<double>> NormalizedBounds { get; }

	/// <summary>
	/// Sets the minimum gap between the two handles.
	/// </summary>
	double MinHandleSeparation { get; set; }

	/// <summary>
	/// Moves to target bounds, either smoothly or directly.
	/// </summary>
	void SetTargetBounds(Range<double> bounds, bool smoothly);
	void FocusTargetBounds(Range<double> bounds);
}
