/*
 * Binds the scene filter settings to an item view and adjusts some fields by their label text: the
 * two "Show … Elements" toggles share one ToggleGroup, and three sub-fields are indented. Those
 * three sub-fields are interactable only while the LinkedElements setting is true. Awake
 * subscribes to that setting, OnEnable applies its current value, and Dispose removes the
 * subscription. A label that matches no active field is skipped.
 */
using Deets;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SceneFilterView : MonoBehaviour, IItemViewManager
{
	[field: SerializeField]
	public ItemView ItemView { get; private set; }

	[field: SerializeField]
	public FieldViewList FieldViewList { get; private set; }

	[field: SerializeField]
	public ToggleGroup ToggleGroup { get; private set; }

	[Inject]
	public readonly ISceneFilterSettings Settings;

	protected virtual void Awake()
	{
		ItemView.Set(this, Settings);

		SetToggleGroups();

		IndentFields();

		Settings.LinkedElements.OnValueChangedTo += SetInteractableFieldStates;
	}

	protected virtual void OnEnable()
	{
		SetInteractableFieldStates(Settings.LinkedElements.Value);
	}

	public virtual void Dispose()
	{
		Settings.LinkedElements.OnValueChangedTo -= SetInteractableFieldStates;
	}

	private void SetToggleGroups()
	{
		// The cast throws if the field found is not an IToggleFieldView.
		if(ItemView.TryGetActiveField("Show Unlinked Elements", out var unlinkedElementsField))
		{
			((IToggleFieldView)unlinkedElementsField).Group = ToggleGroup;
		}

		if(ItemView.TryGetActiveField("Show Linked Elements", out var linkedElementsField))
		{
			((IToggleFieldView)linkedElementsField).Group = ToggleGroup;
		}
	}

	private void IndentFields()
	{
		if(ItemView.TryGetActiveField("Conflict State", out var conflictStateField))
		{
			// Indents by one level so these fields read as children of the linked-elements option
			// they depend on.
			conflictStateField.Label.IndentLabel(1);
		}

		if(ItemView.TryGetActiveField("Linked To Task Amount", out var linkedToTaskAmountField))
		{
			linkedToTaskAmountField.Label.IndentLabel(1);
		}

		if(ItemView.TryGetActiveField("Apply 4D BIM Linked", out var apply4DBIMLinkedField))
		{
			apply4DBIMLinkedField.Label.IndentLabel(1);
		}
	}

	/// <summary>
	/// When isEnabled is false, the three sub-fields stay visible but cannot be edited.
	/// </summary>
	private void SetInteractableFieldStates(bool isEnabled)
	{
		if(ItemView.TryGetActiveField("Conflict State", out var conflictStateField))
		{
			conflictStateField.FieldIsInteractable = isEnabled;
		}

		if(ItemView.TryGetActiveField("Linked To Task Amount", out var linkedToTaskAmountField))
		{
			linkedToTaskAmountField.FieldIsInteractable = isEnabled;
		}

		if(ItemView.TryGetActiveField("Apply 4D BIM Linked", out var apply4DBIMLinkedField))
		{
			apply4DBIMLinkedField.FieldIsInteractable = isEnabled;
		}
	}
}
