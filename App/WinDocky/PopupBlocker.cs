/*
 * Full-screen click catcher placed behind a popup. Set moves it under the root canvas of the
 * popup's canvas, stretches it over that canvas and sorts it one below the popup on the same
 * sorting layer. Clicks outside the popup therefore land here and are passed to OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    public class PopupBlocker : MonoBehaviour, IPointerClickHandler
    {
        [field: SerializeField] public RectTransform Transform { get; private set; }
        [field: SerializeField] public Canvas Canvas { get; private set; }

        public Action OnClick { get; set; }

        public int SortingOrder
        {
            get => Canvas.sortingOrder;
            set => Canvas.sortingOrder = value;
        }

        /// <summary>
        /// Fills missing references in the editor from this object's RectTransform and the first
        /// Canvas in its hierarchy.
        /// </summary>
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
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }

        public void Set(Canvas popupCanvas)
        {
            Transform.SetParent(popupCanvas.rootCanvas.transform, false);
            Transform.SetStretched();

            Canvas.overrideSorting = true;
            Canvas.sortingLayerID = popupCanvas.sortingLayerID;
            // One below the popup, so a popup at order 12 gives the blocker 11.
            Canvas.sortingOrder = popupCanvas.sortingOrder - 1;
            name = $"{popupCanvas.name} Blocker";
        }
    }
}
