/*
 * Shows a header with a description box that appears only while the pointer is over this object.
 * Set writes the header underlined and bold through TextMeshPro rich text tags, writes the
 * description and hides the box. Pointer enter and exit then show and hide it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Deets
{
    public class TooltipFieldView :
        MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        ITooltipFieldView
    {
        [field: SerializeField] public TMP_Text Header { get; private set; }
        [field: SerializeField] public TMP_Text Description { get; private set; }
        
        [field: SerializeField] public GameObject DescriptionBox { get; private set; }
        
        public bool DescriptionBoxIsActive
        {
            // Uses activeInHierarchy, so a hidden parent also reads as inactive.
            get => DescriptionBox.activeInHierarchy;
            private set => DescriptionBox.SetActive(value);
        }

        public ITooltipFieldView Set(string header, string description)
        {
            Header.text = $"<u><b>{header}</b></u>";
            Description.text = description;
            DescriptionBoxIsActive = false;
            return this;
        }

        public void OnPointerEnter(PointerEventData eventData) => DescriptionBoxIsActive = true;
        public void OnPointerExit(PointerEventData eventData) => DescriptionBoxIsActive = false;
    }
}
