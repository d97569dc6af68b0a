using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker interface for the car toggle.
/// </summary>
public interface IInteractiveCarToggle { }

/// <inheritdoc cref="IInteractiveCarToggle"/>
public class InteractiveCarToggle : InteractiveToggle
{
    /// <inheritdoc />
    public override string SelectableName => "Car";
}

/// <summary>
/// Marker interface for the character toggle.
/// </summary>
public interface IInteractiveCharacterToggle { }

/// <inheritdoc cref="IInteractiveCharacterToggle"/>
public class InteractiveCharacterToggle : InteractiveToggle
{
    /// <inheritdoc />
    public override string SelectableName => "Character";
}

/// <summary>
/// Component representing the toggle for interactive mode.
/// </summary>
public abstract class InteractiveToggle : MonoBehaviour, ISelectable
{
    /// <summary>
    /// Name of the toggle, what will be visible to user.
    /// </summary>
    public abstract string SelectableName { get; }

    /// <summary>
    /// Facility controlling the UI Toggle component.
    /// </summary>
    [field: SerializeField]
    public TBToggle Toggle { get; private set; }

    /// <summary>
    /// Reference to the interactive data interface.
    /// </summary>
    [Inject]
    public readonly IInteractiveMenuData Data;

    /// <summary>
    /// Reference to the XR mode data interface.
    /// </summary>
    [Inject]
    public readonly IXRModeData XRModeData;

    /// <inheritdoc />
    public string SelectableType => "Interactive";

    /// <summary>
    /// Subscribes to events.
    /// </summary>
    private void Awake()
    {
        // Each subscription here has a matching removal in OnDestroy; a missing one would leave
        // the shared data or XR state calling a destroyed toggle.
        Data.OnResetToggles += ResetToggle;
        Toggle.onValueChanged.AddListener(OnInteractiveClicked);
        XRModeData.XRModeActive.OnValueChangedTo += OnXRModeActive;
    }

    /// <summary>
    /// Unsubscribes from events.
    /// </summary>
    private void OnDestroy()
    {
        Data.OnResetToggles -= ResetToggle;
        Toggle.onValueChanged.RemoveListener(OnInteractiveClicked);
        XRModeData.XRModeActive.OnValueChangedTo -= OnXRModeActive;
    }

    /// <summary>
    /// Sets the toggle interactable state based on the XR mode active state.
    /// </summary>
    /// <param name="isActive">Indicates whether XR mode is active.</param>
    private void OnXRModeActive(bool isActive)
        => Toggle.SetInteractable(!isActive);

    /// <summary>
    /// Resets the toggle to off state.
    /// </summary>
    private void ResetToggle()
        => Toggle.SetIsOnWithoutNotify(false);

    /// <summary>
    /// Called when the toggle state changes.
    /// </summary>
    /// <param name="isOn">Indicates whether the toggle is on.</param>
    private void OnInteractiveClicked(bool isOn) 
    {
        // Only switching on selects the toggle; switching off raises nothing.
        if (isOn)
            OnInteractiveClicked(this); 
    }

    /// <summary>
    /// Called when the interactive is clicked.
    /// </summary>
    private void OnInteractiveClicked(InteractiveToggle button) 
        => Data.InteractiveClicked(button);
}
