/*
 * Unity view for project settings that turns button clicks, slider moves and text-field edits into
 * plain events for whoever controls the view. Listeners are wired in Awake. The three numeric
 * fields are then filled with default text, which goes through the same parsing handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VALVIDEX.View
{
    public class ProjectSettingsView : MonoBehaviour, IProjectSettingsView
    {
        [SerializeField] private Button UpdateProjectDataButton;
        [SerializeField] private Button EditProjectUsersButton;
        [SerializeField] private Button SetFromCurrentLocationButton;

        [SerializeField] private Slider GisGlobalTransparencySlider;
        [SerializeField] private Slider GisObjectTransparencySlider;

        [SerializeField] private TMP_InputField ObjectBumpInput;
        [SerializeField] private TMP_InputField ObjectTranslateSnapInput;
        [SerializeField] private TMP_InputField ObjectRotateSnapInput;
        
        private void Awake()
        {
            UpdateProjectDataButton.onClick.AddListener(() => OnUpdateProjectData?.Invoke());
            EditProjectUsersButton.onClick.AddListener(() => OnEditProjectUsers?.Invoke());
            SetFromCurrentLocationButton.onClick.AddListener(() => OnSetFromCurrentLocation?.Invoke());
            GisGlobalTransparencySlider.onValueChanged.AddListener((float value) => OnGisGlobalTransparencyChanged?.Invoke(value));
            GisObjectTransparencySlider.onValueChanged.AddListener((float value) => OnGisObjectTransparencyChanged?.Invoke(value));


            // Bump is entered in hundredths, so the default "10" is raised as 0.1.
            ObjectBumpInput.onValueChanged.AddListener((string value) => 
            {
                // Text that does not parse as a float, such as an empty field while typing, raises
                // nothing, so listeners keep the last valid value; parsing follows the current
                // culture's number format.
                if(float.TryParse(value, out float val))
                    OnObjectBumpValueChanged?.Invoke(val / 100f);
            });
            // Translate snap is also divided by 100, so the default "100" is raised as 1.0.
            ObjectTranslateSnapInput.onValueChanged.AddListener((string value) => 
            {
                if(float.TryParse(value, out float val))
                    OnObjectTranslateSnapValueChanged?.Invoke(val / 100f);
            });
            // Rotate snap is passed through unscaled, so the default "15" is raised as 15.
            ObjectRotateSnapInput.onValueChanged.AddListener((string value) => 
            {
                if(float.TryParse(value, out float val))
                    OnObjectRotateSnapValueChanged?.Invoke(val);
            });
            // Defaults are set only after the listeners are attached, so assigning the text runs
            // it through the handlers above.
            ObjectBumpInput.text = "10";
            ObjectTranslateSnapInput.text = "100";
            ObjectRotateSnapInput.text = "15";
        }
        
        /// <summary>
        /// Each event starts with an empty delegate, so it has a handler even before any controller
        /// subscribes.
        /// </summary>
        public event Action OnUpdateProjectData = delegate { };
        public event Action OnEditProjectUsers = delegate { };
        public event Action OnSetFromCurrentLocation = delegate { };
        public event Action<float> OnGisGlobalTransparencyChanged = delegate { };
        public event Action<float> OnGisObjectTransparencyChanged = delegate { };
        public event Action<float> OnObjectBumpValueChanged = delegate { };
        public event Action<float> OnObjectTranslateSnapValueChanged = delegate { };
        public event Action<float> OnObjectRotateSnapValueChanged = delegate { };
    }
}
