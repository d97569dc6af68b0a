/*
 * A manual link editor with accept, add, cancel, delete and select events, a flag to enable each
 * action, a behaviour type, and a switch for editing mode.
 */
using System;

public interface IManualBimLinksView
{
	public event Action OnAccept;
	public event Action OnAdd;
	public event Action OnCancel;
	public event Action OnDelete;
	public event Action OnSelect;

	TaskIfcBehaviourType BehaviourType { get; set; }

	public bool CanSelect { get; set; }
	public bool CanAdd { get; set; }
	public bool CanDelete { get; set; }
	public bool CanAccept { get; set; }

	public void SetMode(bool isEditing);
}
