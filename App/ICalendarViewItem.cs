/*
 * A calendar cell that holds a date, raises OnClick with itself, and shows selected, sub-selected,
 * active or deselected states.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public interface ICalendarViewItem : IComponent {
   event Action<ICalendarViewItem> OnClick;
   DateTime Date { get; }
   void Deselect();
   void Select();
   void SetDate(DateTime date);
   void SetItemActive(bool isOn);
   void SetSubSelected();
}
