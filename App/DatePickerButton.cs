/*
 * Opens a calendar popup when the button is clicked and writes the picked day back to the
 * timeline's current date.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DatePickerButton : MonoBehaviour
{
    [Inject] public readonly IProjectTimeline ProjectTimeline;
    [field: SerializeField] public Button Button { get; private set; }

    protected virtual void Awake()
    {
        Button.onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        var calendarView = IPopupFactory<ICalendarView>.Create();
        ShowCalendar(calendarView, null, ProjectTimeline.CurrentDateTime, date =>
        {
            // Keeps only the calendar day of the selection and sets the time to 08:00.
            ProjectTimeline.CurrentDateTime.Value = date.Date.AddHours(8);
        });
    }

    private void ShowCalendar(ICalendarView calendarView, string title, DateTime startDate, Action<DateTime> onDateSelected)
    {
        // The popup has no title and is limited to the project's start and finish dates.
        calendarView.Set(title, startDate,onDateSelected,ProjectTimeline.ProjectDateRange.Value.StartDateTime, ProjectTimeline.ProjectDateRange.Value.FinishDateTime);
    }
}
