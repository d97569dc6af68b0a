/*
 * One row of the task picker: it shows a task name and runs the given action on click. Earlier
 * click listeners are removed first, so a reused row runs only its latest action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    public class UserInputTaskpickerFieldViewItem : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Text _taskName;

        public void Set(string name, Action onClick)
        {
            _taskName.text = name;

            var button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => onClick());
        }
    }
}
