/*
 * Shared dashboard state: flags for whether the overlay can show, is shown and can be dragged,
 * lists of all items and active items, and named items for cost, labour, dates, task and time.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IDashboardData
{
	event System.Action<float, float> OnParentViewToOverlay;
	event System.Action OnResetViewTransform;

	EventfulValue<bool> CanShowOverlay { get; }
	EventfulValue<bool> ShowOverlay { get; }
	EventfulValue<bool> CanDragOverlay { get; }

	EventfulList<DashboardItem> AllItems { get; }
	EventfulList<DashboardItem> ActiveItems { get; }

	/// <summary>
	/// Fixed items, each of which may appear in AllItems and ActiveItems.
	/// </summary>
	DashboardItem FilterCost { get; }
	DashboardItem FilterLabour { get; }
	DashboardItem FilterVirtualCost { get; }
	DashboardItem FilterVirtualLabour { get; }
	DashboardItem LongDate { get; }
	DashboardItem ShortDate { get; }
	DashboardItem TaskCost { get; }
	DashboardItem TaskLabourHours { get; }
	DashboardItem TaskName { get; }
	DashboardItem TaskVirtualCost { get; }
	DashboardItem TaskVirtualLabour { get; }
	DashboardItem Time { get; }

	/// <summary>
	/// Each of these methods pairs with the event of the same name, so any holder can request
	/// overlay parenting at a size or a reset of the view transform.
	/// </summary>
	void ParentViewToOverlay(float width, float height);
	void ResetViewTransform();
}
