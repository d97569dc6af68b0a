// Stand-in for TextMeshPro: TMP_Dropdown (options, value, caption; Show lists the options as child items).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [RequireComponent(typeof(RectTransform))]
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_CaptionText = Placeholders.Part<TextMeshProUGUI>(transform, "Label"); RefreshShownValue(); }
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text; [SerializeField] Sprite m_Image; [SerializeField] Color m_Color = Color.white;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public Color color { get => m_Color; set => m_Color = value; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public OptionData(string text, Sprite image, Color color) { this.text = text; this.image = image; this.color = color; }
        }
        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] TMP_Text m_CaptionText, m_ItemText;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] Image m_CaptionImage, m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] bool m_MultiSelect;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        /// <summary>
        /// The list opens and closes at once here, with no fade; TextMeshPro fades it in and out at
        /// this speed.
        /// </summary>
        [SerializeField] float m_AlphaFadeSpeed = 0.15f;
        GameObject m_List, m_Blocker;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; RefreshShownValue(); } }
        public TMP_Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public Image itemImage { get => m_ItemImage; set => m_ItemImage = value; }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float alphaFadeSpeed { get => m_AlphaFadeSpeed; set => m_AlphaFadeSpeed = value; }
        public bool MultiSelect { get => m_MultiSelect; set => m_MultiSelect = value; }
        public int value { get => m_Value; set => SetValue(value); }
        public bool IsExpanded => m_List != null;
        public void SetValueWithoutNotify(int input) => SetValue(input, false);
        void SetValue(int value, bool sendCallback = true)
        {
            if (Application.isPlaying && (value == m_Value || options.Count == 0)) return;
            m_Value = m_MultiSelect ? value : Mathf.Clamp(value, m_Placeholder ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            var data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
            if (m_Placeholder != null) m_Placeholder.enabled = options.Count == 0 || m_Value == -1;
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { this.options.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = m_Placeholder ? -1 : 0; RefreshShownValue(); }
        protected override void Start() { base.Start(); RefreshShownValue(); }
        protected override void OnDisable() { ImmediateDestroyDropdownList(); base.OnDisable(); }
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();

        /// <summary>Opens the list: a "Dropdown List" child with one toggle item per option; picking one sets the value,
        /// a click beside the list closes it.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List != null) return;
            // The template is never used: the list is built from bare objects even when m_Template
            // is set, whereas TextMeshPro clones the template and, when none is assigned, logs an
            // error and opens nothing.
            m_List = CreateDropdownList(null);
            // as in Unity, the list is a canvas sorted over the others, its options one below another under the dropdown, or
            // above it where they fit there only; where they fit neither way they keep to the screen on the roomier side, in
            // rows shrunk to its room (Unity's list is no taller than its template and scrolls)
            var (canvas, rect, corners) = (m_List.AddComponent<Canvas>(), ((RectTransform)transform).rect, new Vector3[4]);
            (canvas.overrideSorting, canvas.sortingOrder) = (true, 30000);
            ((RectTransform)transform).GetWorldCorners(corners);
            float scale = transform.lossyScale.y, below = corners[0].y / scale, above = (Screen.height - corners[1].y) / scale;
            float row = Mathf.Min(rect.height, Mathf.Max(below, above) / options.Count);
            float top = options.Count * rect.height <= below || below >= above ? rect.yMin : rect.yMax + options.Count * row;
            m_List.AddComponent<GraphicRaycaster>();
            // as in Unity, a blocker under the list and in front of the rest takes a click beside it and closes it
            var root = GetComponentInParent<Canvas>()?.rootCanvas;
            if (root != null) m_Blocker = CreateBlocker(root);
            for (int i = 0; i < options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform));
                item.transform.SetParent(m_List.transform, false);
                (((RectTransform)item.transform).sizeDelta, item.transform.localPosition) = (new Vector2(rect.width, row), new Vector2(rect.center.x, top - (i + 0.5f) * row));
                var toggle = item.AddComponent<Toggle>();
                var label = new GameObject("Item Label", typeof(RectTransform));
                label.transform.SetParent(item.transform, false);
                ((RectTransform)label.transform).sizeDelta = new Vector2(rect.width, row);
                label.AddComponent<TextMeshProUGUI>().text = options[i].text;
                toggle.SetIsOnWithoutNotify(i == value);
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }
        public void Hide()
        {
            if (m_List == null) return;
            // The list is destroyed at once, where TextMeshPro fades it out and destroys it only
            // after the fade.
            DestroyDropdownList(m_List);
            m_List = null;
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            if (IsActive()) Select();
        }
        void ImmediateDestroyDropdownList() { if (m_List != null) { DestroyImmediate(m_List); m_List = null; } if (m_Blocker != null) { DestroyImmediate(m_Blocker); m_Blocker = null; } }
        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            var list = template != null ? Instantiate(template) : new GameObject("Dropdown List", typeof(RectTransform));
            list.transform.SetParent(transform, false);
            return list;
        }
        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);
        /// <summary>A full-screen object on the root canvas, sorted just under the list: its clear image takes the pointer, its button hides the list.</summary>
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker", typeof(RectTransform));
            var rect = (RectTransform)blocker.transform;
            rect.SetParent(rootCanvas.transform, false);
            (rect.anchorMin, rect.anchorMax, rect.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
            var canvas = blocker.AddComponent<Canvas>();
            (canvas.overrideSorting, canvas.sortingOrder) = (true, m_List.GetComponent<Canvas>().sortingOrder - 1);
            blocker.AddComponent<GraphicRaycaster>();
            blocker.AddComponent<Image>().color = Color.clear;
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }
        protected virtual void DestroyBlocker(GameObject blocker) => Destroy(blocker);
        protected virtual TMP_Dropdown.DropdownItem CreateItem(TMP_Dropdown.DropdownItem itemTemplate) => Instantiate(itemTemplate);
        protected virtual void DestroyItem(TMP_Dropdown.DropdownItem item) { }

        protected internal class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
        {
            public TMP_Text text { get; set; }
            public Image image { get; set; }
            public RectTransform rectTransform { get; set; }
            public Toggle toggle { get; set; }
            public virtual void OnPointerEnter(PointerEventData eventData) => EventSystem.current?.SetSelectedGameObject(gameObject);
            public virtual void OnCancel(BaseEventData eventData) => GetComponentInParent<TMP_Dropdown>()?.Hide();
        }
    }
}
