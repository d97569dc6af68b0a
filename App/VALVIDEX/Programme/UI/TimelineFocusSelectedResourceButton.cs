/*
 * A button that asks the resource rows controller to focus the last selected programme resource,
 * and is interactable only while one is selected.
 */
using VALVIDEX.Controller;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace VALVIDEX.Programme.UI
{
    [RequireComponent(typeof(Button))]
    public class TimelineFocusSelectedResourceButton : MonoBehaviour
    {
        [Inject]
        public readonly IResourceTimelineRowsController TimelineRowController;
        
        [Inject]
        public readonly ILastSelectedProgrammeResource ResourceSelection;

        private Button _button;

        protected virtual void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnButtonClicked);
            ResourceSelection.OnValueChanged += OnResourceSelectionChanged;
            // Sets the starting interactable state instead of waiting for the first change event.
            OnResourceSelectionChanged();
        }

        protected virtual void OnDestroy()
        {
            ResourceSelection.OnValueChanged -= OnResourceSelectionChanged;
        }

        private void OnResourceSelectionChanged()
        {
            _button.SetInteractable(ResourceSelection.Value != null);
        }

        private void OnButtonClicked()
        {
            // Makes no call when nothing is selected at click time.
            if (ResourceSelection.Value == null)
            {
                return;
            }

            TimelineRowController.FocusResource(ResourceSelection.Value);
        }
    }
}
