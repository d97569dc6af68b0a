using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    /// <summary>
    /// Links a Toggle to the lifetime of one T instance. A click creates the instance from Prefab
    /// under Parent, recreates it if it is not configured, or closes it. One frame later the toggle
    /// is forced to match whether an instance exists. _ignoreEvents keeps this class from reacting
    /// to the value changes it makes itself.
    /// </summary>
    public abstract class ViewToggle<T> : MonoBehaviour
        where T : MonoBehaviour
    {
        [field: SerializeField] public Toggle Toggle { get; private set; }
        [field: SerializeField] public virtual T Prefab { get; private set; }
        [field: SerializeField] public Transform Parent { get; protected set; }
        [Tooltip("Leave this empty if using a prefab")]
        [field: SerializeField] public T Instance { get; protected set; }

        public abstract bool IsInstanceConfigured { get; }

        private int _ignoreEvents;

        protected virtual void OnValidate()
        {
            if (Toggle == null)
            {
                Toggle = GetComponent<Toggle>();
            }
        }

        protected virtual void Awake()
        {
            if (Toggle == null)
            {
                return;
            }

            Toggle.onValueChanged.AddListener(OnToggleChanged);

            if (Instance == null)
            {
                // Without an instance assigned in the inspector, the toggle starts off.
                ToggleWithoutEvent(false);
            }
        }

        protected virtual void OnDestroy()
        {
            if (Toggle == null)
            {
                return;
            }

            Toggle.onValueChanged.RemoveListener(OnToggleChanged);
        }

        /// <summary>
        /// Ignores isActive and decides from the instance state. An active instance is closed. An
        /// inactive one is kept only if FocusInstance returns true, which the base version never
        /// does.
        /// </summary>
        private void OnToggleChanged(bool isActive)
        {
            if (_ignoreEvents > 0)
            {
                return;
            }

            if (Instance == null)
            {
                OpenInstance();
            }
            else if (!IsInstanceConfigured)
            {
                CloseInstance();
                OpenInstance();
            }
            else if (Instance.gameObject.activeInHierarchy || !FocusInstance())
            {
                CloseInstance();
            }

            // The toggle value is corrected after one frame, so the click's own value is
            // overwritten with whether an instance remains. StartCoroutine needs this component to
            // be active.
            StartCoroutine(DelayedUpdateToggleState());
        }

        public virtual void OpenInstance()
        {
            Instance = Instantiate(Prefab, Parent, false);
        }

        public virtual bool FocusInstance()
        {
            return false;
        }

        public void CloseInstance()
        {
            if (Instance == null)
            {
                return;
            }

            Destroy(Instance.gameObject);
            Instance = null;
        }

        private IEnumerator DelayedUpdateToggleState()
        {
            yield return null;
            ToggleWithoutEvent(Instance != null);
        }

        /// <summary>
        /// Sets the value silently, then invokes onValueChanged by hand so other listeners still
        /// hear it, while the counter makes OnToggleChanged skip. The counter allows nesting, and
        /// finally restores it even if a listener throws.
        /// </summary>
        public void ToggleWithoutEvent(bool setOn)
        {
            if (Toggle == null)
            {
                return;
            }

            _ignoreEvents++;
            try
            {
                Toggle.SetIsOnWithoutNotify(setOn);
                Toggle.onValueChanged.Invoke(setOn);
            }
            finally
            {
                _ignoreEvents--;
            }
        }
    }
}
