/*
 * Numeric input used while shaping. It activates, clears and displays a value, submits a float,
 * and adjusts a point in place relative to the previous point when clamping.
 */
using System;
using UnityEngine;

public interface IShapeToolContextualInput
{
	float Value { get; }
	bool HasValue { get; }

	event Action<float> OnSubmit;

	void Activate();
	void Deactivate();
	void Clear();
	void TryClear();
	void SetDisplayValue(float value);
	bool TryClampValue(Vector3 previousPoint, ref Vector3 clampPoint);
}
