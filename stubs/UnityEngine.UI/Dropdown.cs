// Stand-in for Unity's UI package: Dropdown (options, value, caption; Show lists the options as child items).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_CaptionText = Placeholders.Part<Text>(transform, "Label"); RefreshShownValue(); }
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text; [SerializeField] Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText, m_ItemText;
        [SerializeField] Image m_CaptionImage, m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] float m_AlphaFadeSpeed = 0.15f;
        GameObject m_List;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public Image itemImage { get => m_ItemImage; set => m_ItemImage = value; }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float alphaFadeSpeed { get => m_AlphaFadeSpeed; set => m_AlphaFadeSpeed = value; }
        public int value { get => m_Value; set => Set(value); }
        public bool IsExpanded => m_List != null;
        public void SetValueWithoutNotify(int input) => Set(input, false);
        void Set(int value, bool sendCallback = true)
        {
            if (Application.isPlaying && (value == m_Value || options.Count == 0)) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            var data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { this.options.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        protected override void Start() { base.Start(); RefreshShownValue(); }
        protected override void OnDisable() { Hide(); base.OnDisable(); }
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();

        /// <summary>Opens the list: a "Dropdown List" child with one toggle item per option; picking one sets the value.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List != null) return;
            // Unlike Unity, whose Show clones the template with its item text and image, adds a
            // full-screen blocker under the root canvas and fades the list in, this stub builds
            // bare objects here and ignores template, itemText, itemImage and alphaFadeSpeed.
            m_List = new GameObject("Dropdown List", typeof(RectTransform));
            m_List.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform));
                item.transform.SetParent(m_List.transform, false);
                var toggle = item.AddComponent<Toggle>();
                var label = new GameObject("Item Label", typeof(RectTransform));
                label.transform.SetParent(item.transform, false);
                label.AddComponent<Text>().text = options[i].text;
                toggle.SetIsOnWithoutNotify(i == value);
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }
        public void Hide()
        {
            if (m_List == null) return;
            // The list is destroyed at once here, while Unity fades it out over alphaFadeSpeed,
            // destroys it after that delay and also removes the blocker.
            Destroy(m_List);
            m_List = null;
            if (IsActive()) Select();
        }
        /// <summary>
        /// Show and Hide in this stub call none of these four, so overriding them changes nothing,
        /// unlike Unity, whose list and blocker are made and removed through them.
        /// </summary>
        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);
        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);
        protected virtual GameObject CreateBlocker(Canvas rootCanvas) => new GameObject("Blocker", typeof(RectTransform));
        protected virtual void DestroyBlocker(GameObject blocker) => Destroy(blocker);
    }
}
