// Stand-in for UnityEngine.UI.Extensions: AutoCompleteComboBox, a text input with a drop-down panel of the
// available options; typing keeps in the panel only the options that contain the text, and clicking an option
// takes it. Without a prefab the stand-in makes its own parts: Overlay/ScrollPanel/Items and an inactive
// ItemTemplate (a Button with a "Text" child); the text input is the first TMP_InputField among its children.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Events;

[assembly: UnityEngine.StandInAssembly]

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(RectTransform))]
    public class AutoCompleteComboBox : MonoBehaviour
    {
        [Serializable] public class SelectionChangedEvent : UnityEvent<string, bool> { }
        [Serializable] public class SelectionTextChangedEvent : UnityEvent<string> { }
        [Serializable] public class SelectionValidityChangedEvent : UnityEvent<bool> { }

        public Color disabledTextColor;
        public List<string> AvailableOptions = new List<string>();
        public bool InputColorMatching;
        public Color ValidSelectionTextColor = Color.green;
        public Color MatchingItemsRemainingTextColor = Color.black;
        public Color NoItemsRemainingTextColor = Color.red;
        public SelectionTextChangedEvent OnSelectionTextChanged = new SelectionTextChangedEvent();
        public SelectionValidityChangedEvent OnSelectionValidityChanged = new SelectionValidityChangedEvent();
        public SelectionChangedEvent OnSelectionChanged = new SelectionChangedEvent();

        protected bool _isPanelActive;
        protected bool _selectionIsValid;
        protected bool _hasDrawnOnce;
        protected TMP_InputField _mainInput;
        protected RectTransform _rectTransform, _inputRT, _overlayRT, _scrollPanelRT, _itemsPanelRT;
        protected GameObject itemTemplate;
        protected Dictionary<string, GameObject> panelObjects = new Dictionary<string, GameObject>();
        protected List<string> _panelItems = new List<string>();
        protected List<string> _prunedPanelItems = new List<string>();
        string _text = "";

        public string Text { get => _text; set => _text = value ?? ""; }

        public virtual void Awake() => Initialize();

        protected bool Initialize()
        {
            _rectTransform = GetComponent<RectTransform>();
            _mainInput = GetComponentInChildren<TMP_InputField>(true);
            if (_mainInput != null)
            {
                _inputRT = _mainInput.GetComponent<RectTransform>();
                _mainInput.onValueChanged.AddListener(OnValueChanged);
            }
            _overlayRT = Part(_rectTransform, "Overlay");
            _overlayRT.gameObject.SetActive(false);
            _scrollPanelRT = Part(_overlayRT, "ScrollPanel");
            _itemsPanelRT = Part(_scrollPanelRT, "Items");
            var template = _rectTransform.Find("ItemTemplate");
            if (template == null)
            {
                template = Part(_rectTransform, "ItemTemplate");
                template.gameObject.AddComponent<Image>();
                template.gameObject.AddComponent<Button>();
                Part(template, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            }
            itemTemplate = template.gameObject;
            itemTemplate.SetActive(false);
            RebuildPanel();
            return true;
        }

        static RectTransform Part(Transform parent, string name)
        {
            var t = parent.Find(name);
            if (t != null) return (RectTransform)t;
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public void AddItem(string item)
        {
            if (AvailableOptions.Contains(item)) return;
            AvailableOptions.Add(item);
            RebuildPanel();
        }
        public void RemoveItem(string item)
        {
            if (!AvailableOptions.Remove(item)) return;
            RebuildPanel();
        }
        public void SetAvailableOptions(List<string> newOptions)
        {
            AvailableOptions.Clear();
            AvailableOptions.AddRange(newOptions.Distinct());
            RebuildPanel();
        }
        public void ResetItems() { AvailableOptions.Clear(); RebuildPanel(); }

        /// <summary>Fills the panel with an item per available option.</summary>
        protected virtual void RebuildPanel()
        {
            _panelItems.Clear(); _prunedPanelItems.Clear();
            foreach (var go in panelObjects.Values) if (go != null) Destroy(go);
            panelObjects.Clear();
            foreach (var option in AvailableOptions)
            {
                _panelItems.Add(option);
                var item = Instantiate(itemTemplate, _itemsPanelRT, false);
                item.name = "Item " + option;
                item.SetActive(true);
                item.transform.Find("Text").GetComponent<TMP_Text>().text = option;
                var button = item.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                string textOfItem = option;
                button.onClick.AddListener(() => OnItemClicked(textOfItem));
                panelObjects[option] = item;
            }
            SetInputTextColor();
        }

        protected virtual void OnItemClicked(string item)
        {
            Text = item;
            if (_mainInput != null) _mainInput.text = item;
            ToggleDropdownPanel(true);
        }

        /// <summary>Opens or closes the panel.</summary>
        public void ToggleDropdownPanel(bool directClick = false)
        {
            // The directClick argument is ignored; opening and closing only flips the overlay's
            // active state and, on opening, moves the box last among its siblings so it draws on
            // top.
            ShowDropdownPanel(!_isPanelActive);
        }

        public virtual void ShowDropdownPanel(bool show)
        {
            _isPanelActive = show;
            _overlayRT.gameObject.SetActive(show);
            if (show) transform.SetAsLastSibling();
        }

        /// <summary>The input's text changed: the panel keeps the options containing it and opens.</summary>
        public void OnValueChanged(string currText)
        {
            Text = currText;
            PruneItems(currText);
            OnSelectionTextChanged.Invoke(currText);
            bool valid = AvailableOptions.Any(o => string.Equals(o, currText, StringComparison.OrdinalIgnoreCase));
            if (valid != _selectionIsValid) { _selectionIsValid = valid; OnSelectionValidityChanged.Invoke(valid); }
            OnSelectionChanged.Invoke(currText, valid);
            SetInputTextColor();
            if (!_isPanelActive && !valid && _panelItems.Count > 0) ShowDropdownPanel(true);
        }

        protected virtual void SetInputTextColor()
        {
            if (!InputColorMatching || _mainInput == null || _mainInput.textComponent == null) return;
            _mainInput.textComponent.color = _selectionIsValid ? ValidSelectionTextColor : _panelItems.Count > 0 ? MatchingItemsRemainingTextColor : NoItemsRemainingTextColor;
        }

        void PruneItems(string currText)
        {
            string lower = currText.ToLowerInvariant();
            foreach (var item in _panelItems.ToArray())
                if (!item.ToLowerInvariant().Contains(lower)) { _panelItems.Remove(item); _prunedPanelItems.Add(item); Show(item, false); }
            foreach (var item in _prunedPanelItems.ToArray())
                if (item.ToLowerInvariant().Contains(lower)) { _prunedPanelItems.Remove(item); _panelItems.Add(item); Show(item, true); }
            _panelItems.Sort(StringComparer.OrdinalIgnoreCase);
        }

        void Show(string item, bool show) { if (panelObjects.TryGetValue(item, out var go) && go != null) go.SetActive(show); }
    }
}
