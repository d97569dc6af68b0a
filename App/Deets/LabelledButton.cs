/*
 * Pairs a TMP label with a UI Button and exposes the text, interactability and clicks through
 * ILabelledButton. In the editor, OnValidate fills any unassigned reference from the child
 * components.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deets
{
	public class LabelledButton : MonoBehaviour, ILabelledButton
	{
		[field: SerializeField] public TMP_Text Label { get; private set; }
		[field: SerializeField] public Button Button { get; private set; }
		/// <summary>
		/// Subscribers are added to and removed from the button's own onClick event.
		/// </summary>
		public event UnityAction OnClick
		{
			add => Button.onClick.AddListener(value);
			remove => Button.onClick.RemoveListener(value);
		}
		public bool IsInteractable { get => Button.interactable; set => Button.SetInteractable(value); }
		public string Text { get => Label.text; set => Label.text = value; }
		protected virtual void OnValidate()
		{
			if (Label == null)
			{
				Label = GetComponentInChildren<TMP_Text>();
			}
			if (Button == null)
			{
				Button = GetComponentInChildren<Button>();
			}
		}
		
		/// <summary>
		/// Returns this so calls can be chained.
		/// </summary>
		public ILabelledButton Set(string label, UnityAction onClick)
		{
			Text = label;
			Button.onClick.SetListener(onClick);
			return this;
		}

		/// <summary>
		/// Invoke the Buttons OnClick event straight away.
		/// </summary>
		public void Click() => Button.onClick.Invoke();

	}
}
