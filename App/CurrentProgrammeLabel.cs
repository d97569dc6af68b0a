/*
 * Shows the current programme's name in an input field and refreshes it whenever the current
 * programme or the programme state changes. Both subscriptions are made on enable and removed on
 * disable. Each enable also refreshes the field at once, so it is correct as soon as it appears.
 */
using TMPro;
using UnityEngine;
using Zenject;

public class CurrentProgrammeLabel : MonoBehaviour
{
    [Inject]
    public readonly IProgrammeTasks ProgrammeTasks;
    [Inject]
    public readonly ProgrammeStateBlockerData BlockerData;

    [field: SerializeField]
    public TMP_InputField InputLabel
    {
        get;
        private set;
    }

    protected virtual void OnEnable()
    {
        if (ProgrammeTasks == null)
        {
            return;
        }

        ProgrammeTasks.CurrentProgramme.OnValueChanged += OnProgrammeChanged;
        BlockerData.ProgrammeState.OnValueChanged += OnProgrammeChanged;
        OnProgrammeChanged();
    }

    protected virtual void OnDisable()
    {
        if (ProgrammeTasks == null)
        {
            return;
        }

        ProgrammeTasks.CurrentProgramme.OnValueChanged -= OnProgrammeChanged;
        BlockerData.ProgrammeState.OnValueChanged -= OnProgrammeChanged;
    }

    private void OnProgrammeChanged()
    {
        if (InputLabel != null)
        {
            // With no programme, the state picks the fallback text: Loading gives "Loading
            // Programme...", and any other state gives "No Programme".
            InputLabel.text = ProgrammeTasks.CurrentProgramme.Value == null ? BlockerData.ProgrammeState.Value == ProgrammeState.Loading ? "Loading Programme..." : "No Programme" : ProgrammeTasks.CurrentProgramme.Value.Name;
        }
    }
}
