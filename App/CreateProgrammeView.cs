/*
 * Runs a popup form that collects a programme name, a task count and a start and end date, checks
 * them, and hands them to a stored callback. Awake wires the listeners: the name and task fields
 * are checked when editing ends, and the dates come from calendar popups. Every check goes through
 * CheckErrorList, which shows or hides one error image and keeps the _errorImages list in step,
 * and Accept goes ahead only when that list is empty. OnEnable clears the fields and hides the
 * error images each time the popup is shown. The Value setter fills the form and stores the
 * callback that Accept invokes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using WinDocky;
using Zenject;

/// <summary>
/// Defines the <see cref="CreateProgrammeView" />.
/// </summary>
public class CreateProgrammeView : MonoBehaviour, ICreateProgrammeView
{
    /// <summary>
    /// Set to a new calendar popup each time a picker opens, so it refers only to the latest one.
    /// </summary>
    private ICalendarView _calendarView;
    /// <summary>
    /// Null until a date is picked or Value is set; OnEnable sets both dates back to null.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;

    /// <summary>
    /// Gets name, start, end and task count once Accept passes every check; it is set only by the
    /// Value setter, and OnEnable leaves it in place.
    /// </summary>
    private Action<string, DateTime, DateTime, int> _onCreateProgramme;

    /// <summary>
    /// Error images now shown; CheckErrorList adds each image at most once, so an empty list means
    /// every checked field passed.
    /// </summary>
    private List<GameObject> _errorImages;

    /// <summary>
    /// Titles passed to the calendar popup for the start and end pickers.
    /// </summary>
    public const string StartDate = "Start Date";
    public const string EndDate = "End Date";

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: Header("Texts")]
    [field: SerializeField]
    public TMP_InputField StartDateText { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public TMP_InputField EndDateText { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: Header("Inputs")]
    [field: SerializeField]
    public TMP_InputField ProgrammeNameInput { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public TMP_InputField TasksInput { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: Header("Buttons")]
    [field: SerializeField]
    public Button StartDateCalendarButton { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public Button EndDateCalendarButton { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public Button AcceptButton { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public Button CancelButton { get; private set; }

    [field: Header("Error Images")]
    [field: SerializeField]
    public GameObject ProgrammeNameError { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public GameObject TasksError { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public GameObject CalendarStartError { get; private set; }

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public GameObject CalendarEndError { get; private set; }

    private bool IsError
    {
        get
        {
            return _errorImages.Count != 0;
        }
    }

    GameObject IPopup.gameObject => gameObject;

    private bool AreDatesValid()
    {
        // With either date missing this returns true, so only two set dates can fail the order
        // check; missing dates are caught by the HasValue tests at each call site.
        if (_startDate.HasValue && _endDate.HasValue)
        {
            DateTime? start = _startDate;
            DateTime? end = _endDate;
            if (!(start.HasValue & end.HasValue))
            {
                return false;
            }

            // The comparison is strict, so a start equal to the end counts as invalid and both
            // calendar errors show.
            return start.GetValueOrDefault() < end.GetValueOrDefault();
        }

        return true;
    }

    /// <summary>
    /// The getter needs both dates set and task text that int.Parse accepts.
    /// </summary>
    public CreateProgrammeData Value
    {
        get
        {
            return new CreateProgrammeData
            {
                Name = ProgrammeNameInput.text,
                StartDate = _startDate.Value,
                EndDate = _endDate.Value,
                TaskCount = int.Parse(TasksInput.text),
            };
        }
        set
        {
            ProgrammeNameInput.text = value.Name;
            _startDate = value.StartDate;
            _endDate = value.EndDate;
            TasksInput.text = value.TaskCount.ToString();
            _onCreateProgramme = value.OnCreateProgramme;

            StartDateText.text = value.StartDate.ToShortDateString();
            EndDateText.text = value.EndDate.ToShortDateString();
        }
    }

    protected virtual void Awake()
    {
        _errorImages = new List<GameObject>();

        ProgrammeNameInput.onEndEdit.AddListener((programmeName) =>
        {
            CheckErrorList(ProgrammeNameError, string.IsNullOrEmpty(programmeName));
        });

        TasksInput.onEndEdit.AddListener((task) =>
        {
            // The || short-circuits, so int.Parse runs only on text that IsNumberInputValid
            // accepts; "0" then still fails through <= 0.
            CheckErrorList(TasksError, !InputFieldUtility.IsNumberInputValid(task) || int.Parse(task) <= 0);
        });

        StartDateCalendarButton.onClick.AddListener(OnStartDateClicked);
        EndDateCalendarButton.onClick.AddListener(OnEndDateClicked);

        CancelButton.onClick.AddListener(((IPopup)this).Hide);

        // Accept runs every check again because a field that was never edited never fired
        // onEndEdit; only when the error list is empty is the callback invoked and the popup
        // hidden.
        AcceptButton.onClick.AddListener(() =>
        {
            CheckErrorList(ProgrammeNameError, string.IsNullOrEmpty(ProgrammeNameInput.text));

            CheckErrorList(TasksError, !InputFieldUtility.IsNumberInputValid(TasksInput.text) || int.Parse(TasksInput.text) <= 0);

            // AreDatesValid feeds both checks, so a pair in the wrong order marks both calendar
            // errors.
            CheckErrorList(CalendarStartError, !_startDate.HasValue || !AreDatesValid());

            CheckErrorList(CalendarEndError, !_endDate.HasValue || !AreDatesValid());

            if(!IsError)
            {
                _onCreateProgramme.Invoke(ProgrammeNameInput.text, _startDate.Value, _endDate.Value, int.Parse(TasksInput.text));
                ((IPopup)this).Hide();
            }
        });
    }

    /// <summary>
    /// Runs each time the popup is shown, so any earlier input is cleared.
    /// </summary>
    private void OnEnable()
    {
        _endDate = null;
        _startDate = null;

        StartDateText.text = "";
        EndDateText.text = "";

        ProgrammeNameInput.text = "";
        TasksInput.text = "";

        ProgrammeNameError.SetActive(false);
        TasksError.SetActive(false);
        CalendarStartError.SetActive(false);
        CalendarEndError.SetActive(false);
    }

    private void OnStartDateClicked()
    {
        // The picker opens on the current start date, or on now when none is set.
        DateTime date = _startDate ?? DateTime.Now;
        _calendarView = IPopupFactory<ICalendarView>.Create();
        _calendarView.Set(StartDate, date, OnStartDateSelected);
    }

    private void OnStartDateSelected(DateTime date)
    {
        _startDate = date;
        StartDateText.text = $"{this._startDate:d}";

        // Both checks run again because changing one date can make the pair valid or invalid; just
        // after the first start pick the end error shows, since the end is still unset.
        CheckErrorList(CalendarStartError, !_startDate.HasValue || !AreDatesValid());
        CheckErrorList(CalendarEndError, !_endDate.HasValue || !AreDatesValid());

        // Picking a start date opens the end picker at once.
        OnEndDateClicked();
    }

    private void OnEndDateClicked()
    {
        // Seeded with the end date, else the start date, else now, so after a first start pick the
        // end calendar opens on that start.
        DateTime date = _endDate ?? _startDate ?? DateTime.Now;
        _calendarView = IPopupFactory<ICalendarView>.Create();
        _calendarView.Set(EndDate, date, OnEndDateSelected);
    }

    private void OnEndDateSelected(DateTime date)
    {
        _endDate = date;
        EndDateText.text = $"{this._endDate:d}";

        CheckErrorList(CalendarStartError, !_startDate.HasValue || !AreDatesValid());
        CheckErrorList(CalendarEndError, !_endDate.HasValue || !AreDatesValid());
    }

    /// <summary>
    /// Shows the image and lists it when errorCondition holds, and hides and unlists it otherwise;
    /// the Contains tests stop duplicates in the list.
    /// </summary>
    private void CheckErrorList(GameObject image, bool errorCondition)
    {
        image.SetActive(errorCondition);

        if (errorCondition && !_errorImages.Contains(image))
        {
            _errorImages.Add(image);
        }
        else if (!errorCondition && _errorImages.Contains(image))
        {
            _errorImages.Remove(image);
        }
    }
}

/// <summary>
/// Defines the <see cref="CreateProgrammeViewFactory" />.
/// </summary>
public class CreateProgrammeViewFactory : PopupFactory<ICreateProgrammeView, CreateProgrammeView>
{
}
