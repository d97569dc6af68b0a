/*
 * Edits one automation parameter: its name, display name, description, type, units and, for the
 * Options type, a list of allowed values. Each property reads and writes its UI control directly,
 * so the view keeps no separate copy of the data. Awake fills the type dropdown from the parameter
 * type names and the units dropdown from AutomationParameter.UnitsOptions. It also hides the
 * options area and the option template, and ties the options area's visibility to the chosen type.
 * Ending an edit in the option input appends an entry cloned from the template, and each entry's
 * delete button removes and destroys that entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Automation {
    public class AutomationParameterItemView : MonoBehaviour {
        [field: Header("Inputs")]
        [field: SerializeField] public TMP_InputField NameInputField { get; private set; }
        [field: SerializeField] public TMP_InputField DisplayNameInputField { get; private set; }
        [field: SerializeField] public TMP_InputField DescriptionInputField { get; private set; }
        [field: SerializeField] public TMP_InputField OptionInputField { get; private set; }

        [field: Header("Dropdowns")]
        [field: SerializeField] public TMP_Dropdown TypeDropdown { get; private set; }
        [field: SerializeField] public TMP_Dropdown UnitDropdown { get; private set; }
        
        [field: Header("Buttons")]
        [field: SerializeField] public Button RemoveItemButton { get; private set; }
        
        [field: Header("Error Images")]
        [field: SerializeField] public GameObject NameInputError { get; private set; }
        [field: SerializeField] public GameObject DisplayNameError { get; private set; }
        [field: SerializeField] public GameObject DescriptionError { get; private set; }
        
        [field: Header("Content Root")]
        [field: SerializeField] public RectTransform OptionsContentRoot { get; private set; }
        [field: SerializeField] public GameObject OptionsGameObject { get; private set; }
        
        [field: Header("Template")]
        [field: SerializeField] public AutomationParameterItemOptionView AutomationOptionItemTemplate { get; private set; }
        
        public string Name {
            get => NameInputField.text;
            set => NameInputField.text = value;
        }

        public string DisplayName {
            get => DisplayNameInputField.text;
            set => DisplayNameInputField.text = value;
        }

        public string Description {
            get => DescriptionInputField.text;
            set => DescriptionInputField.text = value;
        } 

        public AutomationParameterType Type {
            // The dropdown index is taken as the enum value, so the order of the names set in
            // Awake must follow the enum's numeric values.
            get => (AutomationParameterType) TypeDropdown.value;
            set => TypeDropdown.value = (int) value;
        }

        public string Units {
            get => UnitDropdown.GetValueText();
            set => UnitDropdown.SetValueText(value);
        }
        
        /// <summary>
        /// Kept in the order added; SubmitDefinition reads the labels from it to build the option
        /// list.
        /// </summary>
        public readonly List<AutomationParameterItemOptionView> Options = new();

        protected virtual void Awake() {
            // Each end of editing in the option input adds an entry holding whatever text the
            // input contains.
            OptionInputField.onEndEdit.AddListener(input => { AddOption(input); });
            OptionsGameObject.SetActive(false);
            AutomationOptionItemTemplate.gameObject.SetActive(false);
            
            TypeDropdown.SetOptions(EnumNames<AutomationParameterType>.Names);
            UnitDropdown.SetOptions(AutomationParameter.UnitsOptions);

            // Only the Options type shows the options area. Switching away hides it but keeps the
            // entries already added.
            TypeDropdown.onValueChanged.AddListener(index => {
                OptionsGameObject.SetActive(Type == AutomationParameterType.Options);
            });
        }

        public void SetOnRemove(UnityAction onRemove) {
            this.RemoveItemButton.onClick.SetListener(onRemove);
        }

        public AutomationParameterItemOptionView AddOption(string input) {
            // The clone is parented under OptionsContentRoot and activated, since the template
            // itself is kept inactive.
            var newItem = Instantiate(AutomationOptionItemTemplate, OptionsContentRoot, false);
            newItem.gameObject.SetActive(true);
            newItem.SetItem(input, () => {
                RemoveOption(newItem);
            });
            
            Options.Add(newItem);

            return newItem;
        }

        /// <summary>
        /// Removes the entry from Options before destroying it, so the list holds no destroyed
        /// view.
        /// </summary>
        private void RemoveOption(AutomationParameterItemOptionView item) {
            Options.Remove(item);
            Destroy(item.gameObject);
        }
    }
}
