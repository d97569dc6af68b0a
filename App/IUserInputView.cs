/*
 * Popup built from labels, typed fields, tooltips and buttons. AddField creates a field of type T,
 * or from a template, under a label. AddButton options ignore errors, control hiding and allow
 * accepting. Title, accept and cancel buttons are settable; added fields and other buttons are
 * listed. AddCancelButton defaults to the label "Cancel" with no click callback.
 */
using System;
using System.Collections.Generic;
using Deets;

public interface IUserInputView : IPopup
{
	event Action OnClose;

	string Title { get; set; }
	ILabelledButton AcceptButton { get; set; }
	ILabelledButton CancelButton { get; set; }
	List<IFieldView> Fields { get; }
	List<ILabelledButton> OtherButtons { get; }

	ILabelledFieldView AddLabel(string label);
	T AddField<T>(string label) where T : class, IFieldView;
	T AddField<T>(T template, string label) where T : class, IFieldView;
	ILabelledButton AddButton(string label, Action onClick, bool ignoreErrors = false, bool dontHide = false, bool canAccept = true);
	ILabelledButton AddCancelButton(string label = "Cancel", Action onClick = null);
	ITooltipFieldView AddToolTip(IFieldView field, string header, string description);
}
