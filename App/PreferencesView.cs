/*
 * Wires the preferences panel's controls to the injected preference values in Awake. For each
 * control it sets the label, seeds the control from the stored value and hooks a change handler
 * that writes edits back. Text fields go through parse helpers that either store the parsed number
 * or restore the field. Dropdowns map a selected index to a stored value through parallel arrays.
 * Bump and Step are shown as localised distances and are rewritten whenever the unit setting
 * changes; OnDestroy releases that subscription.
 */
using Deets;
using FFmpeg.AutoGen;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static ComponentExtensions;
using static EnumNames<FFmpeg.AutoGen.VideoCodec>;
using static EventfulValueExtensions;
using static MixedValueExtensions;
using static UnityEventExtensions;
using LocalisationUnits;

public class PreferencesView : MonoBehaviour
{
    /// <summary>
    /// Awake reads this throughout, so injection must be complete before Awake runs.
    /// </summary>
    [Inject] public readonly IPreferences Preferences;

    [field: Header("Inputs"), SerializeField] public InputFieldView Bump { get; private set; }
    [field: SerializeField] public InputFieldView Step { get; private set; }
    [field: SerializeField] public InputFieldView Rotate { get; private set; }
    [field: SerializeField] public Slider DefaultObjectRotation { get; private set; }
    [field: SerializeField] public Slider ScreenDPIMultiplier { get; private set; }
    [field: SerializeField] public Slider ZoomSensitivity { get; private set; }
    [field: SerializeField] public Slider MoveSpeedBoost { get; private set; }
    [field: SerializeField] public Slider CameraFov { get; private set; }
    [field: SerializeField] public BinaryToggleField OrbitCameraShowPivot { get; private set; }
    [field: SerializeField] public BinaryToggleField SmoothScrolling { get; private set; }
    [field: SerializeField] public BinaryToggleField ScreenshotIncludeOverlay { get; private set; }
    [field: SerializeField] public InputFieldView ScreenshotWidth { get; private set; }
    [field: SerializeField] public InputFieldView ScreenshotHeight { get; private set; }
    [field: SerializeField] public BinaryToggleField VideoIncludeOverlay { get; private set; }
    [field: SerializeField] public InputFieldView VideoWidth { get; private set; }
    [field: SerializeField] public InputFieldView VideoHeight { get; private set; }
    [field: SerializeField] public DropdownFieldView VideoQuality { get; private set; }
    [field: SerializeField] public DropdownFieldView VideoCodec { get; private set; }
    [field: SerializeField] public DropdownFieldView VideoFrameRate { get; private set; }
    [field: SerializeField] public Slider VideoMaxFrameDelay { get; private set; }
    [field: SerializeField] public BinaryToggleField VideoImageSequence { get; private set; }
    [field: SerializeField] public BinaryToggleField InvertMouseY { get; private set; }

    /// <summary>
    /// These labels pair by index with VideoQualityValues: "Low" stores 1, "Medium" stores 2 and
    /// "High" stores 4. Both arrays must keep the same length and order.
    /// </summary>
    public readonly string[] VideoQualityOptions = new[] { "Low", "Medium", "High" };
    public readonly int[] VideoQualityValues = new[] { 1, 2, 4 };
    /// <summary>
    /// Frame rates are kept as text so they can serve directly as dropdown labels. They are parsed
    /// back to int when one is picked.
    /// </summary>
    public readonly string[] VideoFrameRateOptions = new[] { "24", "25", "30", "48", "50", "60" };

    protected virtual void Awake()
    {
        Bump.Label.Text = "Bump";
        // The field starts empty because the unit-aware text is filled in by UpdateUnitsLabels,
        // which the registration at the end of Awake runs straight away.
        Bump.Value = new InputFieldData("", "Enter amount", TMP_InputField.ContentType.Standard);
        Bump.Value.Text.OnValueChangedTo += mixed => InputStringToFloatEventLocalised(Bump, mixed.ValueOrDefault(), Preferences.Bump);
        Step.Label.Text = "Translation Snap";
        Step.Value = new InputFieldData("", "Enter amount", TMP_InputField.ContentType.Standard);
        Step.Value.Text.OnValueChangedTo += mixed => InputStringToFloatEventLocalised(Step, mixed.ValueOrDefault(), Preferences.Step);
        Rotate.Label.Text = "Rotation Snap (d)";
        // Unlike Bump and Step, Rotate is seeded with a plain ToString and parsed without
        // localisation.
        Rotate.Value = new InputFieldData(Preferences.Rotate.Value.ToString(), "Enter amount", TMP_InputField.ContentType.DecimalNumber);
        Rotate.Value.Text.OnValueChangedTo += mixed => InputStringToFloatEvent(Rotate, mixed.ValueOrDefault(), Preferences.Rotate);

        // Sliders bind directly to eventful values. The DPI multiplier is a global value and does
        // not come from IPreferences.
        ScreenDPIMultiplier.Bind(ScreenDPI.Multiplier);
        ZoomSensitivity.Bind(Preferences.Zoom);
        // This is the first read of the lazy pref in the shown code, so its project-specific key
        // is built here.
        DefaultObjectRotation.Bind(Preferences.DefaultObjectRotation);
        MoveSpeedBoost.Bind(Preferences.Boost);
        CameraFov.Bind(Preferences.CameraFov);

        OrbitCameraShowPivot.Label.Text = "Orbit Camera Show Pivot";
        OrbitCameraShowPivot.Set(Preferences.OrbitCameraShowPivot.Value, Preferences.OrbitCameraShowPivot.SetValue);
        SmoothScrolling.Label.Text = "Smooth Scrolling";
        SmoothScrolling.Set(Preferences.SmoothScrolling.Value, Preferences.SmoothScrolling.SetValue);
        ScreenshotIncludeOverlay.Label.Text = "Include Overlay";
        ScreenshotIncludeOverlay.Set(Preferences.ScreenshotIncludeOverlay.Value, Preferences.ScreenshotIncludeOverlay.SetValue);

        // Screenshot size lives in static values on the camera component, not in IPreferences. The
        // local is captured by the change handler below.
        EventfulValue<int> prefScreenshotWidth = VBArcGISCameraComponent.ScreenshotWidth;
        ScreenshotWidth.Label.Text = "Screenshot Width (px)";
        ScreenshotWidth.Value = new InputFieldData(prefScreenshotWidth.Value.ToString(), "Enter amount", TMP_InputField.ContentType.IntegerNumber);
        ScreenshotWidth.Value.Text.OnValueChangedTo += mixed => InputStringToIntEvent(ScreenshotWidth, mixed.ValueOrDefault(), prefScreenshotWidth);

        EventfulValue<int> prefScreenshotHeight = VBArcGISCameraComponent.ScreenshotHeight;
        ScreenshotHeight.Label.Text = "Screenshot Height (px)";
        ScreenshotHeight.Value = new InputFieldData(prefScreenshotHeight.Value.ToString(), "Enter amount", TMP_InputField.ContentType.IntegerNumber);
        ScreenshotHeight.Value.Text.OnValueChangedTo += mixed => InputStringToIntEvent(ScreenshotHeight, mixed.ValueOrDefault(), prefScreenshotHeight);

        VideoIncludeOverlay.Label.Text = "Include Overlay";
        VideoIncludeOverlay.Set(Preferences.VideoIncludeOverlay.Value, Preferences.VideoIncludeOverlay.SetValue);

        VideoCodec.Label.Text = "Video Codec";
        // The dropdown is seeded by finding the stored codec's position in the Values array. If
        // the stored codec is not in that array, IndexOf gives -1.
        VideoCodec.Set(Array.IndexOf(EnumNames<FFmpeg.AutoGen.VideoCodec>.Values, Preferences.VideoCodec.Value), EnumNames<FFmpeg.AutoGen.VideoCodec>.Names);
        // The selected index maps back through the same Values array, so it must stay in the same
        // order as Names.
        VideoCodec.Eventful.OnValueChangedTo += index => Preferences.VideoCodec.Value = EnumNames<FFmpeg.AutoGen.VideoCodec>.Values[index];

        VideoWidth.Label.Text = "Video Width (px)";
        VideoWidth.Value = new InputFieldData(Preferences.VideoWidth.Value.ToString(), "Enter amount", TMP_InputField.ContentType.IntegerNumber);
        VideoWidth.Value.Text.OnValueChangedTo += mixed => InputStringToIntEvent(VideoWidth, mixed.ValueOrDefault(), Preferences.VideoWidth);

        VideoHeight.Label.Text = "Video Height (px)";
        VideoHeight.Value = new InputFieldData(Preferences.VideoHeight.Value.ToString(), "Enter amount", TMP_InputField.ContentType.IntegerNumber);
        VideoHeight.Value.Text.OnValueChangedTo += mixed => InputStringToIntEvent(VideoHeight, mixed.ValueOrDefault(), Preferences.VideoHeight);

        VideoQuality.Label.Text = "Video Quality";
        // A stored quality not found in VideoQualityValues (for example 3) gives an index of -1.
        VideoQuality.Set(Array.IndexOf(VideoQualityValues, Preferences.VideoQuality.Value), VideoQualityOptions);
        VideoQuality.Eventful.OnValueChangedTo += index => Preferences.VideoQuality.Value = VideoQualityValues[index];

        VideoFrameRate.Label.Text = "Frame Rate";
        // This dropdown is seeded by text rather than by index: a stored 30 becomes "30", which
        // matches an option.
        VideoFrameRate.Set(Preferences.VideoFrameRate.Value.ToString(), VideoFrameRateOptions);
        // For example, index 2 reads "30" and stores 30.
        VideoFrameRate.Eventful.OnValueChangedTo += index => Preferences.VideoFrameRate.Value = int.Parse(VideoFrameRateOptions[index]);

        // The slider is seeded before its listener is added, so seeding does not write back. The
        // listener truncates the float, so 2500.7 is stored as 2500 ms.
        VideoMaxFrameDelay.value = Preferences.VideoMaxFrameDelayMilliseconds.Value;
        VideoMaxFrameDelay.onValueChanged.AddListener(value => Preferences.VideoMaxFrameDelayMilliseconds.Value = (int)value);

        VideoImageSequence.Label.Text = "Image Sequence";
        VideoImageSequence.Set(Preferences.VideoImageSequence.Value, Preferences.VideoImageSequence.SetValue);

        InvertMouseY.Label.Text = "Invert Mouse Y";
        InvertMouseY.Set(Preferences.InvertMouseY.Value, Preferences.InvertMouseY.SetValue);

        // Runs now to fill the Bump and Step text, then again on every unit change.
        LocalisationPrefs.Units.InvokeAndRegisterOnValueChanged(UpdateUnitsLabels);
    }
    protected virtual void OnDestroy()
    {
        // The units pref outlives this view, so the handler must be removed here or it would keep
        // pointing at a destroyed view.
        LocalisationPrefs.Units.OnValueChanged -= UpdateUnitsLabels;
    }

    private void UpdateUnitsLabels()
    {
        // Both fields are rewritten from the stored values, formatted in whichever units are now
        // selected.
        Bump.Value.Text.Value = Displaying.DisplayDistance(Preferences.Bump.Value);
        Step.Value.Text.Value = Displaying.DisplayDistance(Preferences.Step.Value);
    }

    /// <summary>
    /// The helper first tries a localised parse, which accepts text in the displayed distance
    /// format, and then falls back to a plain number check and parse. If both fail, the pref keeps
    /// its old value. In every case a deferred call then rewrites the field with the formatted
    /// stored value, so "abc" is replaced by the display text for the old value.
    /// </summary>
    private static void InputStringToFloatEventLocalised(InputFieldView inputField, string stringValue, IEventfulValue<float> pref)
    {
        if (Parsing.TryParseLocalised(stringValue, out float d))
        {
            pref.Value = d;
        }
        else if (InputFieldUtility.IsNumberInputValid(stringValue) && float.TryParse(stringValue, out d))
        {
            pref.Value = d;
        }

        DelayCall.AddUnique(() =>
        {
            // The view may be destroyed before the delayed call runs, and Unity's overloaded null
            // check catches that case.
            if (inputField != null)
                inputField.Text = Displaying.DisplayDistance(pref.Value);
        });
    }

    /// <summary>
    /// Valid input is stored as typed and the field is left as it is. Invalid input, such as
    /// "1.5x", resets the field at once to the stored value's plain text.
    /// </summary>
    private static void InputStringToFloatEvent(InputFieldView inputField, string stringValue, IEventfulValue<float> pref)
    {
        if (InputFieldUtility.IsNumberInputValid(stringValue) && float.TryParse(stringValue, out var f))
        {
            pref.Value = f;
        }
        else
        {
            inputField.Text = pref.Value.ToString();
        }
    }

    /// <summary>
    /// "1280" stores 1280. "12.5" fails int.TryParse, so the field reverts to the stored value.
    /// </summary>
    private static void InputStringToIntEvent(InputFieldView inputField, string stringValue, IEventfulValue<int> pref)
    {
        if (InputFieldUtility.IsNumberInputValid(stringValue) && int.TryParse(stringValue, out var i))
        {
            pref.Value = i;
        }
        else
        {
            inputField.Text = pref.Value.ToString();
        }
    }
}
