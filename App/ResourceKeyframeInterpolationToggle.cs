/*
 * Drives a toggle from the shared interpolation hub. On enable, the toggle immediately takes the
 * current CanSetInterpolate and IsSelectionInterpolated values and follows their changes. A user
 * click shows the current state again and then requests the new interpolation state through the
 * hub.
 */
using Deets;
using UnityEngine;
using UnityEngine.UI;
using VALVIDEX.Controller;
using Object = UnityEngine.Object;

public class ResourceKeyframeInterpolationToggle : MonoBehaviour
{
	[field: SerializeField]
	public TBToggle Toggle { get; private set; }

	[Inject] public readonly IResourceKeyframeInterpolation Interpolation;

	/// <summary>
	/// This is set while the code itself writes Toggle.isOn, so the resulting onValueChanged is not
	/// treated as a user request.
	/// </summary>
	private bool _ignoreEvents;

	private Feature Feature => Features.ResourceTimeline;
	
	protected virtual void OnValidate()
	{
		if (Toggle == null)
		{
			Toggle = GetComponent<TBToggle>();
		}
	}

	protected virtual void Awake()
	{
		Toggle.onValueChanged.AddListener(OnToggleChanged);
		
		FeatureEnforcer.Enforce(Feature, Toggle);
	}

	protected virtual void OnEnable()
	{
		Interpolation.CanSetInterpolate.InvokeAndRegisterOnValueChanged(OnCanSetInterpolateChanged);
		Interpolation.IsSelectionInterpolated.InvokeAndRegisterOnValueChanged(OnIsSelectionInterpolatedChanged);
	}

	protected virtual void OnDisable()
	{
		Interpolation.CanSetInterpolate.OnValueChanged -= OnCanSetInterpolateChanged;
		Interpolation.IsSelectionInterpolated.OnValueChanged -= OnIsSelectionInterpolatedChanged;
	}

	void OnToggleChanged(bool isOn)
	{
		if (_ignoreEvents)
		{
			return;
		}
		// The toggle is put back to the current state first, so it shows the new value only once
		// the selection recomputes after the write.
		OnIsSelectionInterpolatedChanged();
		Interpolation.SetInterpolate(isOn);
	}

	void OnCanSetInterpolateChanged()
	{
		Toggle.SetInteractable(Interpolation.CanSetInterpolate);
		FeatureEnforcer.Enforce(Feature, Toggle);
	}
	
	void OnIsSelectionInterpolatedChanged()
	{
		_ignoreEvents = true;
		Toggle.isOn = Interpolation.IsSelectionInterpolated;
		_ignoreEvents = false;
	}
}
