/*
 * In Awake it hooks the required sibling Button so that each click hides the configured target
 * object; if no target is set it only logs a warning.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WinDocky
{
    // Deactivates a given game object when the button is pressed
    [RequireComponent(typeof(Button))]
    public class DeactivateOnPress : MonoBehaviour
    {
        private Button _button;

        [field: SerializeField] public GameObject GameObjectToDeactivate { get; private set; }

        protected virtual void Awake()
        {
            if (GameObjectToDeactivate == null)
            {
                Debug.LogWarning("No GameObjectToDeactivate is present", this);
                // Returning here leaves the button with no listener, so later clicks do nothing.
                return;
            }

            _button = GetComponent<Button>();
            _button.onClick.AddListener(Deactivate);
        }

        private void Deactivate()
        {
            GameObjectToDeactivate.SetActive(false);
        }
    }
}
