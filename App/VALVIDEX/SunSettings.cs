/*
 * Sun preferences stored under LocalPrefs keys and shown through attributes: DisplayName labels
 * the shown fields, and HideField hides the raw values. Rotation and intensity are edited through
 * sliders. The constructor derives the Rotation and Intensity values from those sliders' values
 * with CreateUnMixed.
 */
using Deets;

namespace VALVIDEX
{
    public class SunSettings : ISunSettings
    {
        [field: DisplayName("Sun Shadows")]
        public EventfulValue<bool> Shadows { get; } = LocalPrefs.Bool.Get("PreferencesViewController.SunShadows", true);
        [field: DisplayName("Sun Auto Rotation")]
        public EventfulValue<bool> Auto { get; } = LocalPrefs.Bool.Get("PreferencesViewController.SunAuto", false);
        [HideField]
        public EventfulValue<float> Rotation { get; }

        [DisplayName("Sun Manual Rotation")]
        private readonly SliderData RotationSlider = new SliderData(0, 360, LocalPrefs.Float.Get("PreferencesViewController.SunRotation", 180).CreateMixed(), SliderWrapMode.Clamped, true);

        [HideField]
        public EventfulValue<float> Intensity { get; }
        /// <summary>
        /// Reads the same key and default as the intensity slider's own preference.
        /// </summary>
        public LocalPrefs.ILocalPref<float> SunIntensity { get; } = LocalPrefs.Float.Get("PreferencesViewController.SunIntensity", 1);
        [DisplayName("Sun Intensity")]
        private readonly SliderData IntensitySlider = new SliderData(0f, 4, LocalPrefs.Float.Get("PreferencesViewController.SunIntensity", 1).CreateMixed(), SliderWrapMode.Clamped, false);


        public SunSettings()
        {
            Rotation = RotationSlider.Value.CreateUnMixed();
            Intensity = IntensitySlider.Value.CreateUnMixed();
        }
    }
}
