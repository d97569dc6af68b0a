/*
 * Connects the project menu's Inspector-assigned UI widgets to events that another object
 * subscribes to, and checks the create, rename and clone inputs before raising those events. Awake
 * saves the default profile picture and calls SetListeners, which registers every UI callback.
 * Validation goes through CheckErrorList: it shows or hides an error image, tracks it in
 * ErrorImages, and sets a button's interactability from whether any tracked image is active,
 * unless _sceneLoading is set. Latitude and longitude text is checked by CheckDD against ±90 and
 * ±180, and OnLocationChanged fires only when both parse in range. Project rows live in Items and
 * are drawn by a RecyclingListView whose ItemCallback fills each visible row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ProjectMenuView : MonoBehaviour, IProjectMenuView
{
    [field: Header("Toggles")]
    [field: SerializeField] public TBToggleTabbed CreateLoadToggleGroup { get; private set; }
    [field: SerializeField] public TBToggleTabbed UserCloneDeleteToggleGroup { get; private set; }
    [field: SerializeField] public Toggle LoadContentToggle { get; private set; }
    [field: SerializeField] public Toggle CreateContentToggle { get; private set; }
    [field: SerializeField] public Toggle UsersContentToggle { get; private set; }
    [field: SerializeField] public Toggle DeleteContentToggle { get; private set; }
    [field: SerializeField] public Toggle RenameContentToggle { get; private set; }
    [field: SerializeField] public Toggle AZFilterToggle { get; private set; }
    [field: SerializeField] public Toggle LastAccessedFilterToggle { get; private set; }
    [field: SerializeField] public Toggle TrashedProjectsFilterToggle { get; private set; }
    [field: SerializeField] public Toggle CloneContentToggle { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField] public Button DeleteProjectButton { get; private set; }
    [field: SerializeField] public Button LoadProjectButton { get; private set; }
    [field: SerializeField] public Button CreateProjectButton { get; private set; }
    [field: SerializeField] public Button LogoButton { get; private set; }
    [field: SerializeField] public Button CloneProjectButton { get; private set; }
    [field: SerializeField] public Button RenameProjectButton { get; private set; }
    [field: SerializeField] public Button CRSButton { get; private set; }
    [field: SerializeField] public Button SelectAllArchivedButton { get; private set; }
    [field: SerializeField] public Button DeselectAllArchivedButton { get; private set; }
    [field: SerializeField] public Button RestoreAllArchivedButton { get; private set; }
    [field: SerializeField] public Button DeleteAllArchivedButton { get; private set; }

    [field: Header("Content Roots")]
    [field: SerializeField] public GameObject CreateContentRoot { get; private set; }
    [field: SerializeField] public GameObject LoadContentRoot { get; private set; }
    [field: SerializeField] public GameObject ProjectUsersContentRoot { get; private set; }
    [field: SerializeField] public GameObject DeleteProjectContentRoot { get; private set; }
    [field: SerializeField] public GameObject CloneProjectContentRoot { get; private set; }
    [field: SerializeField] public GameObject RenameProjectContentRoot { get; private set; }
    [field: SerializeField] public GameObject ArchiveOptionsContentRoot { get; private set; }

    [field: Header("Input Fields")]
    [field: SerializeField] public TMP_InputField SearchProjectInputField { get; private set; }
    [field: SerializeField] public TMP_InputField BaseMapInputField { get; private set; }
    [field: SerializeField] public TMP_InputField ElevationInputField { get; private set; }
    [field: SerializeField] public TMP_InputField ProjectNameInputField { get; private set; }
    [field: SerializeField] public TMP_InputField LatitudeInputField { get; private set; }
    [field: SerializeField] public TMP_InputField LongitudeInputField { get; private set; }
    [field: SerializeField] public TMP_InputField GridOffSetXInputField { get; private set; }
    [field: SerializeField] public TMP_InputField GridOffSetYInputField { get; private set; }
    [field: SerializeField] public TMP_InputField GridOffSetZInputField { get; private set; }
    [field: SerializeField] public TMP_InputField AddressInputField { get; private set; }
    [field: SerializeField] public TMP_InputField CloneProjectNameInputField { get; private set; }
    [field: SerializeField] public TMP_InputField RenameProjectInputField { get; private set; }
    [field: SerializeField] public TMP_InputField CRSInputField { get; private set; }

    [field: Header("Text Labels")]
    [field: SerializeField] public TMP_Text UserLabel { get; private set; }
    [field: SerializeField] public TBInputLabel LatitudeDDText { get; private set; }
    [field: SerializeField] public TBInputLabel LongitudeDDText { get; private set; }

    [field: Header("Dropdowns")]
    [field: SerializeField] public TMP_Dropdown AddressCandidatesDropdown { get; private set; }
    [field: SerializeField] public TMP_Dropdown BaseMapLayerDropdown { get; private set; }

    [field: Header("Images")]
    [field: SerializeField] public RawImage ProfilePicture { get; private set; }

    [field: Header("Error Images")]
    [field: SerializeField] public GameObject ProjectNameErrorImage { get; private set; }
    [field: SerializeField] public GameObject LatitudeErrorImage { get; private set; }
    [field: SerializeField] public GameObject LongitudeErrorImage { get; private set; }
    [field: SerializeField] public GameObject CloneProjectNameErrorImage { get; private set; }
    [field: SerializeField] public GameObject RenameProjectErrorImage { get; private set; }
    [field: SerializeField] public GameObject RaycastBlocker { get; private set; }

    [field: Header("Other")]
    [field: SerializeField] public RecyclingListView ProjectItemsList { get; private set; }
    /// <summary>
    /// Set from ProfilePicture in Awake; SetProfilePicture falls back to it when given a null
    /// texture.
    /// </summary>
    public Texture DefaultProfilePicture { get; private set; }

    /// <summary>
    /// Every event starts with an empty handler, so it can be invoked without a null check even
    /// when nothing has subscribed.
    /// </summary>
    public event IProjectMenuView.OnCreateProjectDelegate OnAcceptButtonClicked = _ => { };
    public event IProjectMenuView.OnCloneProjectDelegate OnCloneButtonClicked = _ => { };
    public event IProjectMenuView.OnCloneRenameDelegate OnRenameButtonClicked = _ => { };
    public event Action<double, double, double> OnAddressChanged = (_, _, _) => { };
    public event Action<double, double, bool> OnLocationChanged = (_, _, _) => { };
    public event Action<bool> OnCreateProjectPanelStateChanged = _ => { };
    public event Action<string> OnTextFilterSet = _ => { };
    public event Action<bool> OnDeletedFilterToggled = _ => { };
    public event Action<bool> OnAZFilterToggled = _ => { };
    public event Action<bool> OnLastAccessedFilterToggled = _ => { };
    public event Action OnSelectAllArchivedClicked = () => { };
    public event Action OnDeselectAllArchivedClicked = () => { };
    public event Action OnRestoreAllArchivedClicked = () => { };
    public event Action OnDeleteAllArchivedClicked = () => { };
    public event Action OnLoadProject = () => { };
    public event Action OnDeleteProject = () => { };
    public event Action OnLogoClicked = () => { };
    public event Action OnCRSLookupClicked = () => { };
    public event Action OnClearCRS = () => { };
    public event Action<string> OnLookupCRSCodeChanged = _ => { };
    /// <summary>
    /// Invoking a multicast Func returns the last subscriber's result; with no subscriber it
    /// returns the empty string from this default handler.
    /// </summary>
    public event Func<string> GetCRSCode = () => string.Empty;

    /// <summary>
    /// A row's index in the recycling list is its index here, which UpdateItems and ScrollToRowItem
    /// rely on.
    /// </summary>
    private readonly List<ProjectMenuProjectItemData> Items = new();
    private readonly Geocoding Geocoding = new();
    /// <summary>
    /// One list is shared by the create, rename and clone forms, so an active error image from any
    /// of them counts when CheckErrorList decides a button's state.
    /// </summary>
    private readonly List<GameObject> ErrorImages = new();
    /// <summary>
    /// Holds the last geocoding result; SetAddress indexes into it with the dropdown's selected
    /// index.
    /// </summary>
    private Geocoding.Address[] _addressCandidates;
    /// <summary>
    /// Passed on through OnLocationChanged; SetLocation overrides it for one validation pass and
    /// then puts it back to true.
    /// </summary>
    private bool _moveCamera = true;
    /// <summary>
    /// Set once a create request is raised; afterwards rename and clone clicks return early and
    /// CheckErrorList stops changing button states.
    /// </summary>
    private bool _sceneLoading;

    /// <summary>
    /// Counts only images that are active in the hierarchy, so a tracked image under a hidden panel
    /// does not block buttons.
    /// </summary>
    private bool IsError => ErrorImages.Count(obj => obj.activeInHierarchy) > 0;

    protected virtual void Awake()
    {
        // Read before anything can replace the texture, so the Inspector's original picture stays
        // available as the fallback.
        DefaultProfilePicture = ProfilePicture.texture;
        SetListeners();
    }

    private void SetListeners()
    {
        // Each of these thirteen controls is passed to FeatureEnforcer.Enforce with
        // Features.Projects before any listener is attached.
        FeatureEnforcer.Enforce(Features.Projects, CreateLoadToggleGroup);
        FeatureEnforcer.Enforce(Features.Projects, UserCloneDeleteToggleGroup);
        FeatureEnforcer.Enforce(Features.Projects, LoadContentToggle);
        FeatureEnforcer.Enforce(Features.Projects, CreateContentToggle);
        FeatureEnforcer.Enforce(Features.Projects, UsersContentToggle);
        FeatureEnforcer.Enforce(Features.Projects, DeleteContentToggle);
        FeatureEnforcer.Enforce(Features.Projects, RenameContentToggle);
        FeatureEnforcer.Enforce(Features.Projects, CloneContentToggle);
        FeatureEnforcer.Enforce(Features.Projects, CRSInputField);
        FeatureEnforcer.Enforce(Features.Projects, CRSButton);
        FeatureEnforcer.Enforce(Features.Projects, TrashedProjectsFilterToggle);
        FeatureEnforcer.Enforce(Features.Projects, RestoreAllArchivedButton);
        FeatureEnforcer.Enforce(Features.Projects, DeleteAllArchivedButton);

        // An empty project name shows its error image and recomputes the create button's
        // interactability.
        ProjectNameInputField.onValueChanged.AddListener(input =>
        {
            CheckErrorList(ProjectNameErrorImage, string.IsNullOrEmpty(input), CreateProjectButton);
        });

        // Shows the create panel and also reports its open or closed state to subscribers.
        CreateContentToggle.onValueChanged.AddListener(isOn =>
        {
            CreateContentRoot.SetActive(isOn);
            OnCreateProjectPanelStateChanged(isOn);
        });

        // Refreshes the list on both on and off, so rows are redrawn once the load panel becomes
        // visible.
        LoadContentToggle.onValueChanged.AddListener(isOn =>
        {
            LoadContentRoot.SetActive(isOn);
            ProjectItemsList.Refresh();
        });

        UsersContentToggle.onValueChanged.AddListener(isOn =>
        {
            ProjectUsersContentRoot.SetActive(isOn);
        });

        RenameContentToggle.onValueChanged.AddListener(isOn =>
        {
            RenameProjectContentRoot.SetActive(isOn);
        });

        DeleteContentToggle.onValueChanged.AddListener(isOn =>
        {
            DeleteProjectContentRoot.SetActive(isOn);
        });

        CloneContentToggle.onValueChanged.AddListener(isOn =>
        {
            CloneProjectContentRoot.SetActive(isOn);
        });

        LogoButton.onClick.AddListener(() => OnLogoClicked());

        CreateProjectButton.onClick.AddListener(() =>
        {
            // Runs the name and coordinate emptiness checks again at click time, so a click is
            // stopped even when no change event ran since the fields were cleared.
            UpdateCanCreateProject();

            if (!CreateProjectButton.interactable)
            {
                return;
            }

            //Project
            CheckDD(LatitudeInputField.text, 90, out double lat, out _);
            CheckDD(LongitudeInputField.text, 180, out double lon, out _);

            VbVector3d gridOffset = default;
            // double.TryParse writes 0 on failure, so an offset field that does not parse
            // contributes 0 to that axis.
            double.TryParse(GridOffSetXInputField.text, out gridOffset.x);
            double.TryParse(GridOffSetYInputField.text, out gridOffset.y);
            double.TryParse(GridOffSetZInputField.text, out gridOffset.z);

            var customGisData = new CustomGisData();

            // Custom GIS data is requested only when either field has text, and then only if the
            // filled object reports IsValid; the object itself is passed either way.
            bool useCustomGISData = !string.IsNullOrEmpty(BaseMapInputField.text) || !string.IsNullOrEmpty(ElevationInputField.text);

            if (useCustomGISData)
            {
                customGisData.BaseMap = BaseMapInputField.text;
                customGisData.Elevation = ElevationInputField.text;
                useCustomGISData = customGisData.IsValid;
            }

            // Sends the label text of the selected base map option, not its index.
            string baseMapLayer = BaseMapLayerDropdown.options[BaseMapLayerDropdown.value].text;

            // Set before the event is raised so that later CheckErrorList calls leave button
            // states alone and rename or clone clicks are ignored.
            _sceneLoading = true;

            // GetCRSCode is invoked here, at click time, so the code sent is whatever its
            // subscriber returns at that moment.
            OnAcceptButtonClicked(new ProjectCreateData
            {
                name = ProjectNameInputField.text,
                latitude = lat,
                longitude = lon,
                gridOffset = gridOffset,
                useCustomGisData = useCustomGISData,
                customGisData = customGisData,
                defaultBaseMap = baseMapLayer,
                crsCode = GetCRSCode()
            });
        });

        // Each edit updates the N/S label and error image first, then raises OnLocationChanged if
        // both coordinates are now valid.
        LatitudeInputField.onValueChanged.AddListener(lat =>
        {

            ValidateLatLongField(lat, 90, LatitudeDDText, LatitudeErrorImage, true);
            ValidateLocationChange();
        });

        LongitudeInputField.onValueChanged.AddListener(longi =>
        {
            ValidateLatLongField(longi, 180, LongitudeDDText, LongitudeErrorImage, false);
            ValidateLocationChange();
        });

        // Submitting an address starts a geocoding lookup; choosing a dropdown entry applies that
        // candidate.
        AddressInputField.onSubmit.AddListener(DisplayAddressCandidates);
        AddressCandidatesDropdown.onValueChanged.AddListener(SetAddress);

        // The search text and filter toggles are passed on unchanged; this view does no filtering
        // itself.
        SearchProjectInputField.onValueChanged.AddListener(text => OnTextFilterSet(text));
        AZFilterToggle.onValueChanged.AddListener(isOn => OnAZFilterToggled(isOn));
        LastAccessedFilterToggle.onValueChanged.AddListener(isOn => OnLastAccessedFilterToggled(isOn));
        TrashedProjectsFilterToggle.onValueChanged.AddListener(isOn => OnDeletedFilterToggled(isOn));
        SelectAllArchivedButton.onClick.AddListener(() => OnSelectAllArchivedClicked());
        DeselectAllArchivedButton.onClick.AddListener(() => OnDeselectAllArchivedClicked());
        RestoreAllArchivedButton.onClick.AddListener(() => OnRestoreAllArchivedClicked());
        DeleteAllArchivedButton.onClick.AddListener(() => OnDeleteAllArchivedClicked());

        LoadProjectButton.onClick.AddListener(() => OnLoadProject());
        DeleteProjectButton.onClick.AddListener(() => OnDeleteProject());

        RenameProjectInputField.onValueChanged.AddListener(name =>
        {
            CheckErrorList(RenameProjectErrorImage, string.IsNullOrEmpty(name), RenameProjectButton);
        });

        // Ignored while a scene is loading; the empty-name check runs again because the button
        // could have been enabled before the field was cleared.
        RenameProjectButton.onClick.AddListener(() =>
        {
            if (_sceneLoading)
            {
                return;
            }

            if (CheckErrorList(RenameProjectErrorImage, string.IsNullOrEmpty(RenameProjectInputField.text), RenameProjectButton))
            {
                return;
            }

            string name = RenameProjectInputField.text;
            OnRenameButtonClicked(name);
            // Assigning text rather than using SetTextWithoutNotify runs the value-changed
            // listener above, so the emptied field shows the rename error and disables the button.
            RenameProjectInputField.text = string.Empty;
        });

        CloneProjectNameInputField.onValueChanged.AddListener(name =>
        {
            CheckErrorList(CloneProjectNameErrorImage, string.IsNullOrEmpty(name), CloneProjectButton);
        });

        CloneProjectButton.onClick.AddListener(() =>
        {
            if (_sceneLoading)
            {
                return;
            }

            if (CheckErrorList(CloneProjectNameErrorImage, string.IsNullOrEmpty(CloneProjectNameInputField.text), CloneProjectButton))
            {
                return;
            }

            // The clone name is left in place here; ClearCloneInput empties it without raising the
            // change listener.
            OnCloneButtonClicked(CloneProjectNameInputField.text);
        });

        // Finishing an edit in any offset field re-labels the CRS field, because hand-entered
        // offsets no longer match a looked-up CRS.
        GridOffSetXInputField.onEndEdit.AddListener(HandleCustomGridOffset);
        GridOffSetYInputField.onEndEdit.AddListener(HandleCustomGridOffset);
        GridOffSetZInputField.onEndEdit.AddListener(HandleCustomGridOffset);

        CRSButton.onClick.AddListener(() => OnCRSLookupClicked());
        CRSInputField.onEndEdit.AddListener(HandleCRSInput);

        // The list calls UpdateItems for each row it needs to fill, passing the row's index.
        ProjectItemsList.ItemCallback = UpdateItems;
    }

    /// <summary>
    /// Example for latitude: "-33.5" parses with negative set and no error, so the label reads "S";
    /// "95" is out of range, so the label is cleared and the error image shown.
    /// </summary>
    private void ValidateLatLongField(string input, double maxDeg, TBInputLabel label, GameObject error, bool isLatitudeField)
    {
        bool invalidDD = CheckDD(input, maxDeg, out _, out bool negative);

        string direction = isLatitudeField ? "N" : "E";
        string negativeDirection = isLatitudeField ? "S" : "W";

        DisplayDirection(negative, invalidDD, label, direction, negativeDirection);

        CheckErrorList(error, invalidDD, CreateProjectButton);
    }

    /// <summary>
    /// The || chain short-circuits, so with an empty name the coordinate checks do not run. The
    /// final SetInteractable applies even while loading, which keeps the button disabled once
    /// _sceneLoading is true.
    /// </summary>
    private void UpdateCanCreateProject()
    {
        bool active = _sceneLoading
            || CheckErrorList(ProjectNameErrorImage, string.IsNullOrEmpty(ProjectNameInputField.text), CreateProjectButton)
            || CheckErrorList(LatitudeErrorImage, string.IsNullOrEmpty(LatitudeInputField.text), CreateProjectButton)
            || CheckErrorList(LongitudeErrorImage, string.IsNullOrEmpty(LongitudeInputField.text), CreateProjectButton);

        CreateProjectButton.SetInteractable(!active);
    }

    /// <summary>
    /// Stays silent unless both fields parse within range, so partial input such as "-" never
    /// raises OnLocationChanged.
    /// </summary>
    public void ValidateLocationChange()
    {
        if (!TryParseDD(LatitudeInputField.text, 90, out double lat))
        {
            return;
        }

        if (!TryParseDD(LongitudeInputField.text, 180, out double lon))
        {
            return;
        }

        OnLocationChanged(lat, lon, _moveCamera);
    }

    /// <summary>
    /// Bounds are inclusive: with maxDeg 90, "90" and "-90" pass and "90.1" fails.
    /// </summary>
    private bool TryParseDD(string input, double maxDeg, out double degrees)
    {
        return double.TryParse(input, out degrees) && degrees <= maxDeg && degrees >= (maxDeg * -1);
    }

    /// <summary>
    /// Returns errorCondition so callers can chain or stop on it; the Contains checks keep each
    /// image in ErrorImages at most once.
    /// </summary>
    private bool CheckErrorList(GameObject image, bool errorCondition, Selectable selectable)
    {
        //Set active based off error condition
        image.SetActive(errorCondition);

        if (errorCondition && !ErrorImages.Contains(image))
        {
            ErrorImages.Add(image);
        }
        else if (!errorCondition && ErrorImages.Contains(image))
        {
            ErrorImages.Remove(image);
        }

        // Only enable/disable the button if the scene isn't loading so user can't
        // interact with the menu when validations as processing and waiting for load.
        if (!_sceneLoading)
        {
            selectable.SetInteractable(!IsError);
        }

        return errorCondition;
    }

    /// <summary>
    /// Runs async void from the submit listener. A null response leaves _addressCandidates null,
    /// which, like an empty result, hides the dropdown.
    /// </summary>
    private async void DisplayAddressCandidates(string address)
    {
        Geocoding.AddressCandidateResponse response = await Geocoding.RequestAddressCandidatesAsync(address);
        _addressCandidates = response?.candidates;

        AddressCandidatesDropdown.ClearOptions();

        if (_addressCandidates.IsNullOrEmpty())
        {
            AddressCandidatesDropdown.gameObject.SetActive(false);
            return;
        }

        foreach (Geocoding.Address address1 in _addressCandidates)
        {
            // Options are added in array order, so a dropdown index maps straight to the same
            // index in _addressCandidates.
            AddressCandidatesDropdown.options.Add(new TMP_Dropdown.OptionData(address1.address));
        }

        AddressCandidatesDropdown.gameObject.SetActive(true);
        AddressCandidatesDropdown.Show();
        // Changes the selection without notifying, so SetAddress is not run just by showing the
        // list.
        AddressCandidatesDropdown.SetValueWithoutNotify(-1);
    }

    private void SetAddress(int index)
    {
        Geocoding.Address input = _addressCandidates[index];

        // Moves the camera for a chosen address, unlike callers that pass false.
        SetLocation(input.location.Latitude, input.location.Longitude, true);
        AddressInputField.text = input.address;
        // The third value is the extent's MaxDimension times 100000 with a floor of 100; for
        // example 0.002 gives 200, while 0.0005 gives 50 and so 100.
        OnAddressChanged(input.location.Latitude, input.location.Longitude, Math.Max(input.extent.MaxDimension * 100000, 100));
    }

    /// <summary>
    /// Text is written without notify so the field listeners do not run; validation and the
    /// location event are then run once here, with _moveCamera set to the caller's choice.
    /// </summary>
    public void SetLocation(double latitude, double longitude, bool moveCamera)
    {
        _moveCamera = moveCamera;

        // Empties the address box because the coordinates no longer come from a typed address.
        AddressInputField.SetTextWithoutNotify(null);
        LatitudeInputField.SetTextWithoutNotify($"{latitude}");
        LongitudeInputField.SetTextWithoutNotify($"{longitude}");

        const double maxLatitude = 90;
        const double maxLongitude = 180;

        ValidateLatLongField($"{latitude}", maxLatitude, LatitudeDDText, LatitudeErrorImage, true);
        ValidateLatLongField($"{longitude}", maxLongitude, LongitudeDDText, LongitudeErrorImage, false);

        ValidateLocationChange();

        _moveCamera = true;
    }

    /// <summary>
    /// Does nothing if no RawImage is assigned; a null texture shows the default picture.
    /// </summary>
    public void SetProfilePicture(Texture texture)
    {
        if (ProfilePicture != null)
        {
            ProfilePicture.texture = texture != null ? texture : DefaultProfilePicture;
        }
    }

    public void SetUserLabel(string userID)
    {
        UserLabel.text = userID;
    }

    public void ClearAddressInputField()
    {
        AddressInputField.text = "";
    }

    /// <summary>
    /// Duplicates, judged by Contains, are ignored. RowCount is updated before the refresh so the
    /// list has a row for the new item.
    /// </summary>
    public void AddItem(ProjectMenuProjectItemData data)
    {
        if (Items.Contains(data))
        {
            return;
        }

        Items.Add(data);

        ProjectItemsList.RowCount = Items.Count;
        RefreshItems();
    }

    /// <summary>
    /// Refreshes only when the list has rows, covering indices 0 to Items.Count.
    /// </summary>
    public void RefreshItems()
    {
        if (ProjectItemsList.RowCount > 0)
        {
            ProjectItemsList.Refresh(0, Items.Count);
        }
    }

    /// <summary>
    /// Each row must be a ProjectMenuProjectItem; any other row type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    private void UpdateItems(RecyclingListViewItem item, int index)
    {
        var data = Items[index];
        ((ProjectMenuProjectItem)item).Set(data);
    }

    /// <summary>
    /// Zeroes the list's row count before emptying Items, so the list no longer has rows that point
    /// into the cleared data.
    /// </summary>
    public void ClearView()
    {
        ProjectItemsList.RowCount = 0;
        Items.Clear();
    }

    public void ClearCloneInput()
    {
        CloneProjectNameInputField.SetTextWithoutNotify(string.Empty);
    }

    public void ClearSearch()
    {
        SearchProjectInputField.text = "";
    }

    public void SetLoadButtonInteractable(bool isOn)
    {
        LoadProjectButton.SetInteractable(isOn);
    }

    public void SetDeleteButtonInteractable(bool isOn)
    {
        DeleteProjectButton.SetInteractable(isOn);
    }

    /// <summary>
    /// The button needs both an interactable field and a non-empty name, so isOn true with an empty
    /// name still leaves it disabled.
    /// </summary>
    public void SetCloneButtonInteractable(bool isOn)
    {
        CloneProjectNameInputField.SetInteractable(isOn);
        CloneProjectButton.SetInteractable(CloneProjectNameInputField.interactable && !string.IsNullOrEmpty(CloneProjectNameInputField.text));
    }

    /// <summary>
    /// Same rule as clone: the rename button also needs a non-empty name in an interactable field.
    /// </summary>
    public void SetRenameButtonInteractable(bool isOn)
    {
        RenameProjectInputField.SetInteractable(isOn);
        RenameProjectButton.SetInteractable(RenameProjectInputField.interactable && !string.IsNullOrEmpty(RenameProjectInputField.text));
    }

    private void DisplayDirection(bool negative, bool hasError, TBInputLabel displayText, string direction, string negativeDirection)
    {
        // An error clears the label to null; otherwise it shows the negative or positive direction
        // letter.
        displayText.text = hasError ? null : (negative ? negativeDirection : direction) ?? string.Empty;
    }

    /// <summary>
    /// Returns true on error. Examples with maxDeg 90: "" and "-" are errors (nothing after the
    /// sign), "abc" fails to parse, "-45" gives -45 with negative true and no error, and "120" is
    /// out of range.
    /// </summary>
    private bool CheckDD(string input, double maxDeg, out double degrees, out bool negative)
    {
        negative = false;
        degrees = 0;

        bool error = string.IsNullOrEmpty(input);

        if (error)
        {
            return error;
        }

        string value = input;
        negative = value[0] == '-';

        if (negative)
        {
            value = value[1..];
        }

        error = value.Length < 1;

        if (error)
        {
            return error;
        }

        // Parses the full original string, sign included, so degrees keeps its sign; e.g. "-45"
        // gives -45 and negative = true.
        error = !double.TryParse(input, out degrees);

        if (error)
        {
            return error;
        }

        error = degrees > maxDeg || degrees < (maxDeg * -1);

        return error;
    }

    /// <summary>
    /// Turns the raycast-blocking object on or off.
    /// </summary>
    public void SetBlocker(bool isOn)
    {
        RaycastBlocker.SetActive(isOn);
    }

    /// <summary>
    /// Set the base map value dropdown
    /// </summary>
    /// <param name="options">Strings for the dropdown</param>
    /// <param name="onBaseLayerChanged">Called with the name of the selected base map layer</param>
    public void SetBaseMapDropdown(List<string> options, Action<string> onBaseLayerChanged)
    {
        // Rebuilds the options and selects the first one, showing it without the user having
        // picked.
        BaseMapLayerDropdown.ClearOptions();

        BaseMapLayerDropdown.AddOptions(options);

        BaseMapLayerDropdown.value = 0;
        BaseMapLayerDropdown.RefreshShownValue();

        // Gives the callback the option's label text rather than its index.
        BaseMapLayerDropdown.onValueChanged.AddListener(value =>
        {
            onBaseLayerChanged?.Invoke(BaseMapLayerDropdown.options[value].text);
        });
    }

    /// <summary>
    /// Does nothing if the item is not in Items.
    /// </summary>
    public void ScrollToRowItem(ProjectMenuProjectItemData item)
    {
        int index = Items.IndexOf(item);

        if (index >= 0)
        {
            ProjectItemsList.ScrollToRow(index);
        }
    }

    /// <summary>
    /// An empty CRS entry resets all offsets to "0" and raises OnClearCRS; any other text is sent
    /// out for lookup.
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
    /// Fields are filled without notify so HandleCustomGridOffset does not run and relabel the CRS
    /// field; invalid data leaves that field blank.
    /// </summary>
    public void SetGridOffset(CRSData data)
    {
        GridOffSetXInputField.SetTextWithoutNotify((data.GridOffsetX).ToString());
        GridOffSetYInputField.SetTextWithoutNotify((data.GridOffsetY).ToString());
        GridOffSetZInputField.SetTextWithoutNotify((data.GridOffsetZ).ToString());

        CRSInputField.SetTextWithoutNotify(data.IsValid ? $"{data.Code}" : string.Empty);
    }

    /// <summary>
    /// After a hand edit the CRS field is blank when every offset is zero and shows "&lt; User
    /// Defined &gt;" otherwise; OnClearCRS is raised in both cases.
    /// </summary>
    private void HandleCustomGridOffset(string _)
    {
        if (AllGridOffsetsClear())
        {
            CRSInputField.SetTextWithoutNotify(string.Empty);
        }
        else
        {
            CRSInputField.SetTextWithoutNotify("< User Defined >");
        }

        OnClearCRS();
    }

    /// <summary>
    /// Resets all offsets to "0" without notify, then raises OnClearCRS.
    /// </summary>
    public void ClearOffSets()
    {
        GridOffSetXInputField.SetTextWithoutNotify("0");
        GridOffSetYInputField.SetTextWithoutNotify("0");
        GridOffSetZInputField.SetTextWithoutNotify("0");

        OnClearCRS();
    }

    /// <summary>
    /// Empty fields are first rewritten to "0", and text that does not parse counts as zero; for
    /// example "abc", "0" and "" give true.
    /// </summary>
    private bool AllGridOffsetsClear()
    {
        CheckEmptyGridOffsets();

        bool xZero = !double.TryParse(GridOffSetXInputField.text, out double x) || x == 0;
        bool yZero = !double.TryParse(GridOffSetYInputField.text, out double y) || y == 0;
        bool zZero = !double.TryParse(GridOffSetZInputField.text, out double z) || z == 0;

        return xZero && yZero && zZero;
    }

    private void CheckEmptyGridOffsets()
    {
        if (string.IsNullOrEmpty(GridOffSetXInputField.text))
        {
            GridOffSetXInputField.SetTextWithoutNotify("0");
        }

        if (string.IsNullOrEmpty(GridOffSetYInputField.text))
        {
            GridOffSetYInputField.SetTextWithoutNotify("0");
        }

        if (string.IsNullOrEmpty(GridOffSetZInputField.text))
        {
            GridOffSetZInputField.SetTextWithoutNotify("0");
        }
    }

    /// <summary>
    /// Shows or hides the archive options panel.
    /// </summary>
    public void SetArchiveContentActive(bool isOn)
    {
        ArchiveOptionsContentRoot.SetActive(isOn);
    }

    /// <summary>
    /// Both bulk archive buttons always get the same state.
    /// </summary>
    public void SetRestoreDeleteButtonsInteractable(bool isOn)
    {
        RestoreAllArchivedButton.SetInteractable(isOn);
        DeleteAllArchivedButton.SetInteractable(isOn);
    }

    /// <summary>
    /// Setting isOn runs the toggle's listener when the value changes, so
    /// OnDeletedFilterToggled(false) fires if the trash filter was on.
    /// </summary>
    public void ResetTrashToggle()
    {
        TrashedProjectsFilterToggle.isOn = false;
    }
}
