/*
 * A popup slider that starts at a given value and reports opacity changes.
 */
using System;
using UnityEngine;

public interface IOpacitySliderView : IPopup {
	void Show(string header, float startingValue, Action<float> onValueChanged);
}
