/*
 * Copies selected keyframes of one resource assignment into a shared clipboard and pastes them
 * into the editor's current target through a dialog. Copy stores the selection's dates in
 * ascending order. Paste only builds the dialog, with labels, an optional replace toggle and
 * paste-time toggles. The data is written solely by ApplyPaste, run from the dialog's Paste
 * button. The chosen paste time lives in _pasteDateTime, set while the toggles are built and
 * updated by their callbacks, and the chosen mode and replace choice persist in local prefs.
 */
using Deets;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ResourceKeyframeClipboard : IResourceKeyframeClipboard
{
	public const string PasteDialogueHeader = "Paste Key Frames";

	public readonly IResourceKeyframeSelection KeyframeSelection;
	public readonly VALVIDEX.Controller.IProgrammeDataController ProgrammeDataController;
	public readonly IResourceKeyframeEditor ResourceKeyframeEditor;

	public enum PasteMode
	{
		CurrentTime,
		TaskStart,
		SelectedKeyFrame,
	}

	public AnimationStateCopyPaste Value
	{
		// Backed by a static generic clipboard, so every instance reads and writes the same data.
		get => Clipboard<AnimationStateCopyPaste>.Data;
		set => Clipboard<AnimationStateCopyPaste>.Data = value;
	}

	public event Action OnValueChanged
	{
		add => Clipboard<AnimationStateCopyPaste>.OnDataChanged += value;
		remove => Clipboard<AnimationStateCopyPaste>.OnDataChanged -= value;
	}

	/// <summary>
	/// Stored as an int; cast back to PasteMode when the dialog is built.
	/// </summary>
	public readonly LocalPrefs.ILocalPref<int> CurrentPasteMode = LocalPrefs.Int.Get("ResourceKeyframeClipboard.CurrentPasteMode", (int)PasteMode.CurrentTime);
	public readonly LocalPrefs.ILocalPref<bool> ClearExisting = LocalPrefs.Bool.Get("ResourceKeyframeClipboard.ClearExisting", true);

	public bool CanCopy
	{
		get
		{
			// Copying needs an assignment, a selection of keyframes rather than other item types,
			// and at least one selected item.
			return
				KeyframeSelection.Assignment != null &&
				KeyframeSelection.Type == ResourceKeyframeItemType.Keyframe &&
				KeyframeSelection.Count > 0;
		}
	}

	public bool CanPaste(out IResourceKeyframeTargetInfo target)
	{
		// A live dialog blocks pasting, so only one paste dialog can be open at a time.
		if (Value != null && _dialog.IsNullOrDestroyed())
		{
			if (ResourceKeyframeEditor.TryGetTarget(out target))
			{
				// The target stays set even when the clipboard data can't go into its assignment.
				return Value.CanPaste(target.ResourceAssignment);
			}
			else
			{
				return false;
			}
		}

		target = null;
		return false;
	}

	/// <summary>
	/// Paste-time toggles in the order they were added; each callback keeps its own index into this
	/// list.
	/// </summary>
	private readonly List<IToggleFieldView> Toggles = new List<IToggleFieldView>();

	private DateTime _pasteDateTime;

	private IUserInputView _dialog;

	public ResourceKeyframeClipboard(
		IResourceKeyframeSelection keyframeSelection,
		VALVIDEX.Controller.IProgrammeDataController programmeDataController,
		IResourceKeyframeEditor resourceKeyframeEditor)
	{
		this.KeyframeSelection = keyframeSelection;
		this.ProgrammeDataController = programmeDataController;
		this.ResourceKeyframeEditor = resourceKeyframeEditor;
	}

	public void Copy()
	{
		if (!CanCopy)
		{
			// A failed copy clears the clipboard rather than leaving older data in place.
			Value = null;
		}
		else
		{
			var dates = ObjectPool.AcquireList<DateTime>();
			KeyframeSelection.GatherDates(dates);
			// Sorted ascending, so the first date is the earliest copied keyframe.
			dates.Sort();
			this.Value = AnimationStateCopyPaste.Copy(dates, this.KeyframeSelection.Assignment);
			Toast.AddInfoToast($"Copied {dates.Count} keyframes", Toast.ToastDuration.Medium);
			ObjectPool.Release(dates);
		}
	}

	public void Paste()
	{
		if (!CanPaste(out var target))
		{
			return;
		}

		var copy = this.Value;
		var pastingIntoAssignment = target.ResourceAssignment;

		_dialog = IPopupFactory<IUserInputView>.Create();
		_dialog.Title = PasteDialogueHeader;

		_dialog.AddLabel($"Copied { copy.KeyFrameCount } key frames");
		_dialog.AddLabel(copy.Assignment.Resource != null ? "From Resource: " + copy.Assignment.Resource.DisplayName : "From Clipboard");

		if (copy.Assignment.Task != null)
		{
			_dialog.AddLabel("From Task: " + copy.Assignment.Task.Name);
		}

		_dialog.AddLabel("Into Resource: " + pastingIntoAssignment.Resource.DisplayName);
		_dialog.AddLabel("Into Task: " + pastingIntoAssignment.Task.Name);

		// The replace option is offered only when the destination already has keyframes; the saved
		// ClearExisting value is passed to the paste either way.
		if (pastingIntoAssignment.HasKeyframes())
		{
			_dialog.AddSpace();
			_dialog.AddToggleField("Replace all existing key frames?")
				.Set(ClearExisting.Value, (isOn) => ClearExisting.Value = isOn);
		}

		// Sets _pasteDateTime before the Paste button can be clicked.
		AddModeToggles(_dialog, target.DateTime, pastingIntoAssignment);

		_dialog.AddButton("Paste",
			() =>
				ApplyPaste(pastingIntoAssignment),
				canAccept: true);

		_dialog.AddCancelButton("Cancel");
	}

	private void AddModeToggles(IUserInputView dialog, DateTime currentTime, VALVIDEX.Controller.ResourceTaskAssignment pastingIntoAssignment)
	{
		Toggles.Clear();

		// Null when the task has no start time, which hides the Task Start option.
		var taskStartTime = pastingIntoAssignment.Task.StartDateTime?.Value;
		// MaxValue marks no selected keyframe; the loop keeps the earliest selected time, but only
		// when the selection belongs to the destination assignment.
		var selectedKeyFrameTime = DateTime.MaxValue;

		if (KeyframeSelection.Assignment == pastingIntoAssignment)
		{
			foreach (var selectedKeyframe in KeyframeSelection)
			{
				if (selectedKeyFrameTime > selectedKeyframe.DateTime)
				{
					selectedKeyFrameTime = selectedKeyframe.DateTime;
				}
			}
		}

		var hasSelectedKeyFrameTime = selectedKeyFrameTime != DateTime.MaxValue;

		if (taskStartTime.HasValue || hasSelectedKeyFrameTime)
		{
			dialog.AddSpace();
			var options = dialog.AddMultiLineTextField($"Where would you like to paste?");

			dialog.AddToolTip(options, "Paste Time Options", "These options determine what date/time the first key frame will be pasted at. If multiple key frames have been copied, the rest will keep their relative positions after the first.");

			_pasteDateTime = currentTime;
			// A saved mode whose option isn't offered falls back to CurrentTime; for example, a
			// saved SelectedKeyFrame with nothing selected in the destination pastes at
			// currentTime.
			var mode = (PasteMode)CurrentPasteMode.Value;

			switch (mode)
			{
				case PasteMode.TaskStart:
					if (!taskStartTime.HasValue)
					{
						mode = PasteMode.CurrentTime;
					}
					break;
				case PasteMode.SelectedKeyFrame:
					if (!hasSelectedKeyFrameTime)
					{
						mode = PasteMode.CurrentTime;
					}
					break;
			}

			AddModeToggle(dialog: dialog,	name: "Current Time",		currentMode: mode, toggleMode: PasteMode.CurrentTime,		dateTime: currentTime							);

			if (taskStartTime.HasValue)
			AddModeToggle(dialog: dialog,	name: "Task Start",			currentMode: mode, toggleMode: PasteMode.TaskStart,			dateTime: taskStartTime.GetValueOrDefault());

			if (hasSelectedKeyFrameTime)
			AddModeToggle(dialog: dialog,	name: "Selected Key Frame",	currentMode: mode, toggleMode: PasteMode.SelectedKeyFrame,	dateTime: selectedKeyFrameTime					);
		}
		else
		{
			// With no other times to offer, no options are shown and the paste uses the target's
			// time.
			_pasteDateTime = currentTime;
		}
	}

	private void AddModeToggle(IUserInputView dialog, string name, PasteMode currentMode, PasteMode toggleMode, DateTime dateTime)
	{
		var index = Toggles.Count;
		bool isCurrent = currentMode == toggleMode;

		if (isCurrent)
		{
			// Only the toggle that starts on sets the paste time, replacing the currentTime
			// default.
			_pasteDateTime = dateTime;
		}

		var toggle = dialog.AddToggleField($"{name}: {dateTime}");
		// Switching a toggle on saves its mode and time, then sets every toggle so only this one
		// is on. Switching off a toggle that isn't the saved mode does nothing. Switching off the
		// saved one runs the same loop, which turns it back on, so one option always stays chosen.
		toggle.Set(isCurrent, (isOn) =>
		{
			if (isOn)
			{
				CurrentPasteMode.Value = (int)toggleMode;
				_pasteDateTime = dateTime;
			}
			else if (CurrentPasteMode.Value != (int)toggleMode)
			{
				return;
			}

			for (int i = 0; i < Toggles.Count; i++)
			{
				Toggles[i].Value = i == index;
			}
		});

		Toggles.Add(toggle);
	}

	private void ApplyPaste(VALVIDEX.Controller.ResourceTaskAssignment pastingIntoAssignment)
	{
		// The dialog's toggles are no longer needed once the paste runs.
		Toggles.Clear();

		if (this.Value != null)
		{
			if (this.Value.Paste(_pasteDateTime, pastingIntoAssignment, ClearExisting.Value, ProgrammeDataController))
			{
				// The modification count resets only when Paste reports success.
				this.ResourceKeyframeEditor.KeyframeModificationCount.Value = 0;
			}
		}
	}
}
