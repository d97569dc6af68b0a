/*
 * Popup dialog that callers fill in at runtime with labelled fields built from prefab templates,
 * tooltips and buttons. Enter and Return click the accept button, and Escape clicks the cancel
 * button. Each enable clears the fields and buttons from the previous showing and registers this
 * view for key input; disable unregisters it and raises OnClose. A button click checks the fields
 * for errors unless told to ignore them, hides the popup, then runs the caller's action.
 * UserInputViewExtensions adds one-line helpers that choose a field template by interface type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using WinDocky;
using Object = UnityEngine.Object;

public class UserInputView : MonoBehaviour, IUserInputView, IPopup, IKeyInputHandler
{
    /// <summary>
    /// Null-checked where used, so the view still works when nothing is injected.
    /// </summary>
    [Inject]
    public readonly IKeyInputManager KeyInputManager;

    public event Action OnClose;

    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    [field: SerializeField]
    public RectTransform InputFieldRoot { get; private set; }

    [field: Header("Field Templates")]
    [field: SerializeField]
    public Deets.FieldViewList FieldPrefabs { get; private set; }

    [field: SerializeField]
    public Deets.TooltipFieldView TooltipTemplate { get; private set; }

    [field: Header("Field Layout")]
    [field: SerializeField]
    public RectTransform ButtonStretcher { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField]
    public Deets.LabelledButton FirstButton { get; private set; }

    [field: SerializeField]
    public RectTransform OtherButtonRoot { get; private set; }

    [field: SerializeField]
    public Deets.LabelledButton OtherButtonTemplate { get; private set; }

    /// <summary>
    /// The key whose KeyDown was seen after showing. A KeyUp acts only if it matches, so releasing
    /// a key pressed before the dialog opened does nothing.
    /// </summary>
    private KeyCode _keyDown;
    /// <summary>
    /// Frame in which the view was enabled; KeyDown events in that same frame are ignored.
    /// </summary>
    private int _showFrame;

    public string Title
    {
        get => PopupContent.Title;
        set => PopupContent.SetTitle(value);
    }

    public Deets.ILabelledButton AcceptButton { get; set; }

    public Deets.ILabelledButton CancelButton { get; set; }

    public List<Deets.IFieldView> Fields { get; } = new ();

    public List<Deets.ILabelledButton> OtherButtons { get; } = new ();

    private int CurrentFrame => Time.frameCount;

    protected virtual void Awake()
    {
        // The template stays hidden so only its clones appear.
        OtherButtonTemplate.gameObject.SetActive(false);
    }

    protected virtual void OnEnable()
    {
        // FirstButton is reused across showings and stays hidden until AddButton claims it.
        FirstButton.gameObject.SetActive(false);

        Fields.DestroyAllAndClear();
        OtherButtons.DestroyAllAndClear();
        AcceptButton = null;
        CancelButton = null;

        KeyInputManager?.AddHandler(this);

        if (EventSystem.current != null)
        {
            // Ensure we are not selecting something else while displaying
            EventSystem.current.SetSelectedGameObject(null);
        }

        _keyDown = KeyCode.None;
        // Recorded after registering the key handler, so a key press in this frame is not treated
        // as a press inside the dialog.
        _showFrame = CurrentFrame;
    }

    protected virtual void OnDisable()
    {
        KeyInputManager?.RemoveHandler(this);

        OnClose?.Invoke();
    }

    /// <summary>
    /// Clicks the cancel button, or the accept button when there is none, then hides the popup even
    /// if field errors stopped the button's own handler.
    /// </summary>
    public void Cancel()
    {
        if (CancelButton != null)
        {
            CancelButton.Click();
        }
        else
        {
            AcceptButton?.Click();
        }
        
        ((IPopup)this).Hide();
    }

    public Deets.ILabelledButton AddButton(string label, Action onClick, bool ignoreErrors = false, bool dontHide = false, bool canAccept = true)
    {
        Deets.LabelledButton buttonField;
        // The first accepting button takes the built-in FirstButton and becomes AcceptButton
        // unless one is already set. For example, AddButton("OK") followed by AddCancelButton
        // makes OK the accept button and the cancel button a clone. Calling AddCancelButton first
        // makes the cancel button the accept button as well.
        if (canAccept && OtherButtons.IsNullOrEmpty() && !FirstButton.gameObject.activeSelf)
        {
            buttonField = FirstButton;
            AcceptButton ??= buttonField;
        }
        else
        {
            buttonField = Instantiate(OtherButtonTemplate, OtherButtonRoot, false);
            // Keeps the stretcher after every button added so far within its parent.
            ButtonStretcher.SetAsLastSibling();
            OtherButtons.Add(buttonField);
        }

        buttonField.Text = label;
        buttonField.IsInteractable = true;
        buttonField.OnClick += () => OnButtonClick(onClick, ignoreErrors, dontHide);

        buttonField.gameObject.SetActive(true);

        return buttonField;
    }

    public Deets.ILabelledButton AddCancelButton(string label = "Cancel", Action onClick = null)
    {
        // ignoreErrors is true, so cancelling still works while fields hold invalid input.
        return CancelButton = AddButton(label, onClick, ignoreErrors: true, canAccept: true);
    }

    private void OnButtonClick(Action onClick, bool ignoreErrors, bool dontHide)
    {
        // If any field reports HasError, the click does nothing: the popup stays open and onClick
        // is not run.
        if (!ignoreErrors)
        {
            // We are closing with click all inputs need to be valid
            if (Fields.FindIndex(inputField => inputField.HasError) >= 0)
            {
                return;
            }
        }

        // dontHide lets a button act while the dialog stays open.
        if (!dontHide)
        {
            ((IPopup)this).Hide();
        }

        // The caller's action runs after the popup has been hidden.
        onClick?.Invoke();
    }

    public Deets.ILabelledFieldView AddLabel(string label)
    {
        var inputField = Instantiate(FieldPrefabs.LabelledFieldView, InputFieldRoot, false);
        // A label-only row with no field attached. It is not added to Fields, so it takes no part
        // in the error check.
        inputField.SetField(null);
        inputField.Text = label;
        return inputField;
    }

    public T AddField<T>(string label) where T : class, Deets.IFieldView
    {
        if (FieldPrefabs.TryGetField<T>(out var template))
        {
            return AddField(template, label);
        }
        // Thrown when FieldPrefabs has no template for the requested field type.
        throw new ArgumentException($"Unable to find {typeof(T).Name} field.");
    }

    public T AddField<T>(T template, string label) where T : class, Deets.IFieldView
    {
        // Cloned as a UnityEngine.Object and cast back to T, then placed under InputFieldRoot with
        // its local layout kept.
        T inputField = Instantiate(template as Object, InputFieldRoot, false) as T;
        FieldPrefabs.InstantiateLabel(inputField).Text = label;
        Fields.Add(inputField);

        return inputField;
    }

    public Deets.ITooltipFieldView AddToolTip(Deets.IFieldView field, string header, string description)
    {
        // The tooltip is attached to the field's label.
        var tooltip = Instantiate(TooltipTemplate, field.Label.transform);
        tooltip.Set(header, description);

        return tooltip;
    }

    public KeyInputPriority KeyPriority => KeyInputPriority.Dialog;

    /// <summary>
    /// Backspace events are tracked and consumed like the others but have no case in the switch
    /// below.
    /// </summary>
    public KeyCode[] KeysHandled { get; } = new KeyCode[] {KeyCode.Backspace, KeyCode.Escape, KeyCode.KeypadEnter, KeyCode.Return };

    public void OnKeyEvent(KeyInputEvent keyEvent)
    {
        // For example, if Return opens the dialog, its KeyDown falls in the show frame and is
        // ignored, so _keyDown stays None and the matching KeyUp does nothing.
        if (keyEvent.Phase == KeyInputPhase.KeyDown)
        {
            // Ignore key down while showing
            if (CurrentFrame != _showFrame)
            {
                _keyDown = keyEvent.Key;
                keyEvent.Use();
            }
            return;
        }

        // Every non-KeyDown event for these keys is consumed, even when it triggers nothing.
        keyEvent.Use();

        // Acts only on a KeyUp for the same key whose KeyDown was recorded.
        if (keyEvent.Phase != KeyInputPhase.KeyUp || keyEvent.Key != _keyDown)
        {
            return;
        }

        switch (keyEvent.Key)
        {
            case KeyCode.Return:
            case KeyCode.KeypadEnter:
                AcceptButton?.Click();
                break;
            case KeyCode.Escape:
                CancelButton?.Click();
                break;
        }
    }

    /// <summary>
    /// Explicit interface member that returns this component's GameObject.
    /// </summary>
    GameObject IPopup.gameObject => gameObject;
}

/// <summary>
/// Each helper except AddLabel forwards to AddField&lt;T&gt;, so the template is chosen by the
/// field interface type through FieldPrefabs.TryGetField&lt;T&gt;.
/// </summary>
public static class UserInputViewExtensions
{
    #region ILabelledFieldView

    public static Deets.ILabelledFieldView AddLabel(this IUserInputView view, string label)
    {
        return view.AddLabel(label);
    }

    #endregion
    #region IArrayField

    public static Deets.IArrayFieldView AddArrayField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.IArrayFieldView>(label);
    }

    #endregion
    #region Automation

    public static Automation.IAutomationParameterFieldView AddAutomationParametersField(this IUserInputView view, string label)
    {
        return view.AddField<Automation.IAutomationParameterFieldView>(label);
    }

    #endregion
    #region IButtonField

    public static Deets.IButtonFieldView AddButtonField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.IButtonFieldView>(label);
    }

    #endregion
    #region IDropdownField

    public static Deets.IDropdownFieldView AddDropdownField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.IDropdownFieldView>(label);
    }

    #endregion
    #region IInputField

    public static Deets.IInputFieldView AddInputField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.IInputFieldView>(label);
    }

    #endregion
    #region ITextField

    public static Deets.ITextFieldView AddTextField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.ITextFieldView>(label);
    }

    #endregion
    #region IMultiLineTextField

    public static Deets.IMultiLineTextFieldView AddMultiLineTextField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.IMultiLineTextFieldView>(label);
    }

    #endregion
	#region IPickerField

    public static Deets.IPickerFieldView AddPickerField(this IUserInputView view, string label)
    {
		return view.AddField<Deets.IPickerFieldView>(label);
	}

    #endregion
    #region ISpaceField

    public static Deets.ISpaceFieldView AddSpace(this IUserInputView view)
    {
        // A space is added with a null label, and the label's background is turned off.
        var spaceField = view.AddField<Deets.ISpaceFieldView>(null);
        spaceField.Label.ShowBackground = false;
        return spaceField;
    }

    #endregion
    #region IToggleField

    public static Deets.IToggleFieldView AddToggleField(this IUserInputView view, string label)
    {
        return view.AddField<Deets.IToggleFieldView>(label);
    }

    #endregion
}
