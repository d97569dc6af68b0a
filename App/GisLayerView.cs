/*
 * Drives the GIS layer panel. It fills the base map dropdown from named images, turns toggle,
 * slider and dropdown changes into typed events, and builds a list of layer rows from a template.
 * The Set methods push values into the controls and use the _raiseEvents flag to decide whether
 * the resulting change handlers forward events, restoring the flag to true afterwards.
 * PickLayerUrl and PickLayerFile open input popups and keep their fields in public properties, so
 * the add callbacks can read what the user entered.
 */
using System.Collections.Generic;
using Deets;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GisLayerView : MonoBehaviour, IGisLayerView
{
    [field: SerializeField] public RawImage BaseMapImage { get; private set; }
    [field: SerializeField] public TMP_Dropdown BaseMapLayerDropdown { get; private set; }
    [field: SerializeField] public SliderFieldView GlobalImageryOpacitySlider { get; private set; }
    [field: SerializeField] public SliderFieldView BaseMapOpacitySlider { get; private set; }
    [field: SerializeField] public TBToggleMulti QualityToggle { get; private set; }
    [field: SerializeField] public BinaryToggleField OsmBuildingsToggle { get; private set; }
    [field: SerializeField] public BinaryToggleField Google3dTilesToggle { get; private set; }
    [field: SerializeField] public BinaryToggleField HeightToggle { get; private set; }
    [field: SerializeField] public BinaryToggleField NormalToggle { get; private set; }
    [field: SerializeField] public ButtonFieldView PickFileButton { get; private set; }
    [field: SerializeField] public ButtonFieldView PickUrlButton { get; private set; }
    [field: SerializeField] public Transform ContentRoot { get; private set; }
    [field: SerializeField] public GisLayerViewItem ItemTemplate { get; private set; }
    public IInputFieldView NameField { get; private set; }
    public IInputFieldView UrlField { get; private set; }
    public IToggleFieldView IsSecureField { get; private set; }
    public IPickerFieldView FilePickerField { get; private set; }
    public IDropdownFieldView LayerTypeField { get; private set; }

    /// <summary>
    /// Must be injected before Awake runs, since Awake reads the named images from it.
    /// </summary>
    [Inject] public readonly INamedResources NamedResources;

    /// <summary>
    /// Rows created by AddLayer, kept so RemoveLayer and Clear can destroy them.
    /// </summary>
    private readonly List<GisLayerViewItem> Items = new();
    /// <summary>
    /// File extensions offered by the file picker in PickLayerFile.
    /// </summary>
    private readonly string[] SupportedExtensions = new[] { "slpk", "slpkx", "tpk", "tpkx", "vtpk", "vtpkx", "tif", "tiff", "3tz", "json" };
    /// <summary>
    /// Option labels for the quality toggle: a quality index of 0, 1 or 2 selects Low, Medium or
    /// High.
    /// </summary>
    private readonly string[] Qualities = new[] { "Low", "Medium", "High" };
    private int _currentBaseMapIndex = 0;
    /// <summary>
    /// While false, handlers run by a programmatic control change skip forwarding their event. Each
    /// Set method restores it to true.
    /// </summary>
    private bool _raiseEvents = true;

    /// <summary>
    /// Each event starts with a no-op handler, so CallIfRaisingEvents and the popup fields can
    /// invoke it without a null check even when nobody has subscribed.
    /// </summary>
    public event System.Action<bool> OnOsmBuildingsEnabled = new(b => { });
    public event System.Action<bool> OnGoogle3dTilesEnabled = new(b => { });
    public event System.Action<bool> OnElevationEnabled = new(b => { });
    public event System.Action<bool> OnNormalsEnabled = new(b => { });
    public event System.Action<string> OnBaseImageryChanged = new(s => { });
    public event System.Action<float> OnGlobalImageryOpacityChanged = new(f => { });
    public event System.Action<float> OnBaseImageryOpacityChanged = new(f => { });
    public event System.Action<int> OnQualityChanged = new(i => { });
    public event System.Action<MixedValue<string>> OnWebLayerNameEndEdit = new(s => { });
    public event System.Action<MixedValue<string>> OnWebLayerUrlEndEdit = new(s => { });
    public event System.Action<bool> OnWebLayerSecureChanged = new(s => { });
    public event System.Action OnPickLayerUrl = new(() => { });
    public event System.Action OnPickLayerFile = new(() => { });

    public const string LayerName = "Name";
    public const string LayerUrl = "URL";
    public const string LayerSecure = "Secure?";
    public const string LayerType = "Type";
    public const string LayerFile = "File";
    /// <summary>
    /// Layer type names for the type dropdown in both popups; null until SetSupportedLayerTypes is
    /// called.
    /// </summary>
    private string[] _supportedLayerTypes;

    protected virtual void Awake()
    {
        // Options are added in the order of NamedImages, so a dropdown index is also an index into
        // NamedImages.
        BaseMapLayerDropdown.ClearOptions();
        foreach (NamedItems<Texture>.NamedItem item in NamedResources.NamedImages)
        {
            BaseMapLayerDropdown.options.Add(new TMP_Dropdown.OptionData(item.name));
        }

        BaseMapLayerDropdown.value = _currentBaseMapIndex;
        BaseMapLayerDropdown.RefreshShownValue();

        NamedItems<Texture>.NamedItem namedItem = NamedResources.NamedImages[_currentBaseMapIndex];
        if (namedItem != null)
        {
            BaseMapImage.texture = namedItem.item;
        }

        // A user selection updates the preview texture and, unless suppressed, reports the
        // selected image's name rather than its index.
        BaseMapLayerDropdown.onValueChanged.AddListener((int index) =>
        {
            var namedItem = NamedResources.NamedImages[index];
            if (namedItem == null)
            {
                return;
            }

            BaseMapImage.texture = namedItem.item;
            CallIfRaisingEvents(OnBaseImageryChanged, namedItem.name);
        });

        // The toggles and sliders report through CallIfRaisingEvents, so a Set call with
        // raiseEvent false changes them silently. The sliders send their normalized value.
        OsmBuildingsToggle.Eventful.Value.Value.OnValueChangedTo += (isOn) => CallIfRaisingEvents(OnOsmBuildingsEnabled, isOn.ValueOrDefault());
        Google3dTilesToggle.Eventful.Value.Value.OnValueChangedTo += (isOn) => CallIfRaisingEvents(OnGoogle3dTilesEnabled, isOn.ValueOrDefault());
        HeightToggle.Eventful.Value.Value.OnValueChangedTo += (isOn) => CallIfRaisingEvents(OnElevationEnabled, isOn.ValueOrDefault());
        NormalToggle.Eventful.Value.Value.OnValueChangedTo += (isOn) => CallIfRaisingEvents(OnNormalsEnabled, isOn.ValueOrDefault());
        // The normals toggle is interactable only when GIS write access is granted.
        NormalToggle.Value.DataIsInteractable.Value = Features.GIS.CanWrite;
        GlobalImageryOpacitySlider.Value.Value.OnValueChanged += () => CallIfRaisingEvents(OnGlobalImageryOpacityChanged, GlobalImageryOpacitySlider.Value.NormalizedValue);
        BaseMapOpacitySlider.Value.Value.OnValueChanged += () => CallIfRaisingEvents(OnBaseImageryOpacityChanged, BaseMapOpacitySlider.Value.NormalizedValue);
        QualityToggle.OnIndexChanged += (index) => CallIfRaisingEvents(OnQualityChanged, index);

        // Without write access the add buttons receive no click handlers here.
        if (Features.GIS.CanWrite)
        {
            // OnPickLayerUrl is read at click time inside the lambda, so the Add button reaches
            // handlers subscribed after Awake. Both popups open with Tile3d preselected.
            PickUrlButton.OnClick += () => PickLayerUrl("Add Layer", "Add", null, null, false, VBLayerTypes.Tile3d, OnPickLayerUrl);
            PickFileButton.OnClick += () => PickLayerFile(null, "Add Layer File", "Add", VBLayerTypes.Tile3d, OnPickLayerFile);
        }
    }

    private void CallIfRaisingEvents<T>(System.Action<T> action, T input)
    {
        if (!_raiseEvents)
        {
            return;
        }

        action.Invoke(input);
    }

    public void SetBaseMap(string name, bool raiseEvent)
    {
        // An unknown name gives a negative index and leaves the selection, the stored index and
        // the flag unchanged.
        var index = NamedResources.NamedImages.IndexOf(name);
        if (index <= -1)
        {
            return;
        }

        _currentBaseMapIndex = index;
        // When the index changes, the dropdown runs the listener from Awake during this
        // assignment. The flag therefore decides whether OnBaseImageryChanged fires, while the
        // preview texture updates either way.
        _raiseEvents = raiseEvent;
        BaseMapLayerDropdown.value = index;
        _raiseEvents = true;
    }

    public void SetUseOsmBuildings(bool useOsmBuildings, bool raiseEvent)
    {
        // The same pattern holds in every Set method: the flag only covers handlers that run
        // during the assignment.
        _raiseEvents = raiseEvent;
        OsmBuildingsToggle.Value.Value.Value = useOsmBuildings;
        _raiseEvents = true;
    }

    public void SetUseGoogle3dTiles(bool useGoogle3DTiles, bool raiseEvent)
    {
        _raiseEvents = raiseEvent;
        Google3dTilesToggle.Value.Value.Value = useGoogle3DTiles;
        _raiseEvents = true;
    }

    public void SetUseElevation(bool useElevation, bool raiseEvent)
    {
        _raiseEvents = raiseEvent;
        HeightToggle.Value.Value.Value = useElevation;
        _raiseEvents = true;
    }

    public void SetUseNormals(bool useNormals, bool raiseEvent)
    {
        _raiseEvents = raiseEvent;
        NormalToggle.Value.Value.Value = useNormals;
        _raiseEvents = true;
    }

    public void SetGlobalImageryOpacitySlider(float percentage, bool raiseEvent)
    {
        _raiseEvents = raiseEvent;
        GlobalImageryOpacitySlider.Value.NormalizedValue = percentage;
        _raiseEvents = true;
    }

    public void SetBaseMapOpacitySlider(float percentage, bool raiseEvent)
    {
        _raiseEvents = raiseEvent;
        BaseMapOpacitySlider.Value.NormalizedValue = percentage;
        _raiseEvents = true;
    }

    /// <summary>
    /// The first call installs the Low, Medium and High options and selects the index; later calls
    /// only change the selection.
    /// </summary>
    public void SetQualityToggleValue(int quality, bool raiseEvent)
    {
        _raiseEvents = raiseEvent;
        if (!QualityToggle.HasOptions)
        {
            QualityToggle.SetOptions(quality, Qualities);
        }
        else
        {
            QualityToggle.SetValue(quality);
        }

        _raiseEvents = true;
    }

    public void SetSupportedLayerTypes(string[] supportedLayerTypes)
    {
        _supportedLayerTypes = supportedLayerTypes;
    }

    public GisLayerViewItem AddLayer(string label, bool isVisible, bool canControlOpacity, float currentOpacity,
        UnityAction<string> onRename,
        UnityAction<bool> onVisibleChanged,
        UnityAction<float> onOpacityChanged,
        UnityAction onMoveUp,
        UnityAction onMoveDown,
        UnityAction onEdit,
        UnityAction onRemove)
    {
        // The copy is parented under ContentRoot and activated, then given its label, opacity
        // state and row callbacks.
        var newItem = Instantiate(ItemTemplate, ContentRoot);
        newItem.gameObject.SetActive(true);
        newItem.Initialize(label, isVisible, canControlOpacity, currentOpacity, onRename, onVisibleChanged, onOpacityChanged, onMoveUp, onMoveDown, onEdit, onRemove);
        Items.Add(newItem);
        return newItem;
    }

    public void RemoveLayer(GisLayerViewItem layer)
    {
        // Drops the row from tracking before destroying its GameObject, so Clear does not touch it
        // again.
        Items.Remove(layer);
        Destroy(layer.gameObject);
    }

    public void Clear()
    {
        Items.DestroyAllAndClear();
    }

    public void PickLayerUrl(string heading, string apply, string name, string url, bool isSecure, VBLayerTypes layerType, System.Action onAdd, System.Action onCancel = null)
    {
        // Each call opens a new popup and replaces NameField, UrlField, IsSecureField and
        // LayerTypeField. The add and cancel callbacks should read those properties to get the
        // latest popup's input.
        var userInput = IPopupFactory<IUserInputView>.Create();
        userInput.Title = heading;
        userInput.AddButton(apply, onAdd);
        userInput.AddCancelButton("Cancel", onCancel);
        NameField = userInput.AddInputField(LayerName);
        NameField.Value = new InputFieldData(name, "Enter a name...", TMP_InputField.ContentType.Standard, null, true, true, false);
        // Adds the event's current handler list to the text field, so handlers subscribed to
        // OnWebLayerNameEndEdit later are not reached by this popup. The same holds for the URL
        // field.
        NameField.Value.Text.OnValueChangedTo += OnWebLayerNameEndEdit;
        UrlField = userInput.AddInputField(LayerUrl);
        UrlField.Value = new InputFieldData(url, "Enter a url...", TMP_InputField.ContentType.Standard, null, true, true, false);
        UrlField.Value.Text.OnValueChangedTo += OnWebLayerUrlEndEdit;
        // Set returns the field view, which is kept so the chosen secure flag can be read later.
        // The type dropdown starts on the given type's enum name.
        IsSecureField = userInput.AddToggleField(LayerSecure).Set(isSecure, OnWebLayerSecureChanged);
        LayerTypeField = userInput.AddDropdownField(LayerType).Set(layerType.ToString(), _supportedLayerTypes);
    }

    public void PickLayerFile(string initialPath, string heading, string apply, VBLayerTypes layerType, System.Action onAdd, System.Action onCancel = null)
    {
        // Like PickLayerUrl, each call replaces FilePickerField and LayerTypeField, with the
        // picker limited to SupportedExtensions.
        var userInput = IPopupFactory<IUserInputView>.Create();
        userInput.Title = heading;
        userInput.AddButton(apply, onAdd);
        userInput.AddCancelButton("Cancel", onCancel);
        FilePickerField = userInput.AddPickerField(LayerFile).SetFilePicker(null, SupportedExtensions);
        FilePickerField.Value = initialPath;
        LayerTypeField = userInput.AddDropdownField(LayerType).Set(layerType.ToString(), _supportedLayerTypes);
    }
}
