/*
 * One day cell of the calendar. It shows a day number and raises OnClick with itself as the
 * argument when its button is clicked. It has three looks: selected with the toggle on,
 * sub-selected with the border shown and the toggle off, and plain with both off.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

namespace Lorsania
{
	public class CalendarViewItem : MonoBehaviour, ICalendarViewItem
	{
		[field: Header("Texts")]
		[field: SerializeField] public TMP_Text DateText { get; private set; }
		[field: Header("Buttons")]
		[field: SerializeField] public ButtonToggle Button { get; private set; }
		[field: Header("Border Image")]
		[field: SerializeField] public GameObject BorderImage { get; private set; }

		public DateTime Date { get; private set; }

		/// <summary>
		/// Starting with an empty handler means Invoke never meets a null delegate, even when
		/// nothing has subscribed.
		/// </summary>
		public event Action<ICalendarViewItem> OnClick = (ICalendarViewItem a) => { };

		private void Awake()
		{
			Button.Button.onClick.AddListener(() => { OnClick.Invoke(this); });
		}

		public void SetDate(DateTime date)
		{
			Date = date;
			DateText.text = $"{date.Day}";
		}

		/// <summary>
		/// Only the button's object is toggled, not the object this component sits on.
		/// </summary>
		public void SetItemActive(bool isOn)
		{
			Button.gameObject.SetActive(isOn);
		}

		public void Select()
		{
			Button.IsOn = true;
		}

		public void Deselect()
		{
			BorderImage.SetActive(false);
			Button.IsOn = false;
		}

		public void SetSubSelected()
		{
			Button.IsOn = false;
			BorderImage.SetActive(true);
		}
	}
}
