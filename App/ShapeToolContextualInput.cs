/*
 * Wraps a numeric contextual input field for shape tools. It forwards activation, clearing and the
 * displayed value, converts submitted doubles to floats for OnSubmit, and clamps a point to the
 * typed length.
 */
using System;
using UnityEngine;

public class ShapeToolContextualInput : IShapeToolContextualInput
{
	public event Action<float> OnSubmit = delegate { };
	public float Value => (float)ContextualInput.Value;

	public bool HasValue => ContextualInput.HasValue;

	public readonly IModifierKeys     ModifierKeys;
	public readonly IContextualInput ContextualInput;

	public ShapeToolContextualInput(IModifierKeys modifierKeys, IContextualInput contextualInput)
	{
		this.ModifierKeys = modifierKeys;
		this.ContextualInput = contextualInput;
	}

	public virtual void Dispose()
	{
		Deactivate();
	}

	public void Activate() => ContextualInput.Activate(OnInputSubmit);

	void OnInputSubmit(double value)
	{
		OnSubmit.Invoke((float)value);
	}

	public void Deactivate()
		=> ContextualInput.Deactivate();

	public void Clear()
		=> ContextualInput.Clear();

	public void TryClear()
	{
		if (!ModifierKeys.Shift)
		{
			Clear();
		}
	}

	public void SetDisplayValue(float value)
		=> ContextualInput.SetMetresWithoutNotify(value);

	/// <summary>
	/// Example: previous (0, 0, 0), point (3, 4, 0) and a value of 2 scale the length-5 line by
	/// 2/5, giving (1.2, 1.6, 0).
	/// </summary>
	public bool TryClampValue(Vector3 previousPoint, ref Vector3 clampPoint)
	{
		if (!HasValue) return false;
		
		var line = clampPoint - previousPoint;
		if (line == default) return false;
		
		line *= Value / line.magnitude;
		clampPoint = previousPoint + line;
		return true;
	}
}
