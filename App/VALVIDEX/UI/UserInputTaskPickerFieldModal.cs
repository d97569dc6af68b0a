/*
 * A modal that lists tasks by title, filters them by text that matches part of a title in any
 * letter case, and returns the chosen task's id and title. Show replaces the cancel and filter
 * listeners, stores the accept callback and the task list, activates the modal and builds the
 * list. Picking an item or cancelling deactivates the modal before the callback runs.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    public class UserInputTaskPickerFieldModal : InstanceBehaviour<UserInputTaskPickerFieldModal>
    {
        [SerializeField] private RectTransform _list;
        [SerializeField] private TMP_InputField _filterField;
        [SerializeField] private UserInputTaskpickerFieldViewItem _itemTemplate;
        [SerializeField] private Button _cancelButton;

        private Action<(string, string)> _onDone;
        private List<(string id, string title)> _tasks;

        /// <summary>
        /// Start deactivates the modal when it first runs, so a Show made before then is undone.
        /// </summary>
        private void Start()
        {
            _itemTemplate.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public void Show(List<(string id, string title)> tasks, Action onCancel, Action<(string id, string title)> onAccept)
        {
            // Listeners are replaced on each Show, so callbacks from earlier calls do not fire as
            // well.
            _cancelButton.onClick.RemoveAllListeners();
            _cancelButton.onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                onCancel();
            });

            _onDone = onAccept;
            _filterField.SetTextWithoutNotify("");
            _filterField.onEndEdit.RemoveAllListeners();
            // The list is filtered again when editing ends, not on each keystroke, using the
            // field's text.
            _filterField.onEndEdit.AddListener(PopulateList);

            _tasks = tasks;
            gameObject.SetActive(true);
            PopulateList();
        }

        /// <summary>
        /// Example: the filter "Inspect" matches the titles "inspection A" and "Re-INSPECT"; a null
        /// or empty filter lists every task.
        /// </summary>
        void PopulateList(string filter = null)
        {
            foreach (Transform child in _list.transform)
            {
                // Old items are destroyed; the template is kept.
                if (child != _itemTemplate.transform)
                {
                    Destroy(child.gameObject);
                }
            }

            if (filter != null)
            {
                filter = filter.ToLower();
            }

            using (_ = new ActiveGameObject(_itemTemplate))
            {
                foreach (var task in _tasks)
                {
                    if (string.IsNullOrEmpty(filter) || task.title.ToLower().Contains(filter))
                    {
                        var newItem = Instantiate(_itemTemplate, _list);
                        // Each foreach pass has its own task variable, so every item's callback
                        // returns that item's id and title.
                        newItem.Set(task.title, () =>
                        {
                            gameObject.SetActive(false);
                            _onDone(task);
                        });
                    }
                }
            }
        }
    }
}
