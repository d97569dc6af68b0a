/*
 * Unity component that wires a labelled button to the keyframe editor's delete. The button is
 * interactable only when the resource timeline feature grants more than read access and the
 * selection holds at least one keyframe.
 */
using Deets;
using System;
using UnityEngine;

public class ResourceKeyframeDeleteButton : MonoBehaviour
{
	[Inject] public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
	[Inject] public readonly IResourceKeyframeSelection ResourceKeyframeSelection;

	[field: SerializeField] public LabelledButton Button { get; private set; }

	private Feature Feature => Features.ResourceTimeline;

	protected virtual void OnValidate()
	{
		if (Button == null)
		{
			// Fills the reference from the same GameObject when none is assigned in the editor.
			Button = GetComponent<LabelledButton>();
		}
	}

	protected virtual void Awake()
	{
		Button.OnClick += ResourceKeyframeEditor.Delete;
		FeatureEnforcer.Enforce(Feature, Button.Button);
	}

	protected virtual void OnEnable()
	{
		ResourceKeyframeSelection.OnCollectionModified += OnSelectionChanged;
		// Runs once on enable so the button matches the selection before any change event.
		OnSelectionChanged();
	}

	protected virtual void OnDisable()
	{
		ResourceKeyframeSelection.OnCollectionModified -= OnSelectionChanged;
	}

	private void OnSelectionChanged()
	{
		Button.IsInteractable =
			Feature.Level > FeatureLevel.Read &&
			ResourceKeyframeSelection.Type == ResourceKeyframeItemType.Keyframe &&
			ResourceKeyframeSelection.Count > 0;
	}
}
