/*
 * A list row with a main toggle, text labels and a strip of extra buttons and toggles cloned from
 * templates. Awake hides the templates, hooks up the main toggle and creates the Buttons and
 * Toggles lists, so AddButton and AddToggle must not run before it. Each clone reports back
 * through the row, which raises the event again with itself as the first argument, so a list of
 * rows can share one handler.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    public class MultiActionItemView : MonoBehaviour
    {
        public delegate void ToggleDelegate(MultiActionItemView item, bool isOn);
        public delegate void MultiButtonDelegate(MultiActionItemView item, MultiActionItemButtonView button);
        public delegate void MultiToggleDelegate(MultiActionItemView item, MultiActionItemToggleView toggle, bool isOn);

        [SerializeField] private Toggle _toggle;
        [SerializeField] private TextMeshProUGUI _text;
        /// <summary>
        /// A fixed array of labels that SetText(string[]) fills in order.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] _texts = new TextMeshProUGUI[0];
        [SerializeField] private RectTransform _buttonParent;
        [SerializeField] private MultiActionItemButtonView _buttonTemplate;
        [SerializeField] private MultiActionItemToggleView _toggleTemplate;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised with no subscribers.
        /// </summary>
        public event ToggleDelegate onToggleClick = (MultiActionItemView mai, bool isOn) => { };
        public event MultiButtonDelegate onMultiButtonClick = (MultiActionItemView mai, MultiActionItemButtonView maib) => { };
        public event MultiToggleDelegate onMultiToggleClick = (MultiActionItemView mai, MultiActionItemToggleView maib, bool isOn) => { };

        public List<MultiActionItemButtonView> Buttons { get; private set; }
        public List<MultiActionItemToggleView> Toggles { get; private set; }

        protected virtual void Awake()
        {
            _buttonTemplate?.gameObject.SetActive(false);
            _toggleTemplate?.gameObject.SetActive(false);
            _toggle.onValueChanged.AddListener((bool isOn) => onToggleClick(this, isOn));
            Buttons = new List<MultiActionItemButtonView>();
            Toggles = new List<MultiActionItemToggleView>();
        }

        private void OnMultiButtonClick(MultiActionItemButtonView button)
        {
            onMultiButtonClick(this, button);
        }

        private void OnMultiToggleClick(MultiActionItemToggleView toggle, bool isOn)
        {
            onMultiToggleClick(this, toggle, isOn);
        }

        public void SetText(string text)
        {
            _text.text = text;
        }

        /// <summary>
        /// Writes only as many labels as both arrays allow: three texts into two labels set two and
        /// drop the third, and labels with no text stay unchanged.
        /// </summary>
        public void SetText(string[] texts)
        {
            for (int i = 0; i < texts.Length && i < _texts.Length; i++)
            {
                _texts[i].text = texts[i];
            }
        }

        /// <summary>
        /// InitActive and SetIsOnWithNotify both set the property, which raises onToggleClick when
        /// the state changes; SetIsOn stays silent.
        /// </summary>
        public void InitActive(bool active)
        {
            _toggle.isOn = active;
        }

        public void SetIsOn(bool active)
        {
            _toggle.SetIsOnWithoutNotify(active);
        }

        public void SetIsOnWithNotify(bool active)
        {
            _toggle.isOn = active;
        }

        /// <summary>
        /// Returns null when there is no template. The template is active only around Instantiate,
        /// so the clone starts active while the template itself stays hidden.
        /// </summary>
        public MultiActionItemButtonView AddButton(MultiActionItemButtonData buttonData)
        {
            if (!_buttonTemplate) return null;

            _buttonTemplate.gameObject.SetActive(true);
            var button = Instantiate(_buttonTemplate, _buttonParent, false);
            // Subscribed before Set, so the row hears the clone's clicks.
            button.onClick += OnMultiButtonClick;
            button.Set(buttonData);

            Buttons.Add(button);

            _buttonTemplate.gameObject.SetActive(false);
            return button;
        }

        public MultiActionItemToggleView AddToggle(MultiActionItemToggleData toggleData)
        {
            if (!_toggleTemplate) return null;

            _toggleTemplate.gameObject.SetActive(true);
            var toggle = Instantiate(_toggleTemplate, _buttonParent, false);
            // Because this subscription comes before Set, onMultiToggleClick fires during this
            // call when the data's IsOn differs from the template's state, before the toggle is in
            // Toggles.
            toggle.onValueChange += OnMultiToggleClick;
            toggle.Set(toggleData);

            Toggles.Add(toggle);

            _toggleTemplate.gameObject.SetActive(false);
            return toggle;
        }
    }
}
