/*
 * Passes the Step and Rotate preference values to SetObjectTranslateStepValue and
 * SetObjectRotateStepValue, once at construction and again on every change, until Dispose detaches
 * both handlers.
 */
using System;
using RuntimeGizmos;

namespace VALVIDEX.Placement
{
    public partial class TransformSnapSettingsController : IDisposable
    {
        public readonly IPreferences Preferences;
        public readonly ITransformGizmo TransformGizmo;

        public TransformSnapSettingsController(IPreferences preferences, ITransformGizmo transformGizmo)
        {
            Preferences = preferences;
            TransformGizmo = transformGizmo;

            Preferences.Step.OnValueChangedTo += SetObjectTranslateStepValue;
            Preferences.Rotate.OnValueChangedTo += SetObjectRotateStepValue;

            // Current values are applied at once, so the settings hold before any change event
            // fires.
            SetObjectTranslateStepValue(Preferences.Step.Value);
            SetObjectRotateStepValue(Preferences.Rotate.Value);
        }

        public void Dispose()
        {
            // Without Dispose, the preferences keep delegates to this controller.
            Preferences.Step.OnValueChangedTo -= SetObjectTranslateStepValue;
            Preferences.Rotate.OnValueChangedTo -= SetObjectRotateStepValue;
        }
    }
}
