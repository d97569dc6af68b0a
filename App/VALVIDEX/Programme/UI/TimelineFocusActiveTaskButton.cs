/*
 * A button that asks the task rows controller to focus the active task, and is interactable only
 * while an active task exists.
 */
using VALVIDEX.Controller;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace VALVIDEX.Programme.UI
{
    [RequireComponent(typeof(Button))]
    public class TimelineFocusActiveTaskButton : MonoBehaviour
    {
        [Inject]
        public readonly ITaskTimelineRowsController TimelineRowController;

        [Inject]
        public readonly IActiveTask ActiveTask;

        private Button _button;

        protected virtual void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnButtonClicked);
            this.ActiveTask.OnValueChanged += OnActiveTaskChanged;
            // Called once here so the button starts in the right state before any change event.
            OnActiveTaskChanged();
        }

        protected virtual void OnDestroy()
        {
            this.ActiveTask.OnValueChanged -= OnActiveTaskChanged;
        }

        private void OnActiveTaskChanged()
        {
            _button.SetInteractable(this.ActiveTask.Value != null);
        }

        private void OnButtonClicked()
        {
            // Covers a click that arrives after the task has been cleared.
            if (this.ActiveTask.Value == null)
            {
                return;
            }

            TimelineRowController.FocusTask(this.ActiveTask.Value);
        }
    }
}
