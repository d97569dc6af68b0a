/*
 * Moves a UI element between its starting anchored position (shown) and that position plus a hide
 * offset (hidden), and records each frame whether the mouse is over it. Start stores the shown
 * position and applies the starting state. A Show or Hide called before Start uses a base position
 * of zero.
 */
using UnityEngine;

namespace VALVIDEX.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Showable : MonoBehaviour
    {
        [SerializeField] private bool _startShowing;
        [SerializeField] private Vector2 _hideOffset = Vector2.zero;
        private Vector2 _anchoredPosition;
        /// <summary>
        /// Both properties look up their component on every access; the camera property needs a
        /// Canvas above this object.
        /// </summary>
        private RectTransform _rectTransform => GetComponent<RectTransform>();
        private Camera _canvasCamera => GetComponentInParent<Canvas>().worldCamera;
        public bool Hovering { get; private set; }

        public void SetShowing(bool showing)
        {
            if (showing)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public void Show()
        {
            SetAnchoredPosition(_anchoredPosition);
        }

        public void Hide()
        {
            SetAnchoredPosition(_anchoredPosition + _hideOffset);
        }

        void Start()
        {
            _anchoredPosition = _rectTransform.anchoredPosition;
            if (_startShowing)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Without a camera, as on an overlay canvas, the screen point is tested with no camera.
        /// </summary>
        void Update()
        {
            if (_canvasCamera)
            {
                Hovering = RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, Input.mousePosition, _canvasCamera);
            }
            else
            {
                Hovering = RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, Input.mousePosition);
            }
        }

        private void SetAnchoredPosition(Vector2 vector2)
        {
            _rectTransform.anchoredPosition = vector2;
        }
    }
}
