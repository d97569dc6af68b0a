/*
 * Binds the search field and the focus and solo toggles to the shared timeline filter, and shows
 * the timeline sync toggle just while a programme exists. Awake checks for a current programme
 * once, then follows programme creation and removal events to keep the toggle's visibility up to
 * date. OnDestroy undoes each binding and subscription that Awake made.
 */
using TMPro;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

public class StreamTimelineFilterView : MonoBehaviour
{
    [Inject] public readonly IStreamTimelineFilter StreamTimelineFilter;
    [Inject] public readonly IProgrammeController ProgrammeController;
    [Inject] public readonly VALVIDEX.Controller.IProgrammeDataController ProgrammeDataController;

    [field: SerializeField]
    public TMP_InputField SearchInput { get; private set; }

    [field: SerializeField]
    public Toggle FocusToggle { get; private set; }

    [field: SerializeField]
    public Toggle SoloToggle { get; private set; }

    [field: SerializeField]
    public Toggle TimelineSyncToggle { get; private set; }

    protected virtual void Awake()
    {
        // Each control bound here has a matching UnBind in OnDestroy, so a new binding needs its
        // own UnBind there too.
        SearchInput.Bind(StreamTimelineFilter.SearchFilter);
        FocusToggle.Bind(StreamTimelineFilter.FocusMode);
        SoloToggle.Bind(StreamTimelineFilter.SoloMode);

        ProgrammeController.OnProgrammeCreated += OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved += OnProgrammeRemoved;

        // Sets the starting state from the current programme, because the two events only report
        // changes that happen after subscribing.
        TimelineSyncToggle.gameObject.SetActive(ProgrammeDataController.CurrentProgramme != null);
    }

    protected virtual void OnDestroy()
    {
        SearchInput.UnBind(StreamTimelineFilter.SearchFilter);
        FocusToggle.UnBind(StreamTimelineFilter.FocusMode);
        SoloToggle.UnBind(StreamTimelineFilter.SoloMode);

        ProgrammeController.OnProgrammeCreated -= OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved -= OnProgrammeRemoved;
    }

    private void OnProgrammeCreated(VALVIDEX.Controller.Programme a)
    {
        TimelineSyncToggle.gameObject.SetActive(true);
    }

    /// <summary>
    /// The bool argument is ignored, so any removal hides the toggle.
    /// </summary>
    private void OnProgrammeRemoved(VALVIDEX.Controller.Programme a, bool __)
    {
        TimelineSyncToggle.gameObject.SetActive(false);
    }
}
