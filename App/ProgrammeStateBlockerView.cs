/*
 * Shows a blocking overlay until a programme is loaded. While the state is None it shows a message
 * with create and load buttons; while Loading it shows a loader; once Loaded it hides entirely.
 * ProgrammeStateBlockerData is the shared injected link between the view and the rest of the app.
 * The buttons raise its events, and whichever code owns loading sets its ProgrammeState, which the
 * view follows.
 */
using Deets;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ProgrammeStateBlockerData
{
    public event Action OnCreateProgramme;
    public event Action OnLoadProgramme;

    public void CreateProgramme() => OnCreateProgramme?.Invoke();

    public void LoadProgramme() => OnLoadProgramme?.Invoke();

    /// <summary>
    /// The view reads this state but never sets it.
    /// </summary>
    public readonly EventfulValue<ProgrammeState> ProgrammeState = new EventfulValue<ProgrammeState>();
}

public class ProgrammeStateBlockerView : MonoBehaviour
{
    [Inject] public readonly ProgrammeStateBlockerData Data;

    [field: SerializeField] public GameObject RootObject { get; private set; }
    [field: SerializeField] public GameObject LoaderGroup { get; private set; }
    [field: SerializeField] public GameObject MessageGroup { get; private set; }
    [field: SerializeField] public Button CreateButton { get; private set; }
    [field: SerializeField] public Button LoadButton { get; private set; }

    private void Awake()
    {
        CreateButton.onClick.AddListener(Data.CreateProgramme);
        LoadButton.onClick.AddListener(Data.LoadProgramme);

        // Applies the current state at once, then follows every change until OnDestroy
        // unsubscribes.
        Data.ProgrammeState.InvokeAndRegisterOnValueChangedTo(OnProgrammeStateChanged);

        // Both buttons are gated on the Programme feature.
        FeatureEnforcer.Enforce(Features.Programme, CreateButton);
        FeatureEnforcer.Enforce(Features.Programme, LoadButton);
    }

    private void OnDestroy()
    {
        Data.ProgrammeState.OnValueChangedTo -= OnProgrammeStateChanged;
    }

    private void OnProgrammeStateChanged(ProgrammeState state)
    {
        // For example, Loading shows the root and the loader and hides the message. A state
        // outside these three shows the root with both groups hidden.
        RootObject.SetActive(state != ProgrammeState.Loaded);
        MessageGroup.SetActive(state == ProgrammeState.None);
        LoaderGroup.SetActive(state == ProgrammeState.Loading);
    }
}
