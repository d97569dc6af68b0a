/*
 * A toggle that opens and tracks a popup content instance made from a prefab. It listens to the
 * popup manager for instances with the prefab's ID, so its state follows popups opened or closed
 * elsewhere. Opening places the popup next to the toggle according to PopupAnchor. Without a valid
 * anchor, it places the popup centred on the root canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    public class TogglePopupContent : ViewToggle<PopupContent>
    {
        [field: SerializeField] public PopupAnchor PopupAnchor { get; private set; }

        private const int Spacing = 2;

        protected override void OnValidate()
        {
            base.OnValidate();

            // Makes sure an anchor object exists, so Awake and OpenInstance can read it.
            PopupAnchor ??= new PopupAnchor();
        }

        protected override void Awake()
        {
            base.Awake();

            if (Parent == null)
            {
                // The parent defaults to the toggle's own parent, so an anchored popup becomes a
                // sibling of the toggle.
                Parent = Toggle.transform.parent.GetComponent<RectTransform>();
            }

            ContentManager.RegisterOnInstanceCreatedOrDestroyedAndTryInvoke(Prefab.ID, OnInstanceCreatedOrDestroyed);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (ContentManager != null)
            {
                ContentManager.OnInstanceCreatedOrDestroyed -= OnInstanceCreatedOrDestroyed;
            }
        }

        private static PopupManager ContentManager => PopupManager.Instance;

        /// <summary>
        /// The instance counts as configured once a window has been assigned to it.
        /// </summary>
        public override bool IsInstanceConfigured => Instance.Window != null;

        private void OnInstanceCreatedOrDestroyed(PopupContent content, bool created)
        {
            if (content.ID == Prefab.ID)
            {
                // Adopts the instance and mirrors its creation or destruction in the toggle state
                // without raising the toggle's event.
                Instance = content;
                ToggleWithoutEvent(created);
            }
        }

        public override void OpenInstance()
        {
            if (PopupAnchor.IsValid)
            {
                Instance = PopupAnchor.Instantiate(Prefab, Parent);
                // Placing the popup right after the toggle among its siblings draws it on top of
                // the toggle.
                Instance.transform.SetSiblingIndex(Toggle.transform.GetSiblingIndex() + 1);
                // Offsets from the toggle's centre by half its size, adjusted by Spacing. For
                // example, a 40 by 20 toggle at (100, 50) with a right and top anchor gives (122,
                // 58). An anchor component other than exactly 0 or 1 leaves that axis at the
                // toggle's centre.
                Vector2 sizeOverTwo = Toggle.GetComponent<RectTransform>().sizeDelta / 2;
                Vector3 applied = Toggle.transform.localPosition;
                if (PopupAnchor.anchor.x == 0) // left
                {
                    applied.x -= sizeOverTwo.x - Spacing;
                }
                else if (PopupAnchor.anchor.x == 1) // right
                {
                    applied.x += sizeOverTwo.x + Spacing;
                }
                if (PopupAnchor.anchor.y == 0) // bottom
                {
                    applied.y -= sizeOverTwo.y + Spacing;
                }
                else if (PopupAnchor.anchor.y == 1) // top
                {
                    applied.y += sizeOverTwo.y - Spacing;
                }
                Instance.Window.transform.localPosition = applied;
            }
            else
            {
                Transform root = GetComponentInParent<Canvas>().rootCanvas.transform;
                bool active = Prefab.gameObject.activeSelf;
                // The prefab is briefly deactivated so the clone starts inactive and does not run
                // Awake until it is centred. The prefab's own active state is restored afterwards.
                Prefab.gameObject.SetActive(false);
                Instance = Instantiate(Prefab, root);
                Instance.Transform.SetCentered();
                Prefab.gameObject.SetActive(active);
                Instance.gameObject.SetActive(true);
            }
        }
    }
}
