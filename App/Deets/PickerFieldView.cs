/*
 * A string-valued field with a button that opens a folder, file, task, date or time chooser. Every
 * Set... variant calls Set to install the click handler, hide the folder button and clear Value.
 * It then returns the view so calls can be chained. Changes to Value update the shown text and,
 * for required fields, the error message. The folder variant can also show a second button that
 * opens the selected folder. Date and time choices go straight to the caller's callback instead of
 * into Value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALVIDEX.Controller;
using VALVIDEX.UI;
using VALVIDEX.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Deets
{
    public class PickerFieldView : FieldView<string>, IPickerFieldView
    {
        [field: SerializeField] public Button OpenPickerButton { get; private set; }
        [field: SerializeField] public Button OpenFolderButton { get; private set; }
        [field: SerializeField] public TMP_Text ValueText { get; private set; }
        [field: SerializeField] public PopupMessage Error { get; private set; }

        public bool IsOptional { get; private set; }
        public string ErrorMessage { get; private set; }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;

                OpenPickerButton.SetInteractable(FieldIsInteractable);
                OpenFolderButton.SetInteractable(FieldIsInteractable);
                // A change in interactability recolours every StyledElement beneath this view to
                // match.
                UpdateAllElementStyles();
            }
        }

        private void UpdateAllElementStyles()
        {
            // A pooled list avoids an allocation per call. It is handed back once the loop ends.
            var list = ObjectPool.AcquireList<StyledElement>();
            GetComponentsInChildren(list);
            foreach (var item in list)
            {
                item.UpdateColor();
            }

            ObjectPool.Release(list);
        }

        /// <summary>
        /// Falls back to whatever the text element shows, or null when no text element is assigned.
        /// </summary>
        protected override string DefaultValue => ValueText ? ValueText.text : null;
        public override bool HasError => Error.HasMessage;

        protected override void OnValueChangedFrom(string from) { }
        protected override void OnValueChangedTo(string to)
        {
            var hasValue = !String.IsNullOrEmpty(to);

            ValueText.text = hasValue
                ? to.EscapePath()
                : null;

            // Optional fields never show an error. Required fields show ErrorMessage while the
            // value is null or empty.
            Error.Message = IsOptional || hasValue
                ? null
                : ErrorMessage;
        }

        public IPickerFieldView Set(bool isOptional, string errorMessage, UnityAction onOpenPickerButtonClicked)
        {
            IsOptional = isOptional;
            ErrorMessage = errorMessage;
            OpenPickerButton.onClick.SetListener(onOpenPickerButtonClicked);
            // The folder button is hidden here and shown again only by the three-argument
            // SetFolderPicker when canOpenFolder is true.
            OpenFolderButton.gameObject.SetActive(false);

            // Clears a value left by an earlier setup of this view.
            Value = "";
            return this;
        }

        public IPickerFieldView SetFolderPicker(Action<string> onValueChanged)
        {
            Set(false, "Select a Folder", () =>
            {
                if (FileBrowser.TryGetFirst(FileBrowser.ShowOpenFolderDialog("Select a Folder", Value, false), out var result))
                {
                    Value = result;
                }
            });

            // Subscribed after Set, so clearing the value inside Set does not reach this callback.
            Eventful.OnValueChangedTo += onValueChanged;
            return this;
        }

        public IPickerFieldView SetFolderPicker(Action<string> onValueChanged, bool checkForReadWritePermissions, bool canOpenFolder)
        {
            Set(false, "Select a Folder", () =>
            {
                if (FileBrowser.TryGetFirst(FileBrowser.ShowOpenFolderDialog("Select a Folder", Value, false), out var result))
                {
                    // An unreadable or unwritable folder brings up an error popup. The previous
                    // value is kept.
                    if (checkForReadWritePermissions && !FolderValidator.CanReadAndWriteTo(result))
                    {
                        var modal = IPopupFactory<IUserInputView>.Create();
                        modal.Title = "Folder Access Error";
                        modal.AddMultiLineTextField("The selected folder cannot be read or written to. \nPlease select a different folder.");
                        modal.AddCancelButton("Okay", null);
                        return;
                    }

                    Value = result;
                }
            });

            OpenFolderButton.gameObject.SetActive(canOpenFolder);

            if (canOpenFolder)
            {
                OpenFolderButton.onClick.AddListener(() =>
                {
                    // The folder is opened only if the path exists and can be read. Failures are
                    // logged, not thrown.
                    if (Value != null && System.IO.Directory.Exists(Value) && FolderValidator.HasReadPermission(Value))
                    {
                        try
                        {
                            LorsaniaFolders.OpenFolder(Value);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Failed to open folder: {Value}. Error: {e.Message}");
                        }
                    }
                });
            }
            else
            {
                OpenFolderButton.onClick.RemoveListener(() =>
                {
                    if (Value != null && System.IO.Directory.Exists(Value) && FolderValidator.HasReadPermission(Value))
                    {
                        try
                        {
                            LorsaniaFolders.OpenFolder(Value);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Failed to open folder: {Value}. Error: {e.Message}");
                        }
                    }
                });
            }

            Eventful.OnValueChangedTo += onValueChanged;
            return this;
        }

        public IPickerFieldView SetFilePicker(Action<string> onValueChanged, params string[] extensions)
        {
            Set(false, "Select a File", () =>
            {
                // The file dialog always starts from an empty path, unlike the folder dialog,
                // which starts from the current Value.
                if (FileBrowser.TryGetFirst(FileBrowser.ShowOpenFileDialog("Select a File", "", false, extensions), out var result))
                {
                    Value = result;
                    // Replaces the escaped full path that the Value change has just shown with
                    // only the file name.
                    ValueText.text = Path.GetFileName(result);
                }
            });

            Eventful.OnValueChangedTo += onValueChanged;
            return this;
        }

        public IPickerFieldView SetTaskPicker(List<ProgrammeTask> tasks, bool optional)
        {
            if (tasks == null) return this;

            // Turns each task into an id-and-name pair for the overload below; no value callback
            // is passed on.
            var list = tasks.Select(t => (t.GUID, t.Name)).ToList();

            SetTaskPicker(list, optional);
            return this;
        }

        public IPickerFieldView SetTaskPicker(List<(string id, string name)> tasks, bool optional, Action<string> onValueChanged = null)
        {
            Set(optional, "Select a Task", () =>
            {
                // The first callback clears the value. The second stores the task id as Value and
                // shows its title instead of the id.
                UserInputTaskPickerFieldModal.Instance.Show(tasks,
                    () => { Value = ""; },
                    (result) =>
                    {
                        Value = result.id;
                        ValueText.text = result.title;
                    });
            });
            Eventful.OnValueChangedTo += onValueChanged;
            return this;
        }




        public IPickerFieldView SetDatePicker(Action<DateTime> onValueChanged, DateTime defaultDate, DateTime? startDate = null, DateTime? endDate = null)
        {

            // Marked optional because the result never reaches Value. The chosen date goes only to
            // onValueChanged, and the shown text is not updated.
            Set(true, "Select a Date", () =>
            {
                var modal = IPopupFactory<ICalendarView>.Create();
                modal.Set("Select a Date", defaultDate, onValueChanged, startDate, endDate);

            });

            return this;
        }

        public IPickerFieldView SetTimePicker(Action<DateTime> onValueChanged, DateTime defaultTime)
        {
            Set(true, "Select a Time", () =>
            {
                var modal = IPopupFactory<ITimePickerView>.Create();
                modal.Show((hour, min) =>
                {
                    // Keeps only the calendar day of defaultTime. For example, hour 9 and minute
                    // 30 give 09:30 on that day, whatever time defaultTime held.
                    var result = defaultTime.Date
                        .AddHours(hour)
                        .AddMinutes(min);
                    onValueChanged(result);
                });
                // Presets the popup to the default time's hour and minute after it is shown.
                modal.Hours = defaultTime.Hour;
                modal.Minutes = defaultTime.Minute;
            });

            return this;
        }
    }
}
