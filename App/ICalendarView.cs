/*
 * A calendar popup for choosing either one date or a date range, optionally bounded by calendarMin
 * and calendarMax. The choice comes back through a callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public interface ICalendarView : IPopup {
   void Set(string header, DateTime startDate, System.Action<DateTime> onDateSelectedCallback, DateTime? calendarMin = null, DateTime? calendarMax = null);
   void SetRange(string header, DateTime initialStart, DateTime initialEnd, System.Action<DateTimePeriod> onRangeSelected, SelectionPhase selectionPhase = SelectionPhase.StartDate, DateTime? calendarMin = null, DateTime? calendarMax = null);

   /// <summary>
   /// Marks which part of a range the next pick sets; SetRange starts at StartDate unless told
   /// otherwise.
   /// </summary>
   public enum SelectionPhase {
      NoRange, StartDate, EndDate
   }
}
