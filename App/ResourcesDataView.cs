/*
 * Base class for a resource form. Awake fills the dropdowns with fixed option lists and attaches a
 * validator to each text input and combo box. Every validator feeds one shared error counter,
 * which HasError reads. Subclasses fill in the content, IsInteractable locks or unlocks every
 * widget together, and SetComboBox writes a combo value with its suggestion panel closed.
 */
using VALVIDEX.Controller;
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TELSANIA;
using TELSANIA.Resources;
using Zenject;

/// <summary>
/// Has widgets to view resource data.
/// </summary>
public abstract class ResourcesDataView : ResourcesInspectorView, IResourcesDataView
{
    #region Static Members

    public static readonly string[] FuelTypeOptions = new string[]
    {
        "None", "Petrol", "Diesel", "Gas"
    };

    /// <summary>
    /// Built from the ProgrammeResourceGroup enum's names, so the group dropdown follows that
    /// enum's members.
    /// </summary>
    public static readonly string[] GroupOptions = EnumNames<ProgrammeResourceGroup>.Names;

    /// <summary>
    /// Shared by the cost, fuel and production unit-of-time dropdowns;
    /// ResourcesTemplateAdvancedView uses index 0 as its fixed production unit.
    /// </summary>
    public static readonly string[] UnitOfTimeOptions = new string[]
    {
        "None", "Use", "Second", "Minute", "Hour", "Day", "Month"
    };

    #endregion

    #region Fields

    [Inject] public readonly IResourceCache ResourceCache;
    /// <summary>
    /// Number of widgets currently failing validation, changed by both UpdateErrorCount and
    /// CheckError; HasError is accurate only if this starts at zero while every widget is valid.
    /// </summary>
    private int _errorCount;

    #endregion

    #region Properties

    [field: Header("Inputs")]
    [field: SerializeField]
    public ValidatedInputField NameInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField CostRateInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField CostSellRateInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField CostDayRateInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField CostPerUnitOfMeasureInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField FuelBurnRateInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField PlantIdInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField PlantMakeModelInput { get; private set; }

    [field: SerializeField]
    public ValidatedInputField ProductionRateInput { get; private set; }

    [field: Header("Dropdowns")]
    [field: SerializeField]
    public TMP_Dropdown GroupDropdown { get; private set; }

    [field: SerializeField]
    public TMP_Dropdown CostUnitOfTimeDropdown { get; private set; }

    [field: SerializeField]
    public TMP_Dropdown FuelTypeDropdown { get; private set; }

    [field: SerializeField]
    public TMP_Dropdown FuelUnitOfTimeDropdown { get; private set; }

    [field: SerializeField]
    public TMP_Dropdown ProductionUnitOfMeasureDropdown { get; private set; }

    [field: SerializeField]
    public TMP_Dropdown ProductionUnitOfTimeDropdown { get; private set; }

    [field: Header("Combo Dropdowns")]
    [field: SerializeField]
    public AutoCompleteComboBoxVALVIDEX InfoDisiplineComboBox { get; private set; }

    [field: SerializeField]
    public AutoCompleteComboBoxVALVIDEX InfoTypeComboBox { get; private set; }

    [field: Header("Error Images")]
    [field: SerializeField]
    public GameObject DisiplineError { get; private set; }

    [field: SerializeField]
    public GameObject TypeError { get; private set; }

    [field: Header("Thumbnail")]
    [field: SerializeField]
    public Deets.ImageFieldView ImageField { get; private set; }

    /// <summary>
    /// True while at least one text input or combo box is in error.
    /// </summary>
    public bool HasError => _errorCount > 0;

    /// <summary>
    /// The getter reads only NameInput, which matches the other widgets only while every change
    /// goes through the setter; the setter also closes both combo box panels so no suggestion list
    /// stays open on a locked form.
    /// </summary>
    public virtual bool IsInteractable
    {
        get => NameInput.interactable;
        set
        {
            NameInput.interactable = value;

            CostRateInput.interactable = value;
            CostSellRateInput.interactable = value;
            CostDayRateInput.interactable = value;
            CostPerUnitOfMeasureInput.interactable = value;

            FuelBurnRateInput.interactable = value;

            PlantIdInput.interactable = value;
            PlantMakeModelInput.interactable = value;

            ProductionRateInput.interactable = value;

            GroupDropdown.SetInteractable(value);
            CostUnitOfTimeDropdown.SetInteractable(value);

            FuelTypeDropdown.SetInteractable(value);
            FuelUnitOfTimeDropdown.SetInteractable(value);

            ProductionUnitOfMeasureDropdown.SetInteractable(value);
            ProductionUnitOfTimeDropdown.SetInteractable(value);

            InfoDisiplineComboBox.MainInput.SetInteractable(value);
            InfoDisiplineComboBox.DropdownButton.SetInteractable(value);
            InfoDisiplineComboBox.ShowDropdownPanel(false);

            InfoTypeComboBox.MainInput.SetInteractable(value);
            InfoTypeComboBox.DropdownButton.SetInteractable(value);
            InfoTypeComboBox.ShowDropdownPanel(false);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Options are added here, before any subclass fills in values, and each AddEvents call pairs a
    /// validator with UpdateErrorCount. Costs and rates must parse as floats of 0 or more, the
    /// plant id must parse as an int of 0 or more, and the name and make/model must not be blank.
    /// </summary>
    protected virtual void Awake()
    {
        GroupDropdown.AddOptions(GroupOptions);
        CostUnitOfTimeDropdown.AddOptions(UnitOfTimeOptions);

        FuelTypeDropdown.AddOptions(FuelTypeOptions);
        FuelUnitOfTimeDropdown.AddOptions(UnitOfTimeOptions);

        ProductionUnitOfMeasureDropdown.AddOptions(UnitOfMeasureOptions);
        ProductionUnitOfTimeDropdown.AddOptions(UnitOfTimeOptions);

        NameInput.AddEvents(UpdateErrorCount,
                             input => !string.IsNullOrWhiteSpace(input));

        CostRateInput.AddEvents(UpdateErrorCount,
                                 input => input.IsGreaterThanOrEqualToFloat(0f));

        CostSellRateInput.AddEvents(UpdateErrorCount,
                                     input => input.IsGreaterThanOrEqualToFloat(0f));

        CostDayRateInput.AddEvents(UpdateErrorCount,
                                    input => input.IsGreaterThanOrEqualToFloat(0f));

        CostPerUnitOfMeasureInput.AddEvents(UpdateErrorCount,
                                             input => input.IsGreaterThanOrEqualToFloat(0f));

        FuelBurnRateInput.AddEvents(UpdateErrorCount,
                                     input => input.IsGreaterThanOrEqualToFloat(0f));

        PlantIdInput.AddEvents(UpdateErrorCount,
                                input => input.IsGreaterThanOrEqualToInt(0));

        PlantMakeModelInput.AddEvents(UpdateErrorCount,
                                       input => !string.IsNullOrWhiteSpace(input));

        ProductionRateInput.AddEvents(UpdateErrorCount,
                                       input => input.IsGreaterThanOrEqualToFloat(0f));

        // Combo boxes report through CheckError and their own error images instead; an empty
        // string is an error but whitespace is not, unlike the name check.
        InfoDisiplineComboBox.MainInput.onValueChanged.AddListener(input =>
        CheckError(DisiplineError, ref _errorCount, string.IsNullOrEmpty(input)));

        InfoTypeComboBox.MainInput.onValueChanged.AddListener(input =>
        CheckError(TypeError, ref _errorCount, string.IsNullOrEmpty(input)));
    }

    /// <summary>
    /// Each call moves the count by exactly one, so the count stays right only if this is called
    /// once per switch between valid and invalid; two error reports in a row for one input give 2,
    /// and a single fix then leaves 1.
    /// </summary>
    private void UpdateErrorCount(bool isError)
        => _errorCount += isError ? 1 : -1;

    /// <summary>
    /// Writes the text directly, then closes the dropdown panel so a value set from code doesn't
    /// leave suggestions open.
    /// </summary>
    protected void SetComboBox(AutoCompleteComboBoxVALVIDEX comboBox, string value)
    {
        comboBox.MainInput.text = value;
        comboBox.ShowDropdownPanel(false);
    }
    #endregion
}
