/*
 * Content hosted in a popup window. Enabling it asks PopupManager to open a window for it when
 * none is set yet. Disabling it destroys that window and tells the manager it closed, and
 * destroying it raises OnClose. SetTitle keeps an open window's title in step.
 */
using System;
using UnityEngine;

namespace WinDocky
{
    [DefaultExecutionOrder(-10010)]
    public class PopupContent : MonoBehaviour, IHasIdentifier
    {
        [field: SerializeField] public RectTransform Transform { get; private set; }
        [field: SerializeField] public string ID { get; private set; }
        [field: SerializeField] public string Title { get; private set; }
        [field: SerializeField] public PopupWindow CustomWindow { get; private set; }
        [field: SerializeField] public bool HasBlocker { get; private set; } = true;
        [field: SerializeField] public bool CloseOnBlockerClick { get; private set; } = true;

        public PopupWindow Window { get; set; }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action OnClose = () => { };
        public Func<bool> CanClose { get; set; } = () => true;

        protected virtual void OnValidate()
        {
            if (Transform == null)
            {
                Transform = GetComponent<RectTransform>();
            }

            // Gives the content a fresh GUID in the editor when the ID is blank; PopupManager keys
            // its registry by this ID.
            if (string.IsNullOrWhiteSpace(ID))
            {
                ID = Guid.NewGuid().ToString();
            }
        }

        protected virtual void OnEnable()
        {
            if (Window == null && PopupManager.Instance != null)
            {
                PopupManager.Instance.OpenWindow(this);
            }
        }

        protected virtual void OnDisable()
        {
            // The window is destroyed first, then the manager is told so it can re-sort the
            // remaining windows and drop this ID.
            if (Window != null)
            {
                Destroy(Window.gameObject);
            }

            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.OnCloseWindow(this);
            }
        }

        protected virtual void OnDestroy()
        {
            OnClose();
        }

        /// <summary>
        /// Only the stored title changes when no window is open.
        /// </summary>
        public void SetTitle(string title)
        {
            Title = title;
            if (Window != null)
            {
                Window.Title = title;
            }
        }
    }
}
