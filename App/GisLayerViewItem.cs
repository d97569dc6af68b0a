/*
 * Binds one GIS layer row: name field, move up and down, edit, delete, visibility toggle and
 * opacity slider. Initialize fills each control from the given values and routes user input to the
 * supplied callbacks. The properties let the owner update the row later. Opacity passes in and out
 * as a 0–1 fraction, while the slider itself spans 0–100.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GisLayerViewItem : MonoBehaviour
{
	[field: SerializeField]
	public TMP_InputField NameInput { get; private set; }

	[field: SerializeField]
	public Button UpButton { get; private set; }

	[field: SerializeField]
	public Button DownButton { get; private set; }

	[field: SerializeField]
	public Button EditButton { get; private set; }

	[field: SerializeField]
	public Button DeleteButton { get; private set; }

	[field: SerializeField]
	public TBToggle VisibilityToggle { get; private set; }

	[field: SerializeField]
	public Slider OpacitySlider { get; private set; }

	public void Initialize(string name, bool isVisible, bool canControlOpacity, float currentOpacity, UnityAction<string> onRename, UnityAction<bool> onVisibleChanged, UnityAction<float> onOpacityChanged, UnityAction onMoveUp, UnityAction onMoveDown, UnityAction onEdit, UnityAction onRemove)
	{
		FeatureEnforcer.Enforce(Features.GIS, NameInput);
		NameInput.text = name;
		NameInput.onEndEdit.SetListener((value) =>
		{
			// A cancelled edit does not rename; only a committed edit reaches onRename.
			if (!NameInput.wasCanceled)
			{
				onRename(value);
			}
		});

		VisibilityToggle.isOn = isVisible;
		VisibilityToggle.onValueChanged.AddListener(onVisibleChanged);

		FeatureEnforcer.Enforce(Features.GIS, UpButton);
		UpButton.onClick.SetListener(onMoveUp);
		
		FeatureEnforcer.Enforce(Features.GIS, DownButton);
		DownButton.onClick.SetListener(onMoveDown);
		
		FeatureEnforcer.Enforce(Features.GIS, EditButton);
		EditButton.onClick.SetListener(onEdit);

		FeatureEnforcer.Enforce(Features.GIS, DeleteButton);
		DeleteButton.onClick.SetListener(onRemove);

		CanControlOpacity = canControlOpacity;
		// Without opacity control the slider is made non-interactive and shown full.
		if (!canControlOpacity)
		{
			currentOpacity = 100f;
		}

		OpacitySlider.minValue = 0;
		OpacitySlider.maxValue = 100;
		// normalizedValue takes a 0–1 fraction of the 0–100 range and clamps anything above 1, so
		// the forced 100 puts the slider at its maximum.
		OpacitySlider.normalizedValue = currentOpacity;
		// onOpacityChanged receives the fraction, not the raw value, e.g. 0.25 when the slider
		// reads 25.
		OpacitySlider.onValueChanged.SetListener(_ => onOpacityChanged(OpacitySlider.normalizedValue));
	}

	public bool CanMoveUp
	{
		get => UpButton.interactable;
		set => UpButton.interactable = value;
	}

	public bool CanMoveDown
	{
		get => DownButton.interactable;
		set => DownButton.interactable = value;
	}

	public bool IsVisible
	{
		get => VisibilityToggle.isOn;
		set => VisibilityToggle.SetIsOnWithoutNotify(value);
	}

	public float Opacity 
	{
		get => OpacitySlider.normalizedValue;
		// Maps a 0–1 fraction onto the range without firing onValueChanged, e.g. 0.4 becomes 40,
		// so setting it does not call onOpacityChanged.
		set => OpacitySlider.SetValueWithoutNotify(Mathf.Lerp(OpacitySlider.minValue, OpacitySlider.maxValue, value));
	}

	public bool CanControlOpacity
	{
		get => OpacitySlider.interactable;
		set => OpacitySlider.SetInteractable(value);
	}
}
