/*
 * A popup calendar for picking either one date or a start and end date, inside optional minimum
 * and maximum bounds. Set prepares single-date mode, while SetRange prepares range mode and enters
 * a phase through SwitchPhase. The month and year buttons move CurrentCalendarDate, clamped to the
 * bounds, and SetCalendar redraws a fixed pool of day cells for that month. The pool is built when
 * the instantiator is injected, and clicking a cell updates the selected date and, in range mode,
 * the start or end. Accept either reports the date, moves from the start phase to the end phase,
 * or reports the period, then hides the popup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Zenject;
using TMPro;

namespace Lorsania
{
	public class CalendarView : MonoBehaviour, ICalendarView
	{
		/// <summary>
		/// The pool is built only on the first assignment, while the backing field is still null;
		/// later assignments swap the instantiator without rebuilding the cells.
		/// </summary>
		[Inject]
		public IInstantiator Instantiator { 
			get => _instantiator; 
			set 
			{
				bool start =_instantiator == null;
				_instantiator = value;

				if(start) InitialiseCalendarItems();
			} 
		}
		[field: SerializeField] public WinDocky.PopupContent PopupContent { get; private set; }

		[field: Header("Texts")]
		[field: SerializeField] public TMP_Text CurrentSelectedDateText { get; private set; }
		[field: SerializeField] public TMP_Text CurrentCalendarYearText { get; private set; }
		[field: SerializeField] public TMP_Text CurrentCalendarMonthText { get; private set; }
		[field: SerializeField] public TMP_Text StartDateText { get; private set; }
		[field: SerializeField] public TMP_Text EndDateText { get; private set; }
		[field: Header("Buttons")]
		[field: SerializeField] public Button PrevYearButton { get; private set; }
		[field: SerializeField] public Button NextYearButton { get; private set; }
		[field: SerializeField] public Button PrevMonthButton { get; private set; }
		[field: SerializeField] public Button NextMonthButton { get; private set; }
		[field: SerializeField] public Button AcceptButton { get; private set; }
		[field: SerializeField] public Button CancelButton { get; private set; }
	
		[field: SerializeField] public ButtonToggle StartDateButton { get; private set; }
		[field: SerializeField] public ButtonToggle EndDateButton { get; private set; }
		[field: Header("Content Roots")]
		[field: SerializeField] public Transform ContentRoot { get; private set; }
		[field: SerializeField] public GameObject NonRangeContentRoot { get; private set; }
		[field: SerializeField] public GameObject RangeContentRoot { get; private set; }
		[field: Header("Templates")]
		[field: SerializeField] public CalendarViewItem CalendarViewItemTemplate { get; private set; }
		public ICalendarViewItem ICalendarViewItemTemplate => CalendarViewItemTemplate;

		/// <summary>
		/// 37 cells cover the worst case: a 31-day month whose first day falls in the last weekday
		/// column needs an offset of 6, and 6 + 31 = 37.
		/// </summary>
		public ICalendarViewItem[] CalendarItemPool { get; private set; } = new ICalendarViewItem[37];

		public DateTime? CalendarMinDate { get; private set; }
		public DateTime? CalendarMaxDate { get; private set; }
		
		public DateTime CurrentSelectedDate { get; private set; }
		public DateTime CurrentCalendarDate { get; private set; }

		/// <summary>
		/// NoRange means single-date mode; StartDate or EndDate decide which end a cell click
		/// writes and which bounds SwitchPhase applies.
		/// </summary>
		private ICalendarView.SelectionPhase _currentPhase;

		private DateTime _selectedStart;
		private DateTime _selectedEnd;
		/// <summary>
		/// The bounds passed to SetRange are kept here because SwitchPhase overwrites
		/// CalendarMinDate and CalendarMaxDate with the selected start or end.
		/// </summary>
		private DateTime? _originalMinDate;
		private DateTime? _originalMaxDate;

		private Action<DateTime> _onDateSelected;
		private Action<DateTimePeriod> _onRangeSelected;
		private IInstantiator _instantiator;

		protected virtual void Awake()
		{
			PrevYearButton.onClick.AddListener(DecreaseYear);
			NextYearButton.onClick.AddListener(IncreaseYear);
			PrevMonthButton.onClick.AddListener(DecreaseMonth);
			NextMonthButton.onClick.AddListener(IncreaseMonth);

			StartDateButton.OnClick.AddListener(() => { SwitchPhase(ICalendarView.SelectionPhase.StartDate); });
			EndDateButton.OnClick.AddListener(() => { SwitchPhase(ICalendarView.SelectionPhase.EndDate); });

			AcceptButton.onClick.AddListener(OnAcceptButtonClicked);
			CancelButton.onClick.AddListener(OnCancelButtonClicked);
		}

		/// <summary>
		/// In the StartDate phase, Accept does not close the popup but moves to the EndDate phase.
		/// A range that starts in that phase therefore needs two accepts.
		/// </summary>
		void OnAcceptButtonClicked()
		{
			if(_currentPhase == ICalendarView.SelectionPhase.NoRange)
			{
				_onDateSelected?.Invoke(CurrentSelectedDate);
				((IPopup)this).Hide();
				
				return;
			}

			if(_currentPhase == ICalendarView.SelectionPhase.StartDate)
			{
				SwitchPhase(ICalendarView.SelectionPhase.EndDate);
				return;
			}

			_onRangeSelected?.Invoke(new DateTimePeriod(_selectedStart, _selectedEnd));
			((IPopup)this).Hide();
		}

		void OnCancelButtonClicked()
		{
			((IPopup)this).Hide();
		}

		void IncreaseYear()
		{
			AddOrRemoveMonths(12);
		}

		void DecreaseYear()
		{
			AddOrRemoveMonths(-12);
		}

		void IncreaseMonth()
		{
			AddOrRemoveMonths(1);
		}

		void DecreaseMonth()
		{
			AddOrRemoveMonths(-1);
		}

		/// <summary>
		/// DateTime.AddMonths keeps the day where it can, so Jan 31 plus one month gives the last
		/// day of February. The result is then clamped: with a maximum of March 10, moving from Feb
		/// 20 by +1 gives March 20, which becomes March 10.
		/// </summary>
		void AddOrRemoveMonths(int months)
		{
			var clamped = ClampDateMinMax(CurrentCalendarDate.AddMonths(months));
			SetCurrentCalendarDate(clamped);
		}

		/// <summary>
		/// In the start phase the bounds run from the original minimum to the chosen end, and in
		/// the end phase from the chosen start to the original maximum. This keeps the start from
		/// passing the end and the end from falling before the start. The view then jumps to the
		/// month of the selected date.
		/// </summary>
		void SwitchPhase(ICalendarView.SelectionPhase phase)
		{
			_currentPhase = phase;

			if(phase == ICalendarView.SelectionPhase.StartDate)
			{
				CalendarMinDate = _originalMinDate;
				CalendarMaxDate = _selectedEnd;

				CurrentSelectedDate = _selectedStart;
			}
			else
			{
				CalendarMinDate = _selectedStart;
				CalendarMaxDate = _originalMaxDate;

				CurrentSelectedDate = _selectedEnd;
			}

			// The initial dates given to SetRange are not checked against the bounds, so clamping
			// here keeps the highlighted date inside them. _selectedStart and _selectedEnd
			// themselves are left unchanged.
			CurrentSelectedDate = ClampDateMinMax(CurrentSelectedDate);

			CurrentSelectedDateText.text = CurrentSelectedDate.ToString("dd/MM/yyyy");

			StartDateButton.IsOn = phase == ICalendarView.SelectionPhase.StartDate;
			EndDateButton.IsOn = phase == ICalendarView.SelectionPhase.EndDate;

			SetCurrentCalendarDate(CurrentSelectedDate);
		}

		/// <summary>
		/// Null bounds become DateTime.MinValue or MaxValue, so later clamping always has values.
		/// CurrentSelectedDate keeps startDate as given, and only the month that is displayed is
		/// clamped.
		/// </summary>
		public void Set(string header, DateTime startDate, Action<DateTime> onDateSelectedCallback, DateTime? calendarMin = default, DateTime? calendarMax = default)
		{
			_currentPhase = ICalendarView.SelectionPhase.NoRange;

			_onDateSelected = onDateSelectedCallback;

			NonRangeContentRoot.SetActive(true);
			RangeContentRoot.SetActive(false);

			CalendarMinDate = calendarMin ?? DateTime.MinValue;
			CalendarMaxDate = calendarMax ?? DateTime.MaxValue;

			CurrentSelectedDate = startDate;
			CurrentSelectedDateText.text = CurrentSelectedDate.ToString("dd/MM/yyyy");

			PopupContent.SetTitle(header.IsNullOrEmpty() ? "Select a Date" : header);

			var clampedDate = ClampDateMinMax(startDate);
			SetCurrentCalendarDate(clampedDate);
		}

		/// <summary>
		/// Throws ArgumentException for NoRange, because range mode needs a phase that says which
		/// end to edit.
		/// </summary>
		public void SetRange(string header, DateTime initialStart, DateTime initialEnd, Action<DateTimePeriod> onRangeSelected, ICalendarView.SelectionPhase selectionPhase = ICalendarView.SelectionPhase.StartDate, DateTime? calendarMin = default, DateTime? calendarMax = default)
		{
			if(selectionPhase == ICalendarView.SelectionPhase.NoRange)
			{
				throw new ArgumentException("Selection phase cannot be NoRange when setting a range.");
			}

			_originalMinDate = calendarMin ?? DateTime.MinValue;
			_originalMaxDate = calendarMax ?? DateTime.MaxValue;

			_onRangeSelected = onRangeSelected;

			NonRangeContentRoot.SetActive(false);
			RangeContentRoot.SetActive(true);

			// These raw values last only until SwitchPhase at the end of the method, which
			// replaces both.
			CalendarMinDate = calendarMin;
			CalendarMaxDate = calendarMax;

			_selectedStart = initialStart;
			_selectedEnd = initialEnd;

			StartDateText.text = _selectedStart.ToString("dd/MM/yyyy");
			EndDateText.text = _selectedEnd.ToString("dd/MM/yyyy");

			PopupContent.SetTitle(header.IsNullOrEmpty() ? "Select Date Range" : header);

			SwitchPhase(selectionPhase);
		}

		/// <summary>
		/// The maximum is checked first. If the maximum is earlier than the minimum, a date above
		/// the maximum returns the maximum without any check against the minimum.
		/// </summary>
		DateTime ClampDateMinMax(DateTime date)
		{
			if(CalendarMaxDate.HasValue && date > CalendarMaxDate.Value)
			{
				date = CalendarMaxDate.Value;
			} 
			else if (CalendarMinDate.HasValue && date < CalendarMinDate.Value )
			{
				date = CalendarMinDate.Value;
			}

			return date;
		}
		
		/// <summary>
		/// Each cell's click handler sets the selected date and writes it to the start or end
		/// according to the phase. It then redraws with SetCalendar directly, so
		/// CurrentCalendarDate and the month and year texts stay as they are. The phase bounds
		/// change only on the next SwitchPhase.
		/// </summary>
		void InitialiseCalendarItems()
		{
			for (int i = 0; i < CalendarItemPool.Length; i++)
			{
				CalendarItemPool[i] = Instantiator.Instantiate<ICalendarViewItem>(ICalendarViewItemTemplate, ContentRoot);
				CalendarItemPool[i].OnClick += (ICalendarViewItem item) =>
				{
					var date = item.Date;
					CurrentSelectedDate = date;
					CurrentSelectedDateText.text = date.ToString("dd/MM/yyyy");
				
					if(_currentPhase == ICalendarView.SelectionPhase.StartDate)
					{
						_selectedStart = date;
						StartDateText.text = _selectedStart.ToString("dd/MM/yyyy");
					} 
					else if(_currentPhase == ICalendarView.SelectionPhase.EndDate)
					{
						_selectedEnd = date;
						EndDateText.text = _selectedEnd.ToString("dd/MM/yyyy");
					}

					SetCalendar(CurrentSelectedDate);
				};
			}
		}

		/// <summary>
		/// "MMMM" gives the full month name in the current culture.
		/// </summary>
		void SetCurrentCalendarDate(DateTime date)
		{
			CurrentCalendarDate = date;
			CurrentCalendarYearText.text = string.Format("{0:yyyy}", CurrentCalendarDate);
			CurrentCalendarMonthText.text = string.Format("{0:MMMM}", CurrentCalendarDate);

			SetCalendar(CurrentCalendarDate);
		}

		/// <summary>
		/// Cell i shows startOfMonth + (i - startDayOfWeek), and DayOfWeek numbers Sunday as 0, so
		/// the grid starts on Sunday. For a 30-day month that starts on a Wednesday (3), cells 0 to
		/// 2 are hidden, cell 3 is day 1, days fill cells 3 to 32, and cells 33 to 36 are hidden.
		/// </summary>
		void SetCalendar(DateTime date)
		{
			//Get Datetime for current month before conversion back to startOfMonth
			DateTime startOfMonth = new DateTime(date.Year, date.Month, 1);

			int startDayOfWeek = (int)startOfMonth.DayOfWeek;
			int daysInMonth = DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month);

			//Enable the previous buttons if it is possible to display a month in the past
			var prevMonthDate = startOfMonth.AddMonths(-1);
			var lastDayPrevMonth = prevMonthDate.AddMonths(1).AddDays(-1);

			// The previous month can be shown when any of its days lies within the bounds: its
			// last day is not before the minimum and its first day is not after the maximum. The
			// year buttons share this month-based check, and AddOrRemoveMonths then clamps a
			// 12-month step back into range.
			bool allowedPrevMonth = (!CalendarMinDate.HasValue || lastDayPrevMonth >= CalendarMinDate.Value.Date) && (!CalendarMaxDate.HasValue || prevMonthDate <= CalendarMaxDate.Value.Date);
			PrevYearButton.SetInteractable(allowedPrevMonth);
			PrevMonthButton.SetInteractable(allowedPrevMonth);

			//Enable the next buttons if it is possible to display a month in the forseeable future
			var nextMonthDate = startOfMonth.AddMonths(1);
			var lastDayNextMonth = nextMonthDate.AddMonths(1).AddDays(-1);
			bool allowedNextMonth = (!CalendarMinDate.HasValue || lastDayNextMonth >= CalendarMinDate.Value.Date) && (!CalendarMaxDate.HasValue || nextMonthDate <= CalendarMaxDate.Value.Date); 
			
			NextYearButton.SetInteractable(allowedNextMonth);
			NextMonthButton.SetInteractable(allowedNextMonth);

			for (int i = 0; i < CalendarItemPool.Length; i++)
			{
				// Deselect first clears both the toggle and the border, because the cell may have
				// shown another day before.
				CalendarItemPool[i].Deselect();

				var dayDate = startOfMonth.AddDays(i - startDayOfWeek);

				// Days outside the month or outside the bounds are hidden. Comparisons use .Date,
				// so the time of day does not matter.
				bool shouldHide = i < startDayOfWeek || i >= daysInMonth + startDayOfWeek;
				shouldHide |= CalendarMaxDate.HasValue && dayDate.Date > CalendarMaxDate.Value.Date;
				shouldHide |= CalendarMinDate.HasValue && dayDate.Date < CalendarMinDate.Value.Date;

				CalendarItemPool[i].SetItemActive(!shouldHide);

				if(!shouldHide)
				{
					CalendarItemPool[i].SetDate(dayDate);

					// In range mode the opposite end of the range gets the border: the start is
					// marked while the end is being chosen, and the end is marked while the start
					// is being chosen.
					if(_currentPhase != ICalendarView.SelectionPhase.NoRange)
					{
						if(dayDate.Date == _selectedStart.Date && _currentPhase == ICalendarView.SelectionPhase.EndDate)
						{
							CalendarItemPool[i].SetSubSelected();
						}
						else if(dayDate.Date == _selectedEnd.Date && _currentPhase == ICalendarView.SelectionPhase.StartDate)
						{
							CalendarItemPool[i].SetSubSelected();
						}
					}
					
					if(dayDate.Date == CurrentSelectedDate.Date)
					{
						CalendarItemPool[i].Select();
					}
				}
			}
		}
	}
}
