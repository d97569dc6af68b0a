/*
 * Small name prompt. Show prefills the name field and stores a callback; Save passes the current
 * text to that callback and destroys the dialogue, while Cancel only destroys it. Show has to run
 * before Save is clicked, because the save handler calls the stored callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    public class SaveLayoutDialogue : MonoBehaviour
    {
        [field: SerializeField] public TMP_InputField NameField { get; private set; }
        [field: SerializeField] public Button SaveButton { get; private set; }
        [field: SerializeField] public Button CancelButton { get; private set; }

        public string Name
        {
            get => NameField.text;
            set => NameField.text = value;
        }

        Action<string> _onSave;

        protected virtual void Awake()
        {
            SaveButton.onClick.AddListener(() =>
            {
                _onSave(Name);
                Destroy(gameObject);
            });

            CancelButton.onClick.AddListener(() =>
            {
                Destroy(gameObject);
            });
        }

        public void Show(string name, Action<string> onSave)
        {
            Name = name;
            _onSave = onSave;
        }
    }
}
