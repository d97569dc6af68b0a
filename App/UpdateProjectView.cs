/*
 * A popup form for editing a project's name, latitude, longitude, grid offset, custom GIS data and
 * CRS code. Awake wires listeners that check each field as it changes and record failing fields in
 * ErrorImages; Accept does nothing while any remain, otherwise it builds a ProjectUpdateData,
 * raises OnAcceptButtonClick and hides. Grid offsets and the CRS field are coupled: ending an
 * offset edit relabels the CRS field and raises OnClearCRS then OnLatLongChanged, while entering a
 * CRS code raises OnLookupCRSCodeChanged and clearing it resets the offsets to zero. The
 * controller fills the form through SetDefaultValues and SetGridOffset and answers name uniqueness
 * and the CRS code through the Func events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WinDocky;

#nullable enable

public interface IUpdateProjectView:IPopup
{
    event IUpdateProjectView.OnUpdateProjectDelegate OnAcceptButtonClick;
    /// <summary>
    /// A true result marks the name as taken, which shows the name error image and blocks Accept.
    /// </summary>
    event Func<string, bool>? CheckNameIsNotUnique;
    event Action? OnClearCRS;
    event Action? OnCRSLookupClicked;
    event Func<string> GetCRSCode;
    event Action<string>? OnLookupCRSCodeChanged;
    event Action<double, double>? OnLatLongChanged;

    void SetDefaultValues(ProjectData projectData);
    
    delegate void OnUpdateProjectDelegate(ProjectUpdateData data);
    void ClearOffSets();
    void SetGridOffset(CRSData data);
    public double GetCurrentLatitude();
    public double GetCurrentLongitude();
}

public class UpdateProjectView : MonoBehaviour, IUpdateProjectView
{
    /// <summary>
    /// Name the project had when the form was filled; typing it back is not reported as a
    /// duplicate, so a project can keep its own name.
    /// </summary>
    private string? _ignoreName;
    public event Func<string, bool>? CheckNameIsNotUnique;
    
    [field: SerializeField] public PopupContent PopupContent { get; private set; } = null!;
    [field: Header("Inputs")] 
    [field:SerializeField] public TMP_InputField ProjectNameInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField LatitudeInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField LongitudeInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField GridOffsetXInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField GridOffsetYInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField GridOffsetZInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField BasemapInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField ElevationInput { get; private set; } = null!;
    [field:SerializeField] public TMP_InputField CRSInputField { get; private set; } = null!;
    
    [field: Header("Buttons")]
    [field:SerializeField] public Button CancelButton { get; private set; } = null!;
    [field:SerializeField] public Button AcceptButton { get; private set; } = null!;
    [field:SerializeField] public Button CRSButton { get; private set; } = null!;
    [field:Header("Texts")]
    [field:SerializeField] public TBInputLabel LatitudeDDText { get; private set; } = null!;
    [field:SerializeField] public TBInputLabel LongitudeDDText { get; private set; } = null!;
    [field:Header("Error Images")]
    [field:SerializeField] public GameObject ProjectNameErrorImage { get; private set; } = null!;
    [field:SerializeField] public GameObject LatitudeErrorImage { get; private set; } = null!;
    [field:SerializeField] public GameObject LongitudeErrorImage { get; private set; } = null!;
    [field:SerializeField] public GameObject GridOffsetXErrorImage { get; private set; } = null!;
    [field:SerializeField] public GameObject GridOffsetYErrorImage { get; private set; } = null!;
    [field:SerializeField] public GameObject GridOffsetZErrorImage { get; private set; } = null!;
    [field:SerializeField] public GameObject BasemapErrorImage { get; private set; } = null!;
    
    /// <summary>
    /// Error images currently shown; IsError is true while any field is in error, and
    /// CheckErrorList keeps each image in it at most once.
    /// </summary>
    private readonly List<GameObject> ErrorImages = new List<GameObject>();

    private bool IsError => ErrorImages.Count != 0;
    
    /// <summary>
    /// Each event starts with a no-op handler, so it can be raised directly without a null check
    /// even before anything subscribes.
    /// </summary>
    public event IUpdateProjectView.OnUpdateProjectDelegate OnAcceptButtonClick = data => {};
    public event Action OnClearCRS = () => {};
    public event Action OnCRSLookupClicked = () => {};
    /// <summary>
    /// Invoking a multicast Func returns the last subscriber's result, so this empty-string default
    /// only counts when nothing else has subscribed.
    /// </summary>
    public event Func<string> GetCRSCode = () => string.Empty;
    public event Action<string> OnLookupCRSCodeChanged = (code) => {  };
    public event Action<double, double> OnLatLongChanged = (latitude,longitude) => {  };

    private void Awake()
    {
        CancelButton.onClick.AddListener(((IPopup)this).Hide);
        AcceptButton.onClick.AddListener(() =>
        {
            // Any field in error makes Accept a no-op: nothing is raised and the popup stays open.
            if (IsError) return;
            CustomGisData customGisData = new CustomGisData
            {
                BaseMap = BasemapInput.text,
                Elevation = ElevationInput.text,
            };
            ProjectUpdateData data = new ProjectUpdateData
            {
                name = ProjectNameInput.text,
                useCustomGisData = customGisData.IsValid,
                customGisData = customGisData
            };
            // The error list already guarantees latitude and longitude passed CheckDD, so only the
            // parsed value is kept here.
            CheckDD(LatitudeInput.text, 90, out data.latitude, out _);
            CheckDD(LongitudeInput.text, 180, out data.longitude, out _);
            // A text that fails to parse leaves the offset component at 0.
            _=double.TryParse(GridOffsetXInput.text, out data.gridOffset.x);
            _=double.TryParse(GridOffsetYInput.text, out data.gridOffset.y);
            _=double.TryParse(GridOffsetZInput.text, out data.gridOffset.z);
            // The CRS code comes from the subscriber, not from CRSInputField, so the "< User
            // Defined >" label is never sent as a code.
            data.crsCode = GetCRSCode.Invoke();
            OnAcceptButtonClick(data);
            ((IPopup)this).Hide();
        });
        ProjectNameInput.onValueChanged.AddListener(name =>
        {
            // Ordinal, case-sensitive match against the name the form was filled with; a null or
            // empty _ignoreName exempts no name.
            bool isSame = !string.IsNullOrEmpty(_ignoreName) && _ignoreName.Equals(name, StringComparison.Ordinal);
            // An empty name is always an error; any other name is an error only when it differs
            // from the original and the subscriber reports it taken. Example: editing "Site A" and
            // typing "Site A" back gives isSame true, so no error.
            bool hasDuplicate = string.IsNullOrEmpty(name)
                           || (!isSame && CheckNameIsNotUnique != null && CheckNameIsNotUnique(name));
            CheckErrorList(ProjectNameErrorImage, hasDuplicate);
        });
        LatitudeInput.onValueChanged.AddListener(lat =>
        {
            // CheckDD returns true when the text is invalid, so current is the error flag.
            bool current = CheckDD(lat, 90, out _, out bool negative);
            // Example: "-45" is valid with negative true, so the label shows "S"; "45" shows "N".
            DisplayDirection(negative, current, LatitudeDDText, "N", "S");
            CheckErrorList(LatitudeErrorImage, current);
        });
        LongitudeInput.onValueChanged.AddListener(longi =>
        {
            bool current = CheckDD(longi, 180, out _, out bool negative);
            DisplayDirection(negative, current, LongitudeDDText, "E", "W");
            CheckErrorList(LongitudeErrorImage, current);
        });
        GridOffsetXInput.onValueChanged.AddListener(x => CheckErrorList(GridOffsetXErrorImage, !InputFieldUtility.IsNumberInputValid(x)));
        GridOffsetYInput.onValueChanged.AddListener(y => CheckErrorList(GridOffsetYErrorImage, !InputFieldUtility.IsNumberInputValid(y)));
        GridOffsetZInput.onValueChanged.AddListener(z => CheckErrorList(GridOffsetZErrorImage, !InputFieldUtility.IsNumberInputValid(z)));
        // Offsets react on end of edit rather than per keystroke; the edited value itself is
        // ignored and all three fields are reread.
        GridOffsetXInput.onEndEdit.AddListener(HandleCustomGridOffset);
        GridOffsetYInput.onEndEdit.AddListener(HandleCustomGridOffset);
        GridOffsetZInput.onEndEdit.AddListener(HandleCustomGridOffset);
        CRSButton.onClick.AddListener(()=>OnCRSLookupClicked());
        CRSInputField.onEndEdit.AddListener(HandleCRSInput);
        // Run again from SetInputs each time the form is refilled.
        EnforceFeature();
    }

    private Feature Feature => Features.Projects;
    /// <summary>
    /// Passes all nine input fields plus the Accept and CRS buttons, but not Cancel, to
    /// FeatureEnforcer under the Projects feature.
    /// </summary>
    private void EnforceFeature()
    {
        FeatureEnforcer.Enforce(Feature, AcceptButton);
        FeatureEnforcer.Enforce(Feature, ProjectNameInput);
        FeatureEnforcer.Enforce(Feature, LatitudeInput);
        FeatureEnforcer.Enforce(Feature, LongitudeInput);
        FeatureEnforcer.Enforce(Feature, CRSInputField);
        FeatureEnforcer.Enforce(Feature, CRSButton);
        FeatureEnforcer.Enforce(Feature, GridOffsetXInput);
        FeatureEnforcer.Enforce(Feature, GridOffsetYInput);
        FeatureEnforcer.Enforce(Feature, GridOffsetZInput);
        FeatureEnforcer.Enforce(Feature, BasemapInput);
        FeatureEnforcer.Enforce(Feature, ElevationInput);
    }

    /// <summary>
    /// Shows or hides the image and keeps ErrorImages in step; the Contains checks stop an image
    /// being added twice, so one clear always removes it.
    /// </summary>
    private void CheckErrorList(GameObject image, bool errorCondition)
    {
        image.SetActive(errorCondition);
        if (errorCondition && !ErrorImages.Contains(image))
        {
            ErrorImages.Add(image);
        }
        else if(!errorCondition && ErrorImages.Contains(image))
        {
            ErrorImages.Remove(image);
        }
    }

    /// <summary>
    /// The ignored name is set first so that the name check run by SetInputs' forced-notify writes
    /// already exempts the project's own name.
    /// </summary>
    public void SetDefaultValues(ProjectData projectData)
    {
        IgnoreName(projectData.name);
        SetInputs(projectData);
    }

    private void IgnoreName(string? name)
    {
        _ignoreName = name;
    }

    private void SetInputs(ProjectData? projectData)
    {
        // Starts from an empty error set; the forced-notify writes below run each field's
        // listener, which adds back any field that is still in error.
        ErrorImages.Clear();
        ProjectNameInput.SetTextForceNotify(projectData?.name);
        // With null projectData the interpolation yields an empty string, so every field is
        // cleared.
        LatitudeInput.SetTextForceNotify($"{projectData?.latitude}");
        LongitudeInput.SetTextForceNotify($"{projectData?.longitude}");
        GridOffsetXInput.SetTextForceNotify($"{projectData?.gridOffset.x}");
        GridOffsetYInput.SetTextForceNotify($"{projectData?.gridOffset.y}");
        GridOffsetZInput.SetTextForceNotify($"{projectData?.gridOffset.z}");
        BasemapInput.SetTextForceNotify(projectData?.customGisData.BaseMap);
        ElevationInput.SetTextForceNotify(projectData?.customGisData.Elevation);
        // An empty CRS code falls back to labelling the field from the grid offsets.
        SetCRSInputField(projectData?.crsCode);
        EnforceFeature();
    }

    private void DisplayDirection(bool negative, bool hasError, TBInputLabel displayText, string direction, string negativeDirection)
    {
        // On error the label is cleared; otherwise it shows negativeDirection for a leading minus
        // and direction for anything else.
        displayText.text = hasError ? null : (negative ? negativeDirection : direction) ?? "";
    }

    /// <summary>
    /// Returns true when the text is invalid, despite the name: empty text, a lone "-", text that
    /// double.TryParse rejects, or a value outside -maxDeg..maxDeg inclusive. The sign is stripped
    /// only to reject a lone "-"; parsing uses the full text. Examples with maxDeg 90: "-90" is
    /// valid with negative true, "91" is invalid, "-x" is invalid with negative still true.
    /// </summary>
    private bool CheckDD(string lat, double maxDeg, out double parsedLat, out bool negative)
    {
        negative = false;
        parsedLat = 0;
        bool invalid = string.IsNullOrEmpty(lat);
        if (invalid) return invalid;
        string temp = lat;
        negative = temp[0] == '-';
        if (negative)
        {
            temp = temp.Substring(1, temp.Length - 1);
        }

        invalid = temp.Length < 1;
        if (invalid) return invalid;
        invalid = !double.TryParse(lat, out parsedLat);
        if (invalid) return invalid;
        invalid = parsedLat > maxDeg || parsedLat < -maxDeg;
        return invalid;
    }

    /// <summary>
    /// An emptied CRS field resets the offsets to zero; any other text is handed to the subscriber
    /// as a code to look up.
    /// </summary>
    private void HandleCRSInput(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            ClearOffSets();
            return;
        }
        OnLookupCRSCodeChanged(input);
    }
    

    /// <summary>
    /// Writes without notify so the offset listeners do not fire, then refreshes the three error
    /// images by hand and raises OnClearCRS.
    /// </summary>
    public void ClearOffSets()
    {
        GridOffsetXInput.SetTextWithoutNotify("0");
        GridOffsetYInput.SetTextWithoutNotify("0");
        GridOffsetZInput.SetTextWithoutNotify("0");
        // Clear errors particularly when text input was empty (sets "0")
        CheckErrorList(GridOffsetXErrorImage, !InputFieldUtility.IsNumberInputValid(GridOffsetXInput.text));
        CheckErrorList(GridOffsetYErrorImage, !InputFieldUtility.IsNumberInputValid(GridOffsetYInput.text));
        CheckErrorList(GridOffsetZErrorImage, !InputFieldUtility.IsNumberInputValid(GridOffsetZInput.text));
        OnClearCRS();
    }
    private void HandleCustomGridOffset(string value)
    {
        SetClearCRSField();
        // With the shown controller, OnClearCRS raised inside SetClearCRSField has already reset
        // its stored CRS, so this event does not start a new lookup after a manual offset edit.
        OnLatLongChanged(GetCurrentLatitude(), GetCurrentLongitude());
    }
    

    /// <summary>
    /// The field is emptied when every offset is zero or blank and set to "&lt; User Defined &gt;"
    /// otherwise, a label the controller refuses to look up; OnClearCRS is raised in both cases.
    /// </summary>
    private void SetClearCRSField()
    {
        if (AllGridOffsetsClear())
        {
            CRSInputField.SetTextWithoutNotify(string.Empty);
        }
        else
        {
            CRSInputField.SetTextWithoutNotify($"< User Defined >");
        }
        OnClearCRS();
    }

    private void SetCRSInputField(string? value)
    {
        if (value.IsNullOrEmpty())
        {
            SetClearCRSField();
            return;
        }
        CRSInputField.SetTextWithoutNotify(value);
    }
    
    /// <summary>
    /// Blank fields are first rewritten to "0"; text that fails to parse counts as clear. Example:
    /// "0", "" and "abc" give true; "0", "0" and "2.5" give false.
    /// </summary>
    private bool AllGridOffsetsClear()
    {
        CheckEmptyGridOffsets();
        bool isX = !double.TryParse(GridOffsetXInput.text, out var x) || x == 0;
        bool isY = !double.TryParse(GridOffsetYInput.text, out var y) || y == 0;
        bool isZ = !double.TryParse(GridOffsetZInput.text, out var z) || z == 0;
        return isX && isY && isZ;
    }

    /// <summary>
    /// Replaces each blank offset with "0" without notify and clears that field's error, since "0"
    /// is a valid number.
    /// </summary>
    private void CheckEmptyGridOffsets()
    {
        if (string.IsNullOrEmpty(GridOffsetXInput.text))
        {
            GridOffsetXInput.SetTextWithoutNotify("0");
            CheckErrorList(GridOffsetXErrorImage, false);
        }
        if (string.IsNullOrEmpty(GridOffsetYInput.text))
        {
            GridOffsetYInput.SetTextWithoutNotify("0");
            CheckErrorList(GridOffsetYErrorImage, false);
        }
        if (string.IsNullOrEmpty(GridOffsetZInput.text))
        {
            GridOffsetZInput.SetTextWithoutNotify("0");
            CheckErrorList(GridOffsetZErrorImage, false);
        }
    }

    /// <summary>
    /// Writes without notify, so no OnClearCRS is raised and the controller keeps the CRS it just
    /// stored; error images are not touched. An invalid CRS leaves the code field empty.
    /// </summary>
    public void SetGridOffset(CRSData data)
    {
        GridOffsetXInput.SetTextWithoutNotify(data.GridOffsetX.ToString());
        GridOffsetYInput.SetTextWithoutNotify(data.GridOffsetY.ToString());
        GridOffsetZInput.SetTextWithoutNotify(data.GridOffsetZ.ToString());
        CRSInputField.SetTextWithoutNotify(data.IsValid ? $"{data.Code}" : string.Empty);
    }

    /// <summary>
    /// Unparsable text gives 0.0; no range check is applied here.
    /// </summary>
    public double GetCurrentLatitude()
    {
        if (double.TryParse(LatitudeInput.text, out var result))
        {
            return result;
        }
        return 0.0;
    }
    public double GetCurrentLongitude()
    {
        if (double.TryParse(LongitudeInput.text, out var result))
        {
            return result;
        }
        return 0.0;
    }

	/// <summary>
	/// Explicit IPopup member that hands back the component's own GameObject.
	/// </summary>
	GameObject IPopup.gameObject => gameObject;
}
