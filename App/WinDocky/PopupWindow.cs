/*
 * Frames a piece of popup content in a window with its own sorting canvas, title label and close
 * button. Assigning Content moves the content under ContentRoot. Unless the content supplies a
 * custom window, it also copies the content's rect onto the window and stretches the content. It
 * then creates, updates or removes a blocker to match the content's settings. Closing asks the
 * content first, and destroying the window also destroys its blocker and raises OnClose.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WinDocky
{
    public class PopupWindow : MonoBehaviour, IPointerDownHandler
    {
        [field: SerializeField] public RectTransform Transform { get; private set; }
        [field: SerializeField] public Canvas Canvas { get; private set; }
        [field: SerializeField] public Button CloseButton { get; private set; }
        [field: SerializeField] public TMP_Text Label { get; private set; }
        [field: SerializeField] public Transform ContentRoot { get; private set; }
        [field: SerializeField] public PopupBlocker BlockerPrefab { get; private set; }

        private PopupBlocker _blocker;
        private PopupContent _content;

        public string Title
        {
            get => Label.text;
            set
            {
                Label.text = value;
                // Content must be assigned before Title is set, because the object name is built
                // from Content.Title, not from value.
                name = "PopupWindow " + Content.Title;
            }
        }

        public PopupContent Content
        {
            get => _content;
            set
            {
                _content = value;
                Title = Content.Title;

                if (Content.CustomWindow == null)
                {
                    // The window takes the content's rect while the content still has its own
                    // layout, before it is reparented and stretched.
                    Transform.CopyFromRect(Content.Transform);
                }

                Content.Window = this;
                // Passing false keeps the content's local values, so it is placed inside
                // ContentRoot instead of keeping its world position.
                Content.Transform.SetParent(ContentRoot, false);
                if (Content.CustomWindow == null)
                {
                    Content.Transform.SetStretched();
                }
                SetBlocker();

                if (CloseButton != null)
                {
                    // The close button is hidden only for content that has a blocker and does not
                    // close on blocker clicks.
                    CloseButton.gameObject.SetActive(!Content.HasBlocker || Content.CloseOnBlockerClick);
                }
            }
        }

        public int SortingOrder
        {
            get => Canvas.sortingOrder;
            set
            {
                Canvas.sortingOrder = value;
                if (_blocker != null)
                {
                    // The blocker sits one order below the window, so it lies between the window
                    // and what is behind it. For example, order 29000 puts the blocker at 28999.
                    _blocker.SortingOrder = value - 1;
                }
            }
        }

        public event Action OnClose = delegate { };

        protected virtual void OnValidate()
        {
            if (Transform == null)
            {
                Transform = GetComponent<RectTransform>();
            }

            if (Canvas == null)
            {
                Canvas = GetComponentInChildren<Canvas>();
            }

            if (CloseButton == null)
            {
                CloseButton = GetComponentInChildren<Button>();
            }

            if (Label == null)
            {
                Label = GetComponentInChildren<TMP_Text>();
            }
        }

        protected virtual void Awake()
        {
            Canvas.overrideSorting = true;
            // Override sorting with a high order draws the popup above canvases using ordinary
            // orders.
            Canvas.sortingOrder = 29000;

            if (CloseButton != null)
            {
                CloseButton.onClick.AddListener(Close);
            }
        }

        public void Close()
        {
            // The content's CanClose can veto closing, in which case the window stays open.
            // Content must already be assigned.
            if (_content.CanClose())
            {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_blocker != null)
            {
                // The blocker is created without a parent, so it is a separate root object and is
                // not destroyed along with the window.
                Destroy(_blocker.gameObject);
            }

            OnClose();
        }

        private void SetBlocker()
        {
            if (Content.HasBlocker)
            {
                if (_blocker == null)
                {
                    // A blocker is created once and reused when the content changes.
                    _blocker = Instantiate(BlockerPrefab);
                }

                _blocker.Set(Canvas);
                // Clicking the blocker closes the window only when the content allows it;
                // otherwise clicks do nothing.
                _blocker.OnClick = Content.CloseOnBlockerClick ? Close : null;
            }
            else
            {
                if (_blocker != null)
                {
                    Destroy(_blocker.gameObject);
                }
            }
        }

        /// <summary>
        /// This empty handler makes presses inside the window stop here, so they do not reach
        /// pointer-down handlers on its parents.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData pointer)
        {
        }
    }
}
