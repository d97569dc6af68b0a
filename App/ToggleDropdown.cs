/*
 * Expands and collapses a content panel from a toggle. Setting IsContentActive shows or hides
 * ContentRoot, turns the arrow image by -90 degrees from its original rotation, updates the toggle
 * silently and raises OnContentActiveChanged. Awake applies the toggle's starting state, and
 * IsToggleVisible hides the toggle and image together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleDropdown : MonoBehaviour
{
    public event Action<bool> OnContentActiveChanged = delegate { };

    [field: SerializeField]
    public Image ToggleImage { get;  private set; }

    [field: SerializeField]
    public RectTransform ContentRoot { get; private set; }

    [field: SerializeField]
    public Toggle Toggle { get; private set; }

    private Quaternion? _originalRotation;

    private Quaternion OriginalRotation
    {
        get
        {
            // Captured on first use and kept, so each rotation is relative to the initial
            // orientation rather than accumulating.
            if (!_originalRotation.HasValue) _originalRotation = ToggleImage.rectTransform.rotation;
            return _originalRotation.Value;
        }
    }

    protected virtual void Awake()
    {
        Toggle?.onValueChanged.AddListener(isOn => { IsContentActive = isOn; });
        ToggleImage?.gameObject.SetActive(Toggle != null);

        if(Toggle) IsContentActive = Toggle.isOn;
    }

    public bool IsContentActive
    {
        get => Toggle.isOn;
        set
        {
            if (ToggleImage != null) ToggleImage.rectTransform.rotation = Quaternion.Euler(0, 0, value ? -90 : 0) * OriginalRotation;
            if (ContentRoot != null) ContentRoot.gameObject.SetActive(value);
            // Setting the toggle without notification keeps its listener from calling this setter
            // again.
            Toggle?.SetIsOnWithoutNotify(value);
            OnContentActiveChanged(value);
        }
    }

    public bool IsToggleVisible
    {
        get => Toggle.interactable;
        set
        {
            Toggle.interactable = value;
            Toggle.gameObject.SetActive(value);
            if (ToggleImage != null) ToggleImage.gameObject.SetActive(value);
        }
    }
}
