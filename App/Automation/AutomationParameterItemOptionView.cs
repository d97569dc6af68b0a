/*
 * One removable option entry in a parameter row. The label text is the stored value, so reading
 * Value returns what is shown. SetItem sets that text and wires the delete button to the given
 * callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Automation {
    /// <summary>
    /// Optional values for the Options type.
    /// </summary>
    public class AutomationParameterItemOptionView : MonoBehaviour {
        [field: SerializeField] public TMP_Text LabelText { get; private set; }
        [field: SerializeField] public Button DeleteButton { get; private set; }

        public string Value {
            get => LabelText.text;
            set => LabelText.text = value;
        }

        public void SetItem(string labelName, UnityAction onDelete) {
            Value = (labelName);
            DeleteButton.onClick.SetListener(onDelete);
        }
    }
}
