/*
 * Shows a target Showable once the pointer has stayed over this element or the target for a delay,
 * and hides it a delay after the pointer leaves both. Update sets the combined hover state, whose
 * setter restarts the timer; LateUpdate then moves the timer on and sets the alpha of an optional
 * Image from it. Disabling the component freezes the timer and leaves the target as it is.
 */
using UnityEngine;

namespace VALVIDEX.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ShowableShowOnHover : MonoBehaviour
    {
        [SerializeField] private float _showDelay;
        [SerializeField] private float _hideDelay;
        [SerializeField] private Showable _targetShowable;
        /// <summary>
        /// _timer counts up toward _showDelay while hovering and down from _hideDelay after the
        /// pointer leaves.
        /// </summary>
        private bool _hovering;
        private float _timer;
        private RectTransform _rectTransform;
        private UnityEngine.UI.Image _image;
        private Camera _canvasCamera;

        public bool Hovering
        {
            get
            {
                return _hovering;
            }
            // Acts only when the value changes. Entering sets the timer to 0; leaving loads the
            // hide delay, and a delay of 0 or less hides the target at once.
            private set
            {
                if (_hovering != value)
                {
                    if (value)
                    {
                        _timer = 0f;
                    }
                    else
                    {
                        _timer = _hideDelay;
                        if (_timer <= 0f)
                        {
                            _targetShowable.Hide();
                        }
                    }
                    _hovering = value;
                }
            }
        }

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _image = GetComponent<UnityEngine.UI.Image>();
            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
        }

        void Update()
        {
            if (_canvasCamera)
            {
                // Counting the target's own hover keeps it open while the pointer moves from this
                // element onto it.
                Hovering = RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, Input.mousePosition, _canvasCamera) || _targetShowable.Hovering;
            }
            else
            {
                Hovering = RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, Input.mousePosition) || _targetShowable.Hovering;
            }
        }

        private void LateUpdate()
        {
            // Example: with a _showDelay of 0.5 at 60 fps the timer passes 0.5 after about 30
            // frames, the target is shown and counting stops. The check for 0 lets a zero delay
            // still take one step and show the target.
            if (_hovering && (_timer < _showDelay || _timer == 0f))
            {
                _timer += Time.deltaTime;
                if (_timer >= _showDelay)
                {
                    _targetShowable.Show();
                }
            }
            else if (!_hovering && _timer > 0f)
            {
                // With a _hideDelay of 0.3 the target is hidden about 0.3 s after the pointer
                // leaves, unless it comes back first.
                _timer -= Time.deltaTime;
                if (_timer <= 0f)
                {
                    _targetShowable.Hide();
                }
            }
            if (_image)
            {
                // Alpha is the timer divided by _showDelay. Holding for 0.25 s of a 0.5 s delay
                // gives 0.5. A _showDelay of 0 gives 1 while the timer is above 0.
                float t = _showDelay > 0f ? Mathf.Max(_timer, 0f) / _showDelay : (_timer > 0f ? 1f : 0f);
                var color = _image.color;
                color.a = t;
                _image.color = color;
            }
        }
    }
}
