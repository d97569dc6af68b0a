/*
 * Describes a picker field as a folder, a file or a date choice, with Text holding the string that
 * is shown. For dates the chosen DateTime lives in PickerFieldDateData, and every change to it is
 * formatted into Text. When a data object is bound, the view sets up its open button for that kind
 * and binds Text to refresh the shown value and the required-field error. When a data object is
 * unbound, the view removes the button listener and the Text binding.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deets
{
	public class PickerFieldDateData
	{
		public EventfulValue<DateTime> Value { get; }

		/// <summary>
		/// Bounds handed to the calendar popup; nothing else checks the value against them.
		/// </summary>
		public DateTime StartDate;
		public DateTime EndDate;

		public PickerFieldDateData(DateTime defaultDate, DateTime startDate, DateTime endDate)
		{
			Value = new EventfulValue<DateTime>(defaultDate);
			StartDate = startDate;
			EndDate = endDate;
		}
	}
	
	public class PickerFieldData : IDeetsInteractableData
	{
		public PickerFieldType Type { get; }
		public EventfulValue<string> Text { get; }
		public string[] Extensions { get; }
		public PickerFieldDateData DateData { get; }

		public EventfulValue<bool> DataIsInteractable { get; } = new(true);

		/// <summary>
		/// Extensions and DateData stay null for folder pickers; only the matching constructor
		/// fills them.
		/// </summary>
		public PickerFieldData(string folder)
		{
			Type = PickerFieldType.Folder;
			Text = new EventfulValue<string>(folder);
		}
		
		public PickerFieldData(string file, string[] extensions)
		{
			Type = PickerFieldType.File;
			Text = new EventfulValue<string>(file);
			Extensions = extensions;
		}
		
		public PickerFieldData(PickerFieldDateData dateData)
		{
			Type = PickerFieldType.Date;
			Text = new EventfulValue<string>();
			DateData = dateData;
			// Each change to the date rewrites Text, so the view only needs to watch Text for
			// every picker kind.
			DateData.Value.BindTo(ToString);
		}

		private void ToString(DateTime dateTime)
		{
			// Two-digit day, month and year followed by 24-hour time.
			Text.Value = dateTime.ToString("dd/MM/yy HH:mm");
		}
	}

	public class PickerFieldDataView : FieldView<PickerFieldData>
	{
		[field: SerializeField] public TBPickerItem Picker { get; private set; }
		[field: SerializeField] public Button OpenPickerButton { get; private set; }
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
				Picker.SetInteractable(FieldIsInteractable);
			}
		}
		
		public override bool HasError => Error.HasMessage;
		
		/// <summary>
		/// Detaches the old data so later changes to it no longer write into this view.
		/// </summary>
		protected override void OnValueChangedFrom(PickerFieldData from) 
		{
			if (from == null) return;

			OpenPickerButton.onClick.RemoveAllListeners();
			from.Text.UnBindTo(OnTextChangedTo);
		}

		protected override void OnValueChangedTo(PickerFieldData to) 
		{
			// With no data, nothing is set up and nothing is bound.
			if (to == null) return;
			
			switch (to.Type)
			{
				case PickerFieldType.Folder:
					SetFolderPicker();
					break;
				case PickerFieldType.File:
					SetFilePicker(to.Extensions);
					break;
				case PickerFieldType.Date:
					SetDatePicker(to.DateData);
					break;
			}

			to.Text.BindTo(OnTextChangedTo);
		}

		private void OnTextChangedTo(string text)
		{
			var hasValue = !string.IsNullOrEmpty(text);
			
            ValueText.text = hasValue ? text.EscapePath() : null;
			// The date picker passes isOptional true, so an empty date never shows an error.
			// Folder and file pickers show ErrorMessage while their text is empty.
			Error.Message = !IsOptional && !hasValue ? ErrorMessage : null;
		}

		public void Set(bool isOptional, string errorMessage, UnityAction onOpenPickerButtonClicked)
		{
			IsOptional = isOptional;
			ErrorMessage = errorMessage;
            OpenPickerButton.onClick.SetListener(onOpenPickerButtonClicked);
        }

        public void SetFolderPicker()
		{
			Set(false, "Select a Folder", () =>
			{
				// The dialog opens at the current text. If the user cancels, TryGetFirst fails and
				// the value is left unchanged.
				if (FileBrowser.TryGetFirst(FileBrowser.ShowOpenFolderDialog("Select a Folder", Value.Text.Value, false), out var folder))
				{
					Value.Text.Value = folder;
				}
			});
		}

		public void SetFilePicker(string[] extensions)
		{
			Set(false, "Select a File", () =>
			{
                if (FileBrowser.TryGetFirst(FileBrowser.ShowOpenFileDialog("Select a File", Value.Text.Value, false, extensions), out var file))
				{
					Value.Text.Value = file;
					// The Text binding has already shown the escaped full path. This line replaces
					// it with just the file name.
					ValueText.text = Path.GetFileName(file);
				}
            });
		}
		
		public void SetDatePicker(PickerFieldDateData data)
		{
			if (data is null) return;
			
			Set(true, "Select a Date", () =>
			{
				IPopupFactory<ICalendarView>.Create().Set("Select a Date", data.Value.Value, date =>
				{
					// The chosen date goes into the date value, which through its binding rewrites
					// Text and the shown value.
					data.Value.ForceSetValue(date);
				}, data.StartDate, data.EndDate);
			});            

		}
	}
}
