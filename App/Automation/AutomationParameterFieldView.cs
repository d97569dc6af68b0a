/*
 * Editable list of automation parameter rows inside a form field. Rows are clones of an inactive
 * template placed under ItemContentRoot, which is shown only while at least one row exists. The
 * add button and the controller both create rows through AddItem, and each row's remove button
 * calls RemoveItem. The field's string value plays no part: its change hooks are empty, the data
 * is read from Items, and the field reports an error while the list is empty.
 */
using System.Collections.Generic;
using Deets;
using UnityEngine;
using UnityEngine.UI;

namespace Automation {
    public interface IAutomationParameterFieldView : IFieldView<string> {
        List<AutomationParameterItemView> Items { get; }
        AutomationParameterItemView AddItem();
    }
    
    public class AutomationParameterFieldView : FieldView<string>, IAutomationParameterFieldView {
        [field: SerializeField] public Button AddItemButton { get; private set; }
        [field: SerializeField] public RectTransform ItemContentRoot { get; private set; }
        [field: SerializeField] public AutomationParameterItemView ItemTemplate { get; private set; }

        public List<AutomationParameterItemView> Items { get; } = new();

        public string Placeholder { get; private set; }
        /// <summary>
        /// An empty list counts as an error, so the form needs at least one parameter.
        /// </summary>
        public override bool HasError => this.Items.Count < 1;
        public bool HasValue => this.Items.Count > 0;

        public override bool CanHandleField(EventfulField field) => false;

        protected override void Awake() {
            base.Awake();
            
            this.ItemContentRoot.gameObject.SetActive(false);
            this.ItemTemplate.gameObject.SetActive(false);
            
            this.AddItemButton.onClick.SetListener(() => {
                this.AddItem();
            });
        }
        
        protected override void OnValueChangedFrom(string from) {}

        protected override void OnValueChangedTo(string to) {}

        public AutomationParameterItemView AddItem() {
            this.ItemContentRoot.gameObject.SetActive(true);
            // The template is inactive after Awake, so the clone starts inactive. Activating it on
            // the next line runs the row's own Awake before the caller fills it.
            var item = Instantiate(this.ItemTemplate, this.ItemContentRoot, false);
            item.gameObject.SetActive(true);
            // The callback captures this row, so its remove button removes exactly this one.
            item.SetOnRemove(() => {
                this.RemoveItem(item);
            });

            this.Items.Add(item);

            return item;
        }

        public void RemoveItem(AutomationParameterItemView item) {
            this.Items.Remove(item);
            Destroy(item.gameObject);

            // Hiding the content root when the last row goes restores the empty state set in
            // Awake.
            if (this.Items.Count == 0) {
                this.ItemContentRoot.gameObject.SetActive(false);
            }
        }
    }
}
