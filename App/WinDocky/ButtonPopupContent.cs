/*
 * Makes a button open a tab's content: Awake hooks the button's click so that each press asks the
 * shared TabContentManager to fetch or create the content with this TabContent's ID and focus it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WinDocky
{
    [RequireComponent(typeof(Button))]
    public class ButtonPopupContent : MonoBehaviour
    {
        Button _button;
        static TabContentManager ContentManager => TabContentManager.Instance;

        [field: SerializeField] public TabContent TabContent { get; private set; }

        protected virtual void Awake()
        {
            if (ContentManager == null)
            {
                Debug.LogWarning("No TabContentManager is present", this);
                // Returning here adds no listener, so the button does nothing when clicked.
                return;
            }

            _button = GetComponent<Button>();
            _button.onClick.AddListener(OpenContent);
        }

        void OpenContent()
        {
            TabContentManager.Instance.GetOrCreateContentInstanceAndFocus(TabContent.ID, out _);
        }
    }
}
