/*
 * A popup factory that pairs ICalendarView with the CalendarView component and adds nothing of its
 * own.
 */
namespace Lorsania
{
	public class CalendarViewFactory : PopupFactory<ICalendarView, CalendarView>
	{

	}
}
