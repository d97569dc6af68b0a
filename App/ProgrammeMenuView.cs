/*
 * Holds the six programme menu buttons, turns their clicks into parameterless events, and switches
 * between layouts. With no programme, only create and load are shown. A created programme shows
 * remove, export and import, and a loaded one also shows refresh. HideAllButtons hides every
 * button. On Awake each button is also passed to FeatureEnforcer under the Programme feature.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgrammeMenuView : MonoBehaviour, IProgrammeMenuView
{
    [field: Header("Buttons")]
    [field: SerializeField]
    public Button CreateProgrammeButton { get; private set; }
    [field: SerializeField]
    public Button LoadProgrammeButton { get; private set; }
    [field: SerializeField]
    public Button RemoveProgrammeButton { get; private set; }
    [field: SerializeField]
    public Button RefreshProgrammeButton { get; private set; }
    [field: SerializeField]
    public Button ExportProgrammeButton { get; private set; }
    [field: SerializeField]
    public Button ImportProgrammeButton { get; private set; }

    private Feature Feature => Features.Programme;

    /// <summary>
    /// Each event starts with an empty handler, so Invoke never meets a null delegate even when
    /// nothing has subscribed.
    /// </summary>
    public event Action OnCreateProgramme = () => { };
    public event Action OnLoadProgramme = () => { };
    public event Action OnRemoveProgramme = () => { };
    public event Action OnRefreshProgramme = () => { };
    public event Action OnExportProgramme = () => { };
    public event Action OnImportProgramme = () => { };

    #region MONO

    private void Awake()
    {
        // The lambdas read the event when the click happens, so handlers added after Awake still
        // fire.
        CreateProgrammeButton.onClick.AddListener(() => this.OnCreateProgramme.Invoke());
        LoadProgrammeButton.onClick.AddListener(() => this.OnLoadProgramme.Invoke());
        RemoveProgrammeButton.onClick.AddListener(() => this.OnRemoveProgramme.Invoke());
        RefreshProgrammeButton.onClick.AddListener(() => this.OnRefreshProgramme.Invoke());
        ExportProgrammeButton.onClick.AddListener(() => this.OnExportProgramme.Invoke());
        ImportProgrammeButton.onClick.AddListener(() => this.OnImportProgramme.Invoke());

        // Enforcement runs only after every click listener has been attached.
        FeatureEnforcer.Enforce(this.Feature, this.CreateProgrammeButton);
        FeatureEnforcer.Enforce(this.Feature, this.LoadProgrammeButton);
        FeatureEnforcer.Enforce(this.Feature, this.RemoveProgrammeButton);
        FeatureEnforcer.Enforce(this.Feature, this.RefreshProgrammeButton);
        FeatureEnforcer.Enforce(this.Feature, this.ExportProgrammeButton);
        FeatureEnforcer.Enforce(this.Feature, this.ImportProgrammeButton);
    }

    #endregion

    #region INTERFACE METHODS

    public void HideAllButtons()
    {
        ToggleNoProgrammeButtons(false);
        ToggleActionButtons(false);

        this.RefreshProgrammeButton.gameObject.SetActive(false);
    }
    /// <summary>
    /// This is the no-programme layout, and it is also what a removal returns to.
    /// </summary>
    public void Clear()
    {
        ToggleNoProgrammeButtons(true);
        ToggleActionButtons(false);

        this.RefreshProgrammeButton.gameObject.SetActive(false);
    }
    /// <summary>
    /// Refresh is the only button that separates the loaded layout from the created one.
    /// </summary>
    public void SetLoadedItems()
    {
        this.SetCreatedButtonsActive();

        this.RefreshProgrammeButton.gameObject.SetActive(true);
    }

    #endregion

    #region OTHER METHODS

    /// <summary>
    /// Refresh is left as it was, so calling this after SetLoadedItems keeps refresh visible.
    /// </summary>
    public void SetCreatedButtonsActive()
    {
        ToggleNoProgrammeButtons(false);
        ToggleActionButtons(true);
    }
    private void ToggleNoProgrammeButtons(bool isActive)
    {
        this.CreateProgrammeButton.gameObject.SetActive(isActive);
        this.LoadProgrammeButton.gameObject.SetActive(isActive);
    }
    /// <summary>
    /// Refresh is not in this group, so callers set it on its own.
    /// </summary>
    private void ToggleActionButtons(bool isActive)
    {
        this.RemoveProgrammeButton.gameObject.SetActive(isActive);

        this.ExportProgrammeButton.gameObject.SetActive(isActive);
        this.ImportProgrammeButton.gameObject.SetActive(isActive);
    }

    #endregion
}
