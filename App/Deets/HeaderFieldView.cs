/*
 * Shows a HeaderFieldData as a row with a toggle bound to the data's IsExpanded flag, and shows or
 * hides the child container to match that flag. With no child fields the toggle is hidden and left
 * padding takes its place. The data is then passed to ItemView with this view as its manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public class HeaderFieldView : FieldView<HeaderFieldData>, IItemViewManager
    {
        private const int NoChevronPadding = 10;
        
        [field: SerializeField]
        public Toggle CollapsableToggle { get; private set; }

        [field: SerializeField]
        public Transform ChildContainer { get; private set; }

        [field: SerializeField]
        public ItemView ItemView { get; private set; }

        [field: SerializeField]
        public FieldViewList FieldViewList { get; private set; }

        [field: SerializeField]
        public HorizontalLayoutGroup HorizontalLayout { get; private set; }

        public override bool StretchLabel => true;

        protected override void OnValueChangedFrom(HeaderFieldData from)
        {
            if (from == null)
            {
                return;
            }

            CollapsableToggle.UnBind(from.IsExpanded);
            // Removing both bindings keeps the old header from driving the toggle or the
            // container.
            from.IsExpanded.OnValueChangedTo -= ToggleChildContainer;
        }

        protected override void OnValueChangedTo(HeaderFieldData to)
        {
            if (to == null)
            {
                return;
            }

            var childCount = to.Fields.Count;

            CollapsableToggle.Bind(to.IsExpanded);
            // Invoke-and-register applies the current expanded state at once, not only on the next
            // change.
            to.IsExpanded.InvokeAndRegisterOnValueChangedTo(ToggleChildContainer);
            CollapsableToggle.gameObject.SetActive(childCount > 0);
            // With zero children the hidden chevron is replaced by 10 units of left padding, and
            // with any children the padding is 0.
            HorizontalLayout.padding.left = childCount > 0 ? 0 : NoChevronPadding;

            this.ItemView.Set(this, to);
        }

        private void ToggleChildContainer(bool isOn) => ChildContainer.gameObject.SetActive(isOn);
    }
}
