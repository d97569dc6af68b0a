/*
 * Resizes a panel when a handle is dragged, along one or both axes, within a minimum and a maximum
 * size. The axis flags choose which axes change and which of the three icons is shown.
 * Pointer-down stores the panel's size and the pointer's local point. Each drag step adds the
 * pointer's offset, signed by the pivot, to the stored size, clamps it and applies it to the
 * enabled axes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    public class ResizeableModal : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        [Header("Resize Axis")]
        public bool xAxis = false;
        public bool yAxis = false;
        [Header("Min/Max Size")]
        public Vector2 minSize = new Vector2(100, 100);
        public Vector2 maxSize = new Vector2(500, 600);
        [Header("Resizable Panel")]
        [SerializeField] private RectTransform _resizeablePanel;
        [Header("Icons")]
        [SerializeField] private Image _verticalIcon;
        [SerializeField] private Image _horizontalIcon;
        [SerializeField] private Image _diagonalIcon;
        private Vector2 _originalLocalPointerPosition;
        private Vector2 _originalSizeDelta;

        private static readonly Vector3[] corners = new Vector3[4];

        /// <summary>
        /// Shows at most one icon: vertical, horizontal or diagonal, and none when neither axis is
        /// enabled.
        /// </summary>
        private void Awake()
        {
            _verticalIcon.gameObject.SetActive(!xAxis && yAxis);
            _horizontalIcon.gameObject.SetActive(xAxis && !yAxis);
            _diagonalIcon.gameObject.SetActive(xAxis && yAxis);
        }

        public void OnPointerDown(PointerEventData data)
        {
            if (_resizeablePanel == null) return;

            _originalSizeDelta = _resizeablePanel.sizeDelta;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_resizeablePanel, data.position, data.pressEventCamera, out _originalLocalPointerPosition);
            _resizeablePanel.GetLocalCorners(corners);
        }

        public void OnDrag(PointerEventData data)
        {
            if (_resizeablePanel == null) return;

            var pivot = _resizeablePanel.pivot;
            // A pivot above 0 on an axis means moving the pointer toward lower coordinates makes
            // the panel bigger. A pivot of exactly 0 means moving it toward higher coordinates
            // makes it bigger.
            int pivotOffsetX = pivot.x > 0 ? -1 : 1;
            int pivotOffsetY = pivot.y > 0 ? -1 : 1;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_resizeablePanel, data.position, data.pressEventCamera, out Vector2 localPointerPosition);

            var offsetToOriginal = localPointerPosition - _originalLocalPointerPosition;
            // Example: pivot (1,0), a stored size of (300,200) and a pointer offset of (-50,40)
            // give (350,240), which is inside the default range of 100–500 by 100–600.
            Vector2 sizeDelta = _originalSizeDelta + new Vector2(pivotOffsetX * offsetToOriginal.x, pivotOffsetY * offsetToOriginal.y);

            sizeDelta = new Vector2(
                Mathf.Clamp(sizeDelta.x, minSize.x, maxSize.x),
                Mathf.Clamp(sizeDelta.y, minSize.y, maxSize.y)
            );

            // The size, which started from sizeDelta, is applied as the full rect size on each
            // enabled axis; the two are equal when the panel's anchors meet at one point.
            if (yAxis) _resizeablePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeDelta.y);
            if (xAxis) _resizeablePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeDelta.x);
        }
    }
}
