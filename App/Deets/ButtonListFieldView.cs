/*
 * Renders a NamedActionList as pooled LabelledButtons, one per entry, and rebuilds them whenever
 * the list reports a change. Buttons are reused by position and the extra ones are released.
 */
using UnityEngine;

namespace Deets
{
    public class ButtonListFieldView : FieldView<NamedActionList>
    {
        [field: SerializeField] public Transform ButtonParent { get; private set; }
        [field: SerializeField] public LabelledButton ButtonTemplate { get; private set; }

        readonly ActivePrefabPool<LabelledButton> Buttons = new ActivePrefabPool<LabelledButton>();

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                // Affects only the buttons currently active; OnListChanged later sets each button
                // from its own action.
                var labelledButtons = Buttons.ActiveItems;
                foreach (var button in labelledButtons)
                    button.IsInteractable = FieldIsInteractable;
            }
        }

        public override bool CanHandleField(EventfulField field) => field.Value.ValueType == typeof(NamedActionList);

        protected override void OnValueChangedFrom(NamedActionList from)
        {
            if (from == null)
                return;
            // Unsubscribes from the old list so its changes no longer rebuild this view.
            from.OnCollectionModified -= OnListChanged;
        }

        protected override void OnValueChangedTo(NamedActionList to)
        {
            if (to == null)
                return;

            to.OnCollectionModified += OnListChanged;
            OnListChanged();
        }

        /// <summary>
        /// If the list shrinks from 5 entries to 3, buttons 0..2 are reused and ReleaseExcess(3)
        /// releases the rest.
        /// </summary>
        void OnListChanged()
        {
            // The pool needs its prefab before GetOrAcquire can create buttons.
            Buttons.Prefab = ButtonTemplate;

            int i = 0;
            foreach (var data in Value)
            {
                var labelledButton = Buttons.GetOrAcquire(i++, ButtonParent);
                labelledButton.Set(data.Name, data.Action);
                labelledButton.IsInteractable = data.Action != null;
            }
            Buttons.ReleaseExcess(i);
        }
    }
}
