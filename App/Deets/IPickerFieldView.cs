/*
 * String-valued field view for choosing a value through a picker. Separate Set methods configure
 * folder, file, task, date and time pickers, and each returns a picker view. Chosen values reach
 * callers through Action callbacks, and dates and times arrive as DateTime. An error PopupMessage
 * is exposed. PickerFieldType names three picker kinds.
 */
using VALVIDEX.Controller;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Deets
{
    public interface IPickerFieldView : IFieldView<string>
    {
        PopupMessage Error { get; }
        IPickerFieldView Set(bool isOptional, string errorMessage, UnityAction onOpenPickerButtonClicked);
        IPickerFieldView SetFolderPicker(Action<string> onValueChanged);
        IPickerFieldView SetFolderPicker(Action<string> onValueChanged, bool checkForReadWritePermissions, bool canOpenFolder);
        /// <summary>
        /// extensions is a params array, so any number of file extensions can be passed, including
        /// none.
        /// </summary>
        IPickerFieldView SetFilePicker(Action<string> onValueChanged, params string[] extensions);
        IPickerFieldView SetTaskPicker(List<ProgrammeTask> tasks, bool optional);
        /// <summary>
        /// Tasks come as (id, name) pairs; onValueChanged may be omitted and defaults to null.
        /// </summary>
        IPickerFieldView SetTaskPicker(List<(string id, string name)> tasks, bool optional, Action<string> onValueChanged = null);
        /// <summary>
        /// startDate and endDate are optional and default to null.
        /// </summary>
        IPickerFieldView SetDatePicker(Action<DateTime> onValueChanged, DateTime defaultDate, DateTime? startDate = null, DateTime? endDate = null);
        IPickerFieldView SetTimePicker(Action<DateTime> onValueChanged, DateTime defaultTime);
    }
    public enum PickerFieldType
    {
        Folder,
        File,
        Date
    }
}
