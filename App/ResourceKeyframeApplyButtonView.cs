/*
 * Connects an apply button and a one-entry dropdown to the injected keyframe editor: clicking the
 * button applies, and picking the dropdown's only entry reverts. While enabled, it listens to the
 * editor's modification count, its selection flag and its existing-keyframe flag. On each change
 * it sets the button label from the editor and recomputes whether both controls can be used. The
 * timeline feature gate is applied again after every such update.
 */
using System.Collections.Generic;
using Deets;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public class ResourceKeyframeApplyButtonView : MonoBehaviour
{
	public static readonly List<string> DropdownOptions = new List<string>()
	{
		"Revert Changes",
	};

	[field: SerializeField]
	public LabelledButton ApplyButton { get; private set; }
	
	[field: SerializeField]
	public TMP_Text ApplyButtonLabel { get; private set; }
	
	[field: SerializeField]
	public TMP_Dropdown Dropdown { get; private set; }
	
	[Inject] public readonly IResourceKeyframeEditor ResourceKeyframeEditor;

	private Feature Feature => Features.ResourceTimeline;
	
	protected virtual void Awake()
	{
		ApplyButton.OnClick += ResourceKeyframeEditor.Apply;

		// With -1 set before the options are filled, no entry starts out chosen.
		Dropdown.SetValueWithoutNotify(-1);
		Dropdown.ClearOptions();
		Dropdown.AddOptions(DropdownOptions);

		Dropdown.onValueChanged.AddListener(index =>
		{
			// Resetting the value to -1 before handling the pick means that choosing Revert
			// Changes again is still a value change and raises onValueChanged.
			Dropdown.SetValueWithoutNotify(-1);
			if (index == 0)
			{
				ResourceKeyframeEditor.Revert();
			}
		});
		
		FeatureEnforcer.Enforce(Feature, ApplyButton.Button);
		FeatureEnforcer.Enforce(Feature, Dropdown);
	}

	protected virtual void OnEnable()
	{
		ResourceKeyframeEditor.KeyframeModificationCount.OnValueChanged += UpdateInteractivity;
		ResourceKeyframeEditor.IsResourceSelected.OnValueChanged += UpdateInteractivity;
		ResourceKeyframeEditor.HasExistingKeyframe.OnValueChanged += OnHasExistingKeyframeChanged;
		
		// This runs once on enable so the label and interactivity match the editor's current state
		// before any change event arrives.
		OnHasExistingKeyframeChanged();
	}

	protected virtual void OnDisable()
	{
		ResourceKeyframeEditor.KeyframeModificationCount.OnValueChanged -= UpdateInteractivity;
		ResourceKeyframeEditor.IsResourceSelected.OnValueChanged -= UpdateInteractivity;
		ResourceKeyframeEditor.HasExistingKeyframe.OnValueChanged -= OnHasExistingKeyframeChanged;
	}

	void UpdateInteractivity()
	{
		// Button is only enabled when valid, i.e. has modifications if existing keyframe, or selection is valid and has no existing keyframe.
		var interactable = ResourceKeyframeEditor.IsResourceSelected.Value && (!ResourceKeyframeEditor.HasExistingKeyframe.Value || ResourceKeyframeEditor.IsKeyframeModified);
		// Example: a resource is selected, it has an existing keyframe, and nothing is modified,
		// so both controls are disabled. With no existing keyframe, both are enabled.
		ApplyButton.IsInteractable = interactable;
		Dropdown.SetInteractable(interactable);
		
		FeatureEnforcer.Enforce(Feature, ApplyButton.Button);
		FeatureEnforcer.Enforce(Feature, Dropdown);
	}

	void OnHasExistingKeyframeChanged()
	{
		ApplyButtonLabel.text = ResourceKeyframeEditor.ApplyLabel;
		UpdateInteractivity();
	}
}
