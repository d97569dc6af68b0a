/*
 * Popup showing a label, extra name, task info and colour, optionally anchored to a rect.
 */
using UnityEngine;

public interface ITimelinePopup
{
	void Show(string labelName, string extraName, string taskInfo, Color taskColour, RectTransform target = null);
	void Hide();
}
