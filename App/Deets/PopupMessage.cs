/*
 * Wraps a serialized text label and its container object: setting Message writes the label and
 * shows the container only while the label then holds non-empty text.
 */
using TMPro;
using UnityEngine;

namespace Deets
{
    [System.Serializable]
    public class PopupMessage
    {
        [field: SerializeField] public TMP_Text Text { get; private set; }
        [field: SerializeField] public GameObject GameObject { get; private set; }

        public bool HasMessage => !string.IsNullOrEmpty(Message);

        public string Message
        {
            get => Text.text;
            set
            {
                if (Text != null)
                {
                    Text.text = value;
                }
                if (GameObject != null)
                {
                    // HasMessage reads back Text.text after the write, so an empty or null value
                    // hides the container.
                    GameObject.SetActive(HasMessage);
                }
            }
        }
    }
}
