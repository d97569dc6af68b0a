/*
 * A panel on its own canvas that hides itself in Awake. On Show it moves near the mouse and fills
 * in a name, an optional extra name, info text and a border colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.Programme.UI
{
    [RequireComponent(typeof(Canvas))]
    public class TimelinePopup : MonoBehaviour, ITimelinePopup
    {
        [field: Header("Text Elements")]
        [field: SerializeField]
        public TMP_Text NameLabel { get; private set; }

        [field: SerializeField]
        public TMP_Text ExtraLabel { get; private set; }

        [field: SerializeField]
        public TMP_Text InfoText { get; private set; }

        [field: Header("Border Color")]
        [field: SerializeField]
        public Image BorderColor { get; private set; }
        
        private Canvas _rootCanvas;
        private RectTransform _canvasRect;

        void Awake()
        {
            gameObject.SetActive(false);
            _rootCanvas = GetComponent<Canvas>().rootCanvas;
            _canvasRect = _rootCanvas.GetComponent<RectTransform>();
        }

        public void Show(string labelName, string extraName, string taskInfo, Color taskColour, RectTransform target = null)
        {
            gameObject.SetActive(true);

            // Converts the mouse into the root canvas's local space; worldCamera is null for an
            // overlay canvas, which these utility calls accept.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRect, Input.mousePosition, _rootCanvas.worldCamera, out var globalPos);
            
            if (target != null)
            {
                // With a target, x still follows the mouse but y snaps to the target's pivot,
                // converted from world to screen to canvas space.
                var worldPos = target.TransformPoint(new Vector3(0f, 0f, 0f));
                var screenPos = RectTransformUtility.WorldToScreenPoint(_rootCanvas.worldCamera, worldPos);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRect, screenPos, _rootCanvas.worldCamera, out var localPos);
                globalPos.y = localPos.y;
            }
            else
            {
                globalPos.y += 5f; // Offset above the mouse position.
            }

            // Converts the canvas-local point back to world space, because transform.position is
            // in world units.
            transform.position = _rootCanvas.transform.TransformPoint(globalPos);

            NameLabel.text = labelName;
            // Hides the extra label when its name is null or empty.
            ExtraLabel.gameObject.SetActive(!string.IsNullOrEmpty(extraName));
            ExtraLabel.text = extraName;
            InfoText.text = taskInfo;
            BorderColor.color = taskColour;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
