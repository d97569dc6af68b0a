using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The interactive canvas displays the option labels of the active interactive.
/// </summary>
public class InteractiveCanvas : MonoBehaviour, IInteractiveCanvas
{
    #region Fields

    /// <summary>
    /// Reference to the current interactive instance.
    /// </summary>
    private IInteractive _currentMode;

    /// <summary>
    /// Reference to the Docked Panel GameObject.
    /// </summary>
    [field: SerializeField, Header("Panels")] 
    public GameObject DockedPanel { get; private set; }

    /// <summary>
    /// Reference to the Undocked Panel GameObject.
    /// </summary>
    [field: SerializeField] 
    public GameObject UndockedPanel { get; private set; }

    /// <summary>
    /// Reference to the Movement Locked Panel GameObject.
    /// </summary>
    [field: SerializeField] 
    public GameObject MovementLockedPanel { get; private set; }

    /// <summary>
    /// Reference to the content root RectTransform.
    /// </summary>
    [field: SerializeField, Header("Template Items")] 
    public RectTransform ContentRoot { get; private set; }

    /// <summary>
    /// Reference to the label template TMP_Text component.
    /// </summary>
    [field: SerializeField] 
    public TMP_Text LabelTemplate { get; private set; }

    /// <summary>
    /// HashSet containing the GameObject instances of text labels.
    /// </summary>
    private readonly HashSet<GameObject> TextLabels = new HashSet<GameObject>();

    /// <summary>
    /// Called when the script is first enabled, hides the element.
    /// </summary>
    private void Start()
    {
        // Hidden at start so no panel shows before a drop; this also clears any labels.
        Hide();
    }

    #endregion

    #region Interface Methods

    /// <inheritdoc />
    public void ShowOptions(IInteractive interactive)
    {
        // Labels are added without clearing first, so this relies on Hide having run since the
        // last show; otherwise labels pile up.
        _currentMode = interactive;

        foreach (var option in interactive.Options)
        {
            // One label is copied from the template per option string, in order; an empty options
            // array shows none.
            var label = Instantiate(LabelTemplate, ContentRoot);
            label.text = option;
            TextLabels.Add(label.gameObject);
        }

        // Opens with the undocked panel; the Tab key swaps the two.
        DockedPanel.SetActive(false);
        UndockedPanel.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <inheritdoc />
    public void ToggleDockedPanel()
    {
        // Each panel flips alone, so they stay opposite only as long as they start opposite.
        DockedPanel.SetActive(!DockedPanel.activeSelf);
        UndockedPanel.SetActive(!UndockedPanel.activeSelf);
    }

    /// <inheritdoc />
    public void Hide()
    {
        // Labels are destroyed on each hide so the next show rebuilds them for the chosen
        // interactive.
        ClearOptions();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the displayed options.
    /// </summary>
    private void ClearOptions()
        => TextLabels.DestroyAllAndClear();

    #endregion

    /// <summary>
    /// Updates the state of UI each frame.
    /// </summary>
    protected virtual void LateUpdate()
    {
        // The locked panel shows while the interactive waits for its first key; a missing or
        // destroyed interactive hides it.
        MovementLockedPanel.SetActive(!_currentMode.IsNullOrDestroyed(true) && _currentMode.IsMovementLocked);
    }
}
